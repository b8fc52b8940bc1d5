/*
 * Shows one of three localized prompts, depending on whether a character is selected and whether
 * the objective set through SetObjective accepts that character. Listening runs only while the
 * button is enabled. The prompt is rebuilt on each ShowCharacterEvent, which also records the
 * selected character, and on each UpdateObjectiveMoneyEvent, where only the re-check runs.
 */
using GameEvents;
using I2.Loc;
using TMPro;
using UnityEngine;

public class CharacterSlotButton : ButtonUI {
    [SerializeField]
    TextMeshProUGUI messageDisplay;

    private Objective objective;
    private Character selectedCharacter;

    protected override void OnEnable() {
        base.OnEnable();

        Events.instance.AddListener<ShowCharacterEvent>(onShowCharacter);
        Events.instance.AddListener<UpdateObjectiveMoneyEvent>(onUpdateObjectiveMoney);
    }

    protected override void OnDisable() {
        base.OnDisable();

        Events.instance.RemoveListener<ShowCharacterEvent>(onShowCharacter);
        Events.instance.RemoveListener<UpdateObjectiveMoneyEvent>(onUpdateObjectiveMoney);
    }

    public void SetObjective(Objective objective) {
        this.objective = objective;
    }

    private void onUpdateObjectiveMoney(UpdateObjectiveMoneyEvent e) {
        updateMessage();
    }

    private void onShowCharacter(ShowCharacterEvent e) {
        selectedCharacter = e.Character;
        updateMessage();
    }

    protected override void onClick() {
        // Raises a ShowCharacterEvent without setting its Character. Listeners, including this
        // one, take whatever Character the new event carries as the selection.
        Events.instance.Raise(new ShowCharacterEvent());
    }

    void updateMessage() {
        // A selected character with no objective set falls to the "can't add" text, not the
        // "select" prompt.
        if (selectedCharacter != null && objective != null && objective.CanAddCharacter(selectedCharacter)) {
            messageDisplay.text = ScriptLocalization.code_obj_add;
        }
        else if (selectedCharacter != null) {
            messageDisplay.text = ScriptLocalization.code_obj_cant_add;
        }
        else {
            messageDisplay.text = ScriptLocalization.code_obj_select;
        }
    }
}
