/*
 * A button in a grid of characters that a usable item can target. A click broadcasts
 * SelectItemTargetEvent. Every grid item receives it, and only the one holding that character
 * turns Selected and pulsing, so the highlight moves between items. With a controller, moving
 * focus onto an item sends a preview event instead of a selection.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;

public class CharacterGridItemUI : ButtonUI, ICharacter {

	private Character character;

    protected override void Awake() {
		base.Awake();
	}

	protected override void OnEnable() {
		base.OnEnable();
		GameEvents.Events.instance.AddListener<GameEvents.SelectItemTargetEvent>(onSelectTarget);
	}

	protected override void OnDisable() {
		base.OnDisable();
		GameEvents.Events.instance.RemoveListener<GameEvents.SelectItemTargetEvent>(onSelectTarget);
		// Stops any DOTween tweens targeted at this component, such as a pulse, so they don't keep
		// running on a hidden item.
		DOTween.Kill(this);
	}

	private void onSelectTarget(GameEvents.SelectItemTargetEvent e) {
		// Compared by reference, so an item with no character matches only a null target.
		Selected = e.Target == character;
		Pulse = e.Target == character;
	}

	protected override void onClick() {
		if (character != null) {
			GameEvents.Events.instance.Raise(new GameEvents.SelectItemTargetEvent() {
				Target = character
			});
		}
	}

    public override void OnSelect(BaseEventData eventData) {
        base.OnSelect(eventData);
        // Previews only for controller navigation; mouse focus changes raise nothing.
        if (InputConsolidated.IsControllerInUse && character != null) {
            GameEvents.Events.instance.Raise(new GameEvents.PreviewItemTargetEvent() {
				Target = character
			});
        }
    }

	public void SetCharacter(Character details) {
		character = details;
	}
}
