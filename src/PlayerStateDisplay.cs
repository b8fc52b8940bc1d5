/*
 * Keeps the HUD for the current objective in step with GameState: credits, fuel, team size, sub,
 * goal, zone and the team grid. On enable it subscribes to resource, character and experience
 * events and, if an objective exists, fills every display and maps characters to their cards.
 * Resource changes spawn a floating ValueReduced popup with the change amount and refresh the text
 * from GameState after a 0.1 second DOTween delay. Character changes resend the team to the grid
 * after the same delay.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using GameEvents;
using static GameEvents.Events;
using DG.Tweening;

public class PlayerStateDisplay : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI credits = null;
    [SerializeField] private TextMeshProUGUI fuel = null;
    [SerializeField] private TextMeshProUGUI maxTeam = null;
    [SerializeField] private GameObject sub = null;
    [SerializeField] private GameObject goal = null;
    [SerializeField] private GameObject ValueReducedPrefab = null;
    [SerializeField] private GameObject teamGrid = null;
    [SerializeField] private GameObject zoneDisplay = null;
    [SerializeField] private Transform subDamageValue = null;
    private SubDamage damage;
    /// <summary>
    /// Maps each character to its card in teamGrid so experience popups appear on the right card;
    /// rebuilt only in OnEnable.
    /// </summary>
    private Dictionary<Character, Transform> characterCards;

    private void Awake()
    {
        if (sub) damage = sub.GetComponent<SubDamage>();
        if(fuel) fuel.text = "0";
        if (credits) credits.text = "0";
        if (maxTeam) maxTeam.text = "0";
    }

    private void OnEnable()
    {
        Events.instance.AddListener<ResourceChangedEvent>(onResourceChanged);
        Events.instance.AddListener<AddCharacterEvent>(onAddCharacter);
        Events.instance.AddListener<RemoveCharacterEvent>(onRemoveCharacter);
        Events.instance.AddListener<EarnExperienceEvent>(onEarnExperience);
        // Without a current objective no display is refreshed and characterCards is left unbuilt.
        if (GameState.CurrentObjective != null)
        {
            // These calls pass no value, so no popup is spawned and only the text is refreshed.
            updateFuel();
            updateCredits();
            updateGoal();
            if(sub) sub.SendMessage("SetSub", GameState.CurrentObjective.Inventory.Sub);
            if(maxTeam) maxTeam.text = GameState.CurrentObjective.Inventory.Sub.GetStatDisplayValue(PlayerStat.Type.TeamSize);
            if(teamGrid) teamGrid.SendMessage("SetCharacters", GameState.Team);
            if(goal) goal.SendMessage("SetObjective", GameState.CurrentObjective);
            if(zoneDisplay) zoneDisplay.SendMessage("SetZone", GameState.CurrentZone);
            if (characterCards == null)
            {
                characterCards = new Dictionary<Character, Transform>();
            }
            else
            {
                characterCards.Clear();
            }
            if (teamGrid)
            {
                // Cards without a CharacterDisplay or character are skipped, and a character seen
                // twice keeps its first card.
                foreach (Transform card in teamGrid.transform)
                {
                    CharacterDisplay display = card.gameObject.GetComponent<CharacterDisplay>();
                    if (display != null && display.character != null && ! characterCards.ContainsKey(display.character))
                        characterCards.Add(display.character, card);
                }
            }
        }
    }

    private void OnDisable()
    {
        Events.instance.RemoveListener<ResourceChangedEvent>(onResourceChanged);
        Events.instance.RemoveListener<AddCharacterEvent>(onAddCharacter);
        Events.instance.RemoveListener<RemoveCharacterEvent>(onRemoveCharacter);
        Events.instance.RemoveListener<EarnExperienceEvent>(onEarnExperience);
    }

    private void Start()
    {
        if (sub && GameState.CurrentObjective != null) sub.SendMessage("SetSub", GameState.CurrentObjective.Inventory.Sub);
    }

    private void onEarnExperience(EarnExperienceEvent e)
    {
        if (characterCards != null && characterCards.ContainsKey(e.Character))
        {
            showReduction(characterCards[e.Character], e.Experience);
        }
    }

    private void onRemoveCharacter(RemoveCharacterEvent e)
    {
        // The refresh is delayed by 0.1 s; only added characters also require the grid to be
        // active in the hierarchy.
        DOVirtual.DelayedCall(0.1f, () => {
            if (teamGrid) teamGrid.SendMessage("SetCharacters", GameState.Team);
        });
    }

    private void onAddCharacter(AddCharacterEvent e)
    {
        DOVirtual.DelayedCall(0.1f, () => {
            if (teamGrid && teamGrid.activeInHierarchy) teamGrid.SendMessage("SetCharacters", GameState.Team);
        });
    }


    private void onResourceChanged(ResourceChangedEvent e)
    {
        switch (e.Resource)
        {
            case (Objective.Resource.Fuel):
                updateFuel(e.Value);
                break;

            case (Objective.Resource.Credits):
                updateCredits(e.Value);
                break;

            case (Objective.Resource.SubHealth):
                showDamage(e.Value);
                break;

        }
    }

    /// <summary>
    /// Negative values play the sub explosion when a SubDamage was found, positive values play the
    /// repair sound, and 0 does neither; a popup appears for any nonzero value.
    /// </summary>
    private void showDamage(int value = 0)
    {
        if (subDamageValue) showReduction(subDamageValue, value);
        if (value < 0 && damage != null)
            damage.PlayExplosion();
        else if (value > 0)
            SoundManager.PlayClip(SoundEffects.Type.SubRepair);
    }

    private void updateFuel(int value = 0)
    {
        if (fuel)
        {
            showReduction(fuel.transform.parent, value);
            // The text is read from GameState after the delay rather than computed from the event
            // value.
            DOVirtual.DelayedCall(0.1f, () => {
                fuel.text = GameState.instance.Fuel.ToString();
            });
        }
    }

    private void updateCredits(int value = 0)
    {
        if (credits)
        {
            showReduction(credits.transform.parent, value);
            DOVirtual.DelayedCall(0.1f, () => {
                // "N0" adds group separators and no decimals, so 12345 shows as "12,345" under an
                // English culture.
                credits.text = GameState.instance.Credits.ToString("N0");
            });
        }
    }

    private void showReduction(Transform parent, int value)
    {
        // A zero change shows nothing. The popup is created under the given parent, then
        // reparented to this object with its world position kept, so it starts at the parent's
        // spot without being tied to it.
        if (Mathf.Abs(value) > 0)
        {
            GameObject reduction = UIUtils.InstantiatePrefab(ValueReducedPrefab, parent);
            reduction.transform.SetParent(transform, true);
            reduction.GetComponent<ValueReduced>().Value = value;
        }
    }

    private void updateGoal()
    {
        if (GameState.instance != null && goal && goal.activeInHierarchy)
            goal.SendMessage("SetDisplayItem", GameState.CurrentObjective);
    }


}
