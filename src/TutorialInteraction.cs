/*
 * Lets tutorial targets react to the player step by step. Each instance carries one step; when a
 * DialogHighlightEvent names the object matched to that step, the target becomes clickable, shows
 * and animates its highlight and, for world objects, asks for the cursor to center on it. A click
 * inside the highlight's collider raises a TutorialInteractionEvent with the step, then the target
 * stays unclickable until the next highlight event. TutorialInteractionUI is the UI form: it
 * pulses the overlay colour instead of scaling, delays its highlight by half a second, maps
 * certain steps to controller buttons, and treats closing a container as finishing the loot steps.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

/// <summary>
/// Class to make it easier to walk the player through the steps in the tutorial.
/// </summary>
public class TutorialInteraction : MonoBehaviour {
	[SerializeField]
	public DOETutorial.Tutorial.Interaction step;

	[SerializeField]
	protected GameObject highlight;

	/// <summary>
	/// The UI subclass sets this to false, which stops it from centering the cursor on itself.
	/// </summary>
	protected bool isThisGmeObject = true;

	private Collider2D coll;
	private bool isClicked;
	private bool isClickable;
	/// <summary>
	/// Shared by every instance; the UI subclass ignores its button shortcuts while it is false.
	/// Within this class it is only set back to true, 0.1 s after a dialog advance.
	/// </summary>
	public static bool AcceptInput = true;

	protected virtual void Awake() {
		if (highlight) {
			// The click test uses the highlight's collider; with no highlight, coll stays null and
			// Update never registers a click.
			coll = highlight.GetComponent<Collider2D>();
		}
	}

	protected virtual void OnEnable () {
		//register to show tutorial in the game
		GameEvents.Events.instance.AddListener<GameEvents.DialogHighlightEvent>(onDialogHighlight);
		GameEvents.Events.instance.AddListener<GameEvents.HideTutorialEvent>(onHideTutorial);
		GameEvents.Events.instance.AddListener<GameEvents.DialogAdvanceEvent>(onDialogAdavance);
	}

	protected virtual void OnDisable() {
		GameEvents.Events.instance.RemoveListener<GameEvents.DialogHighlightEvent>(onDialogHighlight);
		GameEvents.Events.instance.RemoveListener<GameEvents.HideTutorialEvent>(onHideTutorial);
		GameEvents.Events.instance.RemoveListener<GameEvents.DialogAdvanceEvent>(onDialogAdavance);
	}

	// Use this for initialization
	void Start () {
		highlight.SetActive(false);
	}

	protected virtual void Update () {
		// Clicks are tested against the collider in world space, so clicks outside it are ignored.
		if ((ArenaInput.IsClicked()) && coll != null && coll.OverlapPoint(InputConsolidated.GetClickPosition())) {
			clickOnElement();
		}
	}

	protected void clickOnElement() {
		// isClicked ignores a second call within 0.2 s, and isClickable stays false until the next
		// highlight event names this step.
		if (!isClicked && isClickable) {
			isClicked = true;

			GameEvents.Events.instance.Raise(new GameEvents.TutorialInteractionEvent() {Interaction = step});

			isClickable = false;
			if (highlight) {
				highlight.SetActive(isClickable);
			}

			DOVirtual.DelayedCall(0.2f, () => {isClicked = false;});
		}
	}

	protected virtual bool isActive() {
		return true;
	}
    
	private void onDialogAdavance(GameEvents.DialogAdvanceEvent e) {
        DOVirtual.DelayedCall(0.1f, () => { AcceptInput = true; });
    }

    private void onHideTutorial(GameEvents.HideTutorialEvent e) {
		endHighlight();

		highlight.SetActive(false);
	}

	protected virtual void onDialogHighlight(GameEvents.DialogHighlightEvent e) {
		// Matching is by string: the event object's text is compared with the HighlightObjects
		// entry looked up by the step's name.
		isClickable = (e.Object).ToString() == DOETutorial.HighlightObjects.GetValue(step.ToString());

		if (highlight) {
			// isActive lets subclasses veto the highlight even when the step matches.
			highlight.SetActive(isClickable && isActive());

			if (highlight.activeSelf) {
				startHighlight();
			}
			else {
				endHighlight();
			}
		}
			
		// Only world objects center the cursor; UI targets skip it.
		if (isClickable && isThisGmeObject) {
			StartCoroutine(centerOnTarget());
		}
	}

	IEnumerator centerOnTarget() {
		// Raised twice, 0.1 s apart, with the same position.
		GameEvents.Events.instance.Raise(new GameEvents.CenterCursorEvent() {Location = transform.position});
		yield return new WaitForSeconds(0.1f);
		GameEvents.Events.instance.Raise(new GameEvents.CenterCursorEvent() {Location = transform.position});
	}

	protected virtual void startHighlight() {
		// Scales back and forth to 1.25 over 1 s without end; the id lets endHighlight kill it.
		highlight.transform.DOScale(1.25f, 1.0f).SetLoops(-1, LoopType.Yoyo).SetId(this);
	}

	protected virtual void endHighlight() {
		// Kills every tween tagged with this instance.
		DOTween.Kill(this);
	}
}

public class TutorialInteractionUI : TutorialInteraction {
	private Button button;
	private MaskableGraphic overlay;
	private Color original;

	protected override void Awake() {
		// The highlight must carry a Button; its clicks take the same clickOnElement path and
		// debounce.
		button = highlight.GetComponent<Button>();
		button.onClick.AddListener(clickOnElement);

		// Update is overridden below, so the collider found here is not used for hit tests in this
		// subclass.
		base.Awake();

		if (highlight != null) {
			overlay = highlight.GetComponent<MaskableGraphic>();
			if (overlay != null) {
				// Kept so endHighlight can restore the overlay after the pulse.
				original = overlay.color;
			}
		}

		isThisGmeObject = false;
	}

	protected override void OnEnable () {
		base.OnEnable();

		GameEvents.Events.instance.AddListener<GameEvents.CloseContainerEvent>(onCloseContainer);
	}

	protected override void OnDisable() {
		base.OnDisable();

		GameEvents.Events.instance.RemoveListener<GameEvents.CloseContainerEvent>(onCloseContainer);
	}

	protected override void Update () {
		// While false, no button shortcut is processed; button clicks still reach clickOnElement.
		if (!TutorialInteraction.AcceptInput) {
			return;
		}

		if (step == DOETutorial.Tutorial.Interaction.FireButton || 
			step == DOETutorial.Tutorial.Interaction.OverwatchConfirm) {
			// Fire and overwatch-confirm steps complete on the Confirm action, checked on the Game
			// layer.
			if (InputConsolidated.IsButtonDown("Confirm", InputConsolidated.InputLayer.Game)) {
				clickOnElement();
				return;
			}
		}

		if (step == DOETutorial.Tutorial.Interaction.OverwatchChoose &&
			InputConsolidated.IsButtonDown("Overwatch", InputConsolidated.InputLayer.Game)) {
			clickOnElement();
			return;
		}

		if (step == DOETutorial.Tutorial.Interaction.HelpButton || 
			step == DOETutorial.Tutorial.Interaction.HelpClose) {
			if (InputConsolidated.IsButtonDown("Open Help", InputConsolidated.InputLayer.Game)) {
				clickOnElement();
				return;
			}
		}

		if (step == DOETutorial.Tutorial.Interaction.MiniMapOpen || 
			step == DOETutorial.Tutorial.Interaction.MiniMapClose) {
			// Toggle Map is checked on both the Modal and Game layers; either one completes the
			// map steps.
			if (InputConsolidated.IsButtonDown("Toggle Map", InputConsolidated.InputLayer.Modal)) {
				clickOnElement();
			}
			else if (InputConsolidated.IsButtonDown("Toggle Map", InputConsolidated.InputLayer.Game)) {
				clickOnElement();
			}
		}
	}

	protected override bool isActive() {
		return true;
	}

	private void onCloseContainer(GameEvents.CloseContainerEvent e) {
		// Closing any container completes the loot steps, still subject to the clickable check in
		// clickOnElement.
		if (step == DOETutorial.Tutorial.Interaction.LootOneCollect || step == DOETutorial.Tutorial.Interaction.LootTwoCollect) {
			clickOnElement();
		}
	}

	protected override void onDialogHighlight(GameEvents.DialogHighlightEvent e) {
		//delay before highlight
		DOVirtual.DelayedCall(0.5f, () => {
			base.onDialogHighlight(e);
		});
	}

	protected override void startHighlight() {
		if (overlay != null) {
			// Pulses toward red at 1.3 times the original alpha; e.g. alpha 0.4 tweens to red at
			// 0.52 and back every second.
			DOTween.To(()=> overlay.color, x=> overlay.color = x, Utils.GetColorTransparent(GameColors.Red, (original.a * 1.3f)), 1.0f).SetLoops(-1, LoopType.Yoyo).SetId(this);
		}
	}

	protected override void endHighlight() {
		if (overlay != null) {
			DOTween.Kill(this);
			// Puts back the colour captured in Awake, so the pulse leaves no tint behind.
			overlay.color = original;
		}
	}
}
