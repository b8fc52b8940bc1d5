/*
 * Lists a button for each usable of the player-controlled character, choosing a skill or item
 * button prefab for each entry. It rebuilds when a player-controlled move starts or when the HUD
 * reappears during the player's turn. It clears on MoveReady, on moves by other characters, and
 * when the HUD hides.
 */
using GameEvents;
using UnityEngine;

public class UsableInteractionGrid : ItemGrid
{
    [SerializeField] private GameObject usableItemButtonPrefab;
    [SerializeField] private GameObject usableSkillButtonPrefab;

    private Character character;

    protected override void Awake()
    {
        base.Awake();
    }

    private void OnEnable()
    {
        Events.instance.AddListener<StartMoveEvent>(onStartMove);
        Events.instance.AddListener<MoveReadyEvent>(onMoveReady);
        
        Events.instance.AddListener<HideHUDEvent>(onHideHud);
    }

    private void OnDisable()
    {
        Events.instance.RemoveListener<StartMoveEvent>(onStartMove);
        Events.instance.RemoveListener<MoveReadyEvent>(onMoveReady);

        Events.instance.RemoveListener<HideHUDEvent>(onHideHud);
    }

    private void onHideHud(HideHUDEvent e)
    {
        // Reuses the last stored character, which may be null, in which case the grid is just
        // cleared.
        if (e.Visible && BattleManager.IsPlayerControlledTurn("Player"))
        {
            SetCharacter(character);
        }
        else
        {
            clearGrid();
        }
    }

    private void onStartMove(StartMoveEvent e)
    {
        if (CharacterUtils.IsPlayerControlled(e.Character))
        {
            SetCharacter(e.Character);
        }
        else
        {
            clearGrid();
        }
    }

    private void onMoveReady(MoveReadyEvent e)
    {
        clearGrid();
    }

    /// <summary>
    /// Sets the character, which will show a button for each usable item the character has.
    /// </summary>
    /// <param name="character">Character.</param>
    public void SetCharacter(Character character)
    {
        this.character = character;

        // The grid is always cleared first, so a null character leaves it empty.
        clearGrid();

        if (character != null)
        {
            foreach (IUsable usable in character.Usables)
            {
                if (usable is UsableSkill)
                {
                    // The prefab used by addToGrid is switched before each button is created,
                    // since skills and items use different buttons.
                    swapPrefab(usableSkillButtonPrefab);
                }
                else
                {
                    swapPrefab(usableItemButtonPrefab);
                }

                GameObject gameObject = addToGrid();

                // Each button receives its usable through SetUsableItem.
                gameObject.SendMessage("SetUsableItem", usable);
            }
        }
    }

    private void swapPrefab(GameObject prefab)
    {
        gridItemPrefab = prefab;
    }
}
