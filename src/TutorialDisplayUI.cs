/*
 * Shows tutorial text boxes on request from the game event bus and lays them out line by line.
 * onShowTutorialBox stores the key and tutorial, then showTutorial clears the old lines and starts
 * showDelayed. That coroutine builds one text item per line, translated by key and index when the
 * language isn't English, then reveals the items one at a time while resizing the box to the
 * content height. After that it adds an optional input glyph and finally the close button.
 * isShowing blocks new requests while this runs, and displayed holds the key so the same tutorial
 * isn't shown twice in a row until a hide event clears it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using RewiredConsts;
using DG.Tweening;

/// <summary>
/// Class to control the tutorial boxes with lots of text that pop up at certain points in the game. Using the GameEvent system.
/// </summary>
public class TutorialDisplayUI : MonoBehaviour {
	[SerializeField]
	private GameObject box;

	[SerializeField]
	private GameObject prefab;

	[SerializeField]
	private GameObject glyphDisplay;

	[SerializeField]
	private Transform parent;

	// buttons
	[SerializeField]
	private EffectButton closeButton;

	[SerializeField]
	private EffectButton closeButtonJS;

	List<GameObject> items = new List<GameObject>();

	//current tutorial being displayed
	private string displayed;
	private RectTransform boxRt;
	private RectTransform parentRt;

	private ShowJoystickGlyph glyph;
	private TutorialBox currentTutorial;
	private bool isShowing;

	private void Awake() {
		if (box) {
			// The box starts hidden and stays inactive until a tutorial is shown.
			box.SetActive(true);
			boxRt = box.GetComponent<RectTransform>();
			box.SetActive(false);
		}

		if (parent) {
			parentRt = parent.GetComponent<RectTransform>();
		}

		if (glyphDisplay) {
			glyph = glyphDisplay.GetComponent<ShowJoystickGlyph>();
		}

		if (closeButton) {
			// Both buttons share one handler; showCloseButton decides which one is visible for the
			// current input device.
			closeButton.OnClick = onClickClose;
		}

		if (closeButtonJS) {
			closeButtonJS.OnClick = onClickClose;
		}
	}

	private void OnEnable() {
		//register to show tutorial in the game
		GameEvents.Events.instance.AddListener<GameEvents.ShowTutorialBoxEvent>(onShowTutorialBox);
		GameEvents.Events.instance.AddListener<GameEvents.HideTutorialBoxEvent>(onHideTutorialBox);
		GameEvents.Events.instance.AddListener<GameEvents.HideAllTutorialBoxesEvent>(onHideAllTutorialBoxes);
		GameEvents.Events.instance.AddListener<GameEvents.SwitchInputEvent>(onSwitchInputEvent);
		GameEvents.Events.instance.AddListener<GameEvents.LanguageUpdatedEvent>(onLanguageUpdated);

		//a tutorial cut short by a disable starts again
		if (isShowing) {
			showTutorial(currentTutorial);
		}
	}

	private void OnDisable() {
		GameEvents.Events.instance.RemoveListener<GameEvents.ShowTutorialBoxEvent>(onShowTutorialBox);
		GameEvents.Events.instance.RemoveListener<GameEvents.HideTutorialBoxEvent>(onHideTutorialBox);
		GameEvents.Events.instance.RemoveListener<GameEvents.HideAllTutorialBoxesEvent>(onHideAllTutorialBoxes);
		GameEvents.Events.instance.RemoveListener<GameEvents.SwitchInputEvent>(onSwitchInputEvent);
		GameEvents.Events.instance.RemoveListener<GameEvents.LanguageUpdatedEvent>(onLanguageUpdated);
	}

	private void onClickClose() {
		// Closing goes through the event bus, so onHideTutorialBox clears displayed and hides the
		// box like any other hide request.
		GameEvents.Events.instance.Raise(new GameEvents.HideTutorialBoxEvent() {Key = displayed});
	}

	private void showCloseButton() {
		// During a tutorial mission no close button is offered, so only a hide event can dismiss
		// the box.
		if (GameState.CurrentMission != null && GameState.CurrentMission.IsTutorial) {
			hideCloseButton();
			return;
		}

		// A controller gets the JS button and the other is hidden, otherwise the reverse, so at
		// most one close button is active.
		if (InputConsolidated.IsControllerInUse) {
			if (closeButtonJS) {
				closeButtonJS.gameObject.SetActive(true);
			}

			if (closeButton) {
				closeButton.gameObject.SetActive(false);
			}
		}
		else {
			if (closeButton) {
				closeButton.gameObject.SetActive(true);
			}

			if (closeButtonJS) {
				closeButtonJS.gameObject.SetActive(false);
			}
		}
	}

	private void hideCloseButton() {
		if (closeButton) {
			closeButton.gameObject.SetActive(false);
		}

		if (closeButtonJS) {
			closeButtonJS.gameObject.SetActive(false);
		}
	}

	private void onSwitchInputEvent(GameEvents.SwitchInputEvent e) {
		// Only swaps buttons on a visible box; a box still building gets its button at the end of
		// showDelayed.
		if (box && box.activeInHierarchy) {
			showCloseButton();
		}
	}

	private bool shouldShowTutorial(GameEvents.ShowTutorialBoxEvent e) {
		// HideGlyphs suppresses every box, a tutorial mission forces showing whatever e.Show says,
		// and otherwise e.Show decides.
		if (GameManager.HideGlyphs) {
			return false;
		}

		if (GameState.CurrentMission != null && GameState.CurrentMission.IsTutorial) {
			return true;
		}

		return e.Show;
	}

	private void onLanguageUpdated(GameEvents.LanguageUpdatedEvent e) {
		// Rebuilds the visible box in the new language, but not while a build is already running.
		if (!isShowing && currentTutorial != null && box && box.activeSelf) {
			showTutorial(currentTutorial);
		}
	}

	private void onShowTutorialBox(GameEvents.ShowTutorialBoxEvent e) {
		if (!isShowing && shouldShowTutorial(e)) {
			//if not displayed already
			if (string.IsNullOrEmpty(displayed) || displayed != e.Key) {
				isShowing = true;

				displayed = e.Key;
				currentTutorial = e.Tutorial;
				showTutorial(e.Tutorial);
			}
		}
	}

	private void showTutorial(TutorialBox tutorial) {
	
		if (box) {
			box.SetActive(true);
		}

		hideCloseButton();
		// The glyph is moved under box before ClearChildren(parent), keeping it out of the
		// children being cleared; showDelayed moves it back under parent when a glyph is needed.
		glyph.gameObject.SetActive(false);
		glyph.transform.SetParent(box.transform);

		//clear existing
		items.Clear();
		UIUtils.ClearChildren(parent);

		//show lines
		if (box) {
			box.SetActive(false);
		}
		// tutorial.Glyph is a game action name; null or empty means no glyph is shown.
		StartCoroutine(showDelayed(tutorial.Lines, tutorial.Glyph));
	}

	IEnumerator showDelayed(string[] lines, string gameAction) {
		yield return new WaitForSeconds(0.35f);

		if (box) {
			box.SetActive(true);
		}

		int i = 0;
		foreach (string l in lines) {
			string newL = l;
			if (!Language.IsEnglish) {
				// Example: key "Move", second line (i = 1) looks up term "tutorial_move_1"; in
				// English the given line text is used as is.
				newL = LocalizationManager.GetTermTranslation(string.Format("tutorial_{0}_{1}", displayed.ToLower(), i));
			}

			var go = UIUtils.InstantiatePrefab(prefab, parent);
			// Activated to set the text, then deactivated so the lines can be revealed one at a
			// time below.
			go.SetActive(true);
			go.GetComponent<TextMeshProUGUI>().text = newL;
			go.SetActive(false);
			items.Add(go);

			i++;
		}

		//hide and show box to redo layout
		if (box) {
			box.SetActive(false);
		}

		//wait one frame then show
		yield return null;

		if (box) {
			box.SetActive(true);
		}

		// With the default size of 0 this sets the height to 40, only the padding, before any line
		// is visible.
		resizeBox();

		//once more wait, some kind of layout issue
		foreach (GameObject go in items) {
			go.SetActive(true);
			yield return null;

			// Height follows the parent's current height plus 40; e.g. parent 120 gives a box of
			// 160. Lines then appear 0.1 s apart.
			resizeBox(parentRt.rect.size.y);
			yield return new WaitForSeconds(0.1f);
		}

		//show glyph
		if (!string.IsNullOrEmpty(gameAction)) {
			glyph.gameObject.SetActive(true);
			glyph.transform.SetParent(parent);

			// The action name must be set before updateGlyph so the glyph matches the requested
			// action.
			glyph.Action.Name = gameAction;

			glyph.updateGlyph();

			// Waits a frame so the parent's height includes the glyph before it is measured.
			yield return null;
			resizeBox(parentRt.rect.size.y);
		}

		showCloseButton();

		// Cleared only at the very end; until then onShowTutorialBox and onLanguageUpdated do
		// nothing.
		isShowing = false;
	}

	private void resizeBox(float size = 0) {
		if (boxRt && parentRt) {
			// Keeps the box's current width and changes only its height.
			boxRt.sizeDelta = new Vector2(boxRt.rect.size.x, size + 40);
		}
	}

	private void onHideAllTutorialBoxes(GameEvents.HideAllTutorialBoxesEvent e) {
		// Neither hide handler stops a running showDelayed or changes isShowing.
		displayed = "";

		if (box) {
			box.SetActive(false);
		}
	}

	private void onHideTutorialBox(GameEvents.HideTutorialBoxEvent e) {
		displayed = "";

		if (box) {
			box.SetActive(false);
		}
	}
}
