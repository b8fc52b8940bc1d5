/*
 * Holds several menu widgets. SaveSlot opens an overlay on click and registers it as an input
 * panel; either cancel route removes that panel and hides the overlay. BuyPromoUI and
 * CreateSaveModal are promo dialogs that only supply setting keys and small overrides.
 * FindSaveModal checks typed save names as they change and starts a continued game once a loadable
 * save is found.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class SaveSlot : ButtonUI {
	[SerializeField] ButtonUI cancelButton;
	[SerializeField] GameObject overlay;

	UIPanel overlayPanel;

	#region ButtonUI
	/// <summary>
	/// The overlay is switched on while its UIPanel is fetched or added, so Unity runs that panel's
	/// Awake then, and it is hidden again straight after.
	/// </summary>
	protected override void Awake() {
		if(cancelButton) {
			cancelButton.OnClick = onClickCancel;
		}
		if(overlay) {
			overlay.SetActive(true);
			overlayPanel = overlay.GetOrAddComponent<UIPanel>();
			overlayPanel.OnCancelEvent += onClickCancel;
			overlay.SetActive(false);
		}
		base.Awake();
	}
	
	/// <summary>
	/// Removes the overlay's input panel so a disabled slot does not leave it registered.
	/// </summary>
	protected override void OnDisable() {
		InputConsolidated.RemovePanel(overlayPanel);
		base.OnDisable();
	}
	#endregion

	/// <summary>
	/// Handles the panel's cancel event; the parameterless overload below lets the cancel button
	/// share it.
	/// </summary>
	void onClickCancel(UIPanel panel) {
		InputConsolidated.RemovePanel(panel);
		if(overlay) {
			overlay.SetActive(false);
		}
	}

	protected void onClickCancel() {
		onClickCancel(overlayPanel);
	}

	protected override void onClick () {
		if(overlay) {
			overlay.SetActive(true);
		}
		// The overlay is shown and also pushed to input handling, which the cancel paths undo.
		InputConsolidated.AddPanel(overlayPanel);
	}
}

public class BuyPromoUI : PromoUI {
	TextMeshProUGUI buyButtonDisplay;
	
	protected override void Awake() {
		if(promoButton) {
			buyButtonDisplay = promoButton.GetComponentInChildren<TextMeshProUGUI>();
		}
		base.Awake();
	}
	protected override void Start() {
		base.Start();
		if(buyButtonDisplay) {
			// The button label is replaced from settings, keeping its current text when the
			// setting is absent.
			buyButtonDisplay.text = GameState.instance.GetSetting("buy_button_message", buyButtonDisplay.text);
		}
	}

	protected override string promoLinkKey {
		get {
			return "buy_url";
		}
	}
	protected override string boxTitleKey {
		get {
			return "buy_box_title";
		}
	}
	protected override string boxMessageKey {
		get {
			return "buy_box_message";
		}
	}
}

public class CreateSaveModal : SignupPromoUI {
	protected override void Awake() {
		base.Awake();
		// Set after base.Awake, so it overrides any value assigned there.
		missionCnt = 2;
	}
	protected override string boxTitleKey {
		get {
			return "convention_box_title";
		}
	}
	protected override string boxMessageKey {
		get {
			return "convention_box_message";
		}
	}
	protected override void signUpSuccess () {
		// The sign-up email address doubles as the save file name.
		GameEvents.Events.instance.Raise(new GameEvents.SaveStateEvent(){SaveFile = emailAddress});
		gameObject.SetActive(false);
	}
}

public class FindSaveModal : MonoBehaviour {
	[SerializeField] ButtonUI loadButton;
	[SerializeField] ButtonUI cancelButton;
	[SerializeField] UnityEngine.UI.InputField textInput;
	[SerializeField] TextMeshProUGUI fileStatus;

	string fileName = "";
	bool fileFound;
	
	void Awake() {
		if(loadButton) {
			loadButton.OnClick = onClickLoad;
		}
		if(cancelButton) {
			cancelButton.OnClick = onClickCancel;
		}
		if(textInput) {
			textInput.onValueChanged.AddListener(onChangeText);
		}
	}

	/// <summary>
	/// Each opening starts from a blank state, so a file found in an earlier opening cannot be
	/// loaded again without retyping.
	/// </summary>
	void OnEnable() {
		fileName = "";
		fileFound = false;
		StartCoroutine(focus());
	}

	/// <summary>
	/// Waits until the end of the frame before disabling the load button and focusing the text
	/// field.
	/// </summary>
	IEnumerator focus() {
		yield return new WaitForEndOfFrame();
		if(loadButton) {
			loadButton.Interactable = false;
		}
		if(textInput) {
			textInput.ActivateInputField();
		}
	}

	void Update() {
		// The Return key starts the game only while the current text names a loadable save.
		if(fileFound && Input.GetKeyUp(KeyCode.Return)) {
			startGame();
		}
	}
	
	void onClickLoad() {
		if(fileFound && !string.IsNullOrEmpty(fileName)) {
			startGame();
		}
	}

	void startGame() {
		GameEvents.Events.instance.Raise(new GameEvents.StartGameEvent(){Type=GameManager.GameType.Continue, SaveFile = fileName});
		gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Runs on every text change: fileName keeps the input only while GameState.CanLoad accepts it
	/// and is emptied otherwise, so loading always uses the last accepted name.
	/// </summary>
	void onChangeText(string input) {
		fileFound = GameState.CanLoad(input);

		if(loadButton) {
			loadButton.Interactable = fileFound;
		}
		if(fileStatus &&  !fileStatus.gameObject.activeSelf) {
			fileStatus.gameObject.SetActive(true);
		}
		if(fileFound) {
			fileStatus.text = "Save data found";
			fileName = input;
		} else {
			fileStatus.text = "Not found";
			fileName = "";
		}
	}
	
	void onClickCancel() {
		gameObject.SetActive(false);
	}
}
