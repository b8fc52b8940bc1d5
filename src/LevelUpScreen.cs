/*
 * Level-up screen that shows the team, focuses the first character with a pending level-up and
 * feeds that character to the display and level-up panels. The panels come from the inspector or
 * are built from prefabs in Awake. Enabling the screen, and each LevelUpEvent after a delay,
 * reruns showLevelUpCharacters, which refills the team grid and raises ShowCharacterEvent for
 * onShowCharacter to handle. The close button stays disabled until 1.5 s after a level-up
 * character is shown, and then raises ShowScreenEvent.
 */
using System.Linq;
using DG.Tweening;
using GameEvents;
using UnityEngine;

public class LevelUpScreen : MonoBehaviour
{
    [SerializeField] private GameObject characterGridPrefab;
    [SerializeField] private GameObject characterDisplayPrefab;
    [SerializeField] private GameObject characterLevelUpPrefab;

    [SerializeField] private GameObject characterGrid;
    [SerializeField] private GameObject characterDisplay;
    [SerializeField] private GameObject characterLevelUp;

    [SerializeField] private ButtonUI closeButton;
    [SerializeField] private Transform contentParent;

    // Use this for initialization
    void Awake()
    {
        // Plain assignment replaces any other OnClick handler on the close button.
        closeButton.OnClick = onClose;
        // Starts disabled; only the delayed call in showLevelUpCharacters enables it, so it stays
        // disabled while nobody has a pending level-up.
        closeButton.Interactable = false;

        // A panel is built from its prefab only when none was assigned and a content parent
        // exists.
        if (contentParent && characterGrid == null && characterGridPrefab != null)
        {
            characterGrid = UIUtils.InstantiatePrefab(characterGridPrefab, contentParent);
        }
        if (contentParent && characterDisplay == null && characterDisplayPrefab != null)
        {
            characterDisplay = UIUtils.InstantiatePrefab(characterDisplayPrefab, contentParent);
        }
        if (contentParent && characterLevelUp == null && characterLevelUpPrefab != null)
        {
            characterLevelUp = UIUtils.InstantiatePrefab(characterLevelUpPrefab, contentParent);
        }
    }

    private void OnEnable()
    {
        Events.instance.AddListener<ShowCharacterEvent>(onShowCharacter);
        Events.instance.AddListener<LevelUpEvent>(onLevelUp);

        // Runs after the listeners are added so the ShowCharacterEvent it raises reaches
        // onShowCharacter.
        showLevelUpCharacters();
    }

    private void OnDisable()
    {
        Events.instance.RemoveListener<ShowCharacterEvent>(onShowCharacter);
        Events.instance.RemoveListener<LevelUpEvent>(onLevelUp);
    }

    private void onLevelUp(LevelUpEvent e)
    {
        float delayFor = 0.75f;
        // A level-up that changed the class waits 1.5 s instead of 0.75 s before the screen
        // refreshes.
        if (e.StatsChange.Class != e.Character.Stats.Class)
        {
            delayFor = 1.5f;
        }

        DOVirtual.DelayedCall(delayFor, () =>
        {
            showLevelUpCharacters();
            characterDisplay.SetActive(true);
            characterDisplay.SendMessage("SetCharacter", (ICharacter)e.Character);
        });
    }

    private void onShowCharacter(ShowCharacterEvent e)
    {
        if (e.Character != null)
        {
            characterDisplay.SetActive(true);
            characterDisplay.SendMessage("SetCharacter", (ICharacter)e.Character);

            characterLevelUp.SetActive(true);
            characterLevelUp.SendMessage("SetCharacter", (ICharacter)e.Character);
        }
    }

    private void showLevelUpCharacters()
    {
        if (GameState.instance != null && GameState.Team != null)
        {
            var team = GameState.Team;

            // When nobody has a pending level-up nothing changes, including the close button's
            // state.
            if (team.Any(c => c.IsLevelUp))
            {
                closeButton.Interactable = false;
                characterGrid.SetActive(true);
                characterGrid.SendMessage("SetCharacters", team.ToList());

                // The first character in team order with a pending level-up.
                var levelUpFirst = team.Where(c => c.IsLevelUp).First();

                Events.instance.Raise(new ShowCharacterEvent { Character = levelUpFirst });
                // An empty ShowDisplayItemEvent clears the currently displayed item.
                Events.instance.Raise(new ShowDisplayItemEvent());

                // Repeating the pair after 0.1 s gives a second delivery to any listener that was
                // not subscribed at the first raise.
                DOVirtual.DelayedCall(0.1f, () => {
                    Events.instance.Raise(new ShowCharacterEvent { Character = levelUpFirst });
                    Events.instance.Raise(new ShowDisplayItemEvent());
                });

                DOVirtual.DelayedCall(1.5f, () => {
                    closeButton.Interactable = true;
                });
            }
        }
    }

    private void onClose()
    {
        // A default-constructed event, so the target screen is whatever the Screen type's default
        // value is.
        Events.instance.Raise(new ShowScreenEvent<PanelScreenManager.Screen>());
    }
}
