/*
 * Collects and sends a bug report through Unity's user reporting client. An OpenBugReportEvent
 * triggers createReportData, which shows the modal, captures a screenshot and builds a report
 * holding save file, objective, mission and locale data, then reveals the form and thumbnail.
 * Submitting copies the summary, category and description into that report and shows upload
 * progress. On completion it resets everything through onClickCancel, then shows a success or
 * error panel for four seconds. isReportCreating and isReportSubmitting stop each stage from
 * starting twice while a callback is pending.
 */
using System;
using Unity.Cloud.UserReporting;
using Unity.Cloud.UserReporting.Plugin;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using TMPro;
using UnityEngine.UI;
using System.IO;

public class BugReportForm : MonoBehaviour {

	[SerializeField] private ButtonUI SubmitButton;
	[SerializeField] private ButtonUI[] CancelButtons;

	[SerializeField] private TMP_InputField SummaryInput;

	[SerializeField] private TMP_InputField DescriptionInput;

	[SerializeField] private TMP_Dropdown CategoryDropdown;

	[SerializeField] private TextMeshProUGUI ProgressText;

	[SerializeField] private Image ThumbnailViewer;

	[SerializeField] private GameObject modal;
	[SerializeField] private GameObject formBox;
	[SerializeField] private GameObject submittingBox;
	[SerializeField] private GameObject successBox;
	[SerializeField] private GameObject errorBox;

	/// <summary>
	/// These are write-only toggles for each panel, and each skips the call when its object is
	/// unassigned.
	/// </summary>
	private bool showModal {
		set {
			if(modal) {
				modal.SetActive( value );
			}
		}
	}

	private bool showForm {
		set {
			if( formBox ) {
				formBox.SetActive( value );
			}
		}
	}
	private bool showSubmitting {
		set {
			if( submittingBox ) {
				submittingBox.SetActive( value );
			}
		}
	}

	private bool showError {
		set {
			if( errorBox ) {
				errorBox.SetActive( value );
			}
		}
	}

	private bool showSuccess {
		set {
			if( successBox ) {
				successBox.SetActive( value );
			}
		}
	}

	private UnityUserReportingUpdater unityUserReportingUpdater;
	public UserReport CurrentUserReport { get; private set; }
	/// <summary>
	/// Holds the same report as CurrentUserReport; cancel clears its screenshots before dropping
	/// both references.
	/// </summary>
	private UserReport currentReport;

	private bool isInitialized;
	private bool isReportCreating;
	private bool isReportSubmitting;

	private string _gameVersion;
	/// <summary>
	/// Caches the revision string and fetches it again whenever the cached value is null or empty.
	/// </summary>
	private string gameVersion { 
		get {
			if( string.IsNullOrEmpty( _gameVersion ) )
				_gameVersion = AssetFinder.Version.Revision; 
			return _gameVersion;
		} 
	}

	private void Awake() {
		this.unityUserReportingUpdater = new UnityUserReportingUpdater();

		// Every cancel button shares one handler, which tears down the whole report state.
		if( this.CancelButtons != null ) {
			foreach( ButtonUI cancelButton in this.CancelButtons ) {
				cancelButton.OnClick = this.onClickCancel;
			}
		}

		if( this.SubmitButton ) {
			this.SubmitButton.OnClick = this.onClickSubmit;
		}

		// Every panel starts hidden until a report is requested.
		this.showModal = false;
		this.showForm = false;
		this.showError = false;
		this.showSuccess = false;
		this.showSubmitting = false;
	}

	private void OnEnable() {
		GameEvents.Events.instance.AddListener<GameEvents.OpenBugReportEvent>( onOpenBugReport );
	}

	private void OnDisable() {
		GameEvents.Events.instance.RemoveListener<GameEvents.OpenBugReportEvent>( onOpenBugReport );
	}

	private void Start() {
		// Set up cloud services if not already performed via the editor services tab.
		UnityUserReporting.Configure();

		this.isInitialized = true;
	}

	/// <summary>
	/// Each frame reapplies the client flags, then resets the updater enumerator and starts it
	/// again as a coroutine.
	/// </summary>
	private void Update() {
		UnityUserReporting.CurrentClient.IsSelfReporting = true;
		UnityUserReporting.CurrentClient.SendEventsToAnalytics = false;

		this.unityUserReportingUpdater.Reset();
		this.StartCoroutine( this.unityUserReportingUpdater );
	}

	private void onOpenBugReport( GameEvents.OpenBugReportEvent e ) {
		createReportData();
	}

	private void onClickSubmit() {
		this.submitUserReport();
	}

	private void onClickCancel() {
		// currentReport is still null if cancel runs before the creation callback has fired.
		if( this.currentReport != null){
			this.currentReport.Screenshots.Clear();
			this.currentReport = null;
		}
		this.unityUserReportingUpdater.Reset();
		// Undoes createReportData setting this to true.
		InputConsolidated.IsKeyboardInUse = false;
		this.CurrentUserReport = null;
		this.clearForm();
		this.showModal = false;
		this.showForm = false;
		this.showError = false;
		this.showSuccess = false;
		this.showSubmitting = false;
		this.isReportCreating = false;
		this.isReportSubmitting = false;
	}

	private void createReportData() {
		// Only the creation callback or cancel clears this flag, so repeated open events are
		// ignored while a report is being built.
		if( isReportCreating ) {
			return;
		}
		
		InputConsolidated.IsKeyboardInUse = true;
		unityUserReportingUpdater.Reset();
		isReportCreating = true;
		showModal = true;
		showForm = false;
		showError = false;
		showSuccess = false;
		showSubmitting = false;

		// Requests a screenshot of at most 2048 by 2048; the callback discards the result.
		UnityUserReporting.CurrentClient.TakeScreenshot( 2048, 2048, delegate ( UserReportScreenshot s ) {} );

		UnityUserReporting.CurrentClient.CreateUserReport( delegate ( UserReport br ) {

			currentReport = br;
			if( string.IsNullOrEmpty( br.ProjectIdentifier ) ) {
				Debug.LogWarning( "The user report's project identifier is not set. Please setup cloud services using the Services tab or manually specify a project identifier when calling UnityUserReporting.Configure()." );
			}

			if ( File.Exists( GameState.instance.SaveFilePath ) ) {
				// SaveFilename is used as a format string with ".dat" as its first argument, so a
				// {0} placeholder in it becomes ".dat". The file is attached as raw bytes with a
				// text/plain type.
				br.Attachments.Add(new UserReportAttachment( String.Format( GameState.instance.SaveFilename, ".dat" ), GameState.instance.SaveFilePath, "text/plain", File.ReadAllBytes( GameState.instance.SaveFilePath ) ));
			}

			if (GameState.CurrentObjective != null) {
				br.DeviceMetadata.Add(new UserReportNamedValue( "Objective", GameState.CurrentObjective.ID ));
				br.DeviceMetadata.Add(new UserReportNamedValue( "Objective Status", GameState.CurrentObjective.ObjectiveStatus.ToString() ));
				br.DeviceMetadata.Add(new UserReportNamedValue( "Objective Zone", GameState.CurrentObjective.Zone.ID ));
			}
			// Mission details are added only inside an arena scene that has a current mission.
			if (GameManager.IsArenaScene && GameState.CurrentMission != null) {
				br.DeviceMetadata.Add(new UserReportNamedValue( "Mission Type", GameState.CurrentMission.MissionType.ToString() ));
				br.DeviceMetadata.Add(new UserReportNamedValue( "Mission Outcome", GameState.CurrentMission.EncounterOutcome.Outcome.ToString() ));
				br.DeviceMetadata.Add(new UserReportNamedValue( "Mission Scene", GameState.CurrentMission.SceneName.ToString() ));
				br.DeviceMetadata.Add(new UserReportNamedValue( "Mission Faction", GameState.CurrentMission.Faction.ToString() ));
				br.DeviceMetadata.Add(new UserReportNamedValue( "Mission Facility", GameState.CurrentMission.Facility.ID ));
				br.DeviceMetadata.Add(new UserReportNamedValue( "Mission RoomSet", GameState.CurrentMission.RoomSetAsset.ID ));
				br.DeviceMetadata.Add(new UserReportNamedValue( "Mission Alert", GameState.CurrentMission.EncounterOutcome.Alert.ToString() ));
				br.DeviceMetadata.Add(new UserReportNamedValue( "Mission Seed", GameState.CurrentMission.Scenario.LevelSeed.ToString() ));
			}
			br.DeviceMetadata.Add(new UserReportNamedValue( "Current Language", I2.Loc.LocalizationManager.CurrentLanguage ));
			br.DeviceMetadata.Add(new UserReportNamedValue( "Store", Utils.GetStoreType() ));
			string Platform = "Unknown";
			string Version = "0.0";
			// Reads the Platform and Version entries the client already put in the metadata; if
			// either appears more than once, the last one wins.
			foreach (UserReportNamedValue namedValue in br.DeviceMetadata) {
				if(namedValue.Name == "Platform") {
					Platform = namedValue.Value;
				} else if(namedValue.Name == "Version") {
					Version = namedValue.Value;
				}
			}
			// With Platform "Android" and Version "1.2" the dimension is "Android.1.2"; with
			// neither present it falls back to "Unknown.0.0".
			br.Dimensions.Add(new UserReportNamedValue( "Platform.Version", string.Format("{0}.{1}", Platform, Version ) ));

			CurrentUserReport = br;
			showForm = true;
			setThumbnail( br );

			// Re-enables the button that submitUserReport disables.
			SubmitButton.Interactable = true;

			isReportCreating = false;
		} );
	}

	public void submitUserReport() {
		// Only onClickCancel clears this flag, and the send callback calls it.
		if( this.isReportSubmitting ) {
			return;
		}
		this.isReportSubmitting = true;
		this.SubmitButton.Interactable = false;
		if ( this.SummaryInput != null ) {
			this.CurrentUserReport.Summary = this.SummaryInput.text;
		}
		if(this.CategoryDropdown != null){
			// The dropdown value is the index of the selected option; its text is stored both as a
			// dimension and as a field.
			string category = this.CategoryDropdown.options[this.CategoryDropdown.value].text;
			this.CurrentUserReport.Dimensions.Add(new UserReportNamedValue("Category", category));
			this.CurrentUserReport.Fields.Add(new UserReportNamedValue("Category", category));
		}
		if (this.DescriptionInput != null) {
			UserReportNamedValue field = default( UserReportNamedValue );
			field.Name = "Description";
			field.Value = this.DescriptionInput.text;
			this.CurrentUserReport.Fields.Add(field);
		}

		this.showForm = false;
		this.showSubmitting = true;

		UnityUserReporting.CurrentClient.SendUserReport( this.CurrentUserReport, delegate ( float uploadProgress, float downloadProgress ) {
			if( this.ProgressText != null ) {
				// The P format multiplies by 100 and shows two decimals, so an upload progress of
				// 0.5 reads as 50.00 %, with spacing set by the culture.
				string percentage = String.Format("{0:P}",uploadProgress);
				this.ProgressText.text = percentage;
			}
		}, delegate ( bool success, UserReport br2 ) {
			// onClickCancel runs first, hiding every panel and clearing both busy flags; the
			// coroutine then shows only the success or error panel.
			this.onClickCancel();
			this.StartCoroutine( success ? ShowSuccess() : ShowError() );
		} );
	}

	private void setThumbnail( UserReport userReport ) {
		if( userReport != null && this.ThumbnailViewer != null ) {
			byte[] imageBytes = Convert.FromBase64String( userReport.Thumbnail.DataBase64 );
			// The 1 by 1 texture is a placeholder that LoadImage resizes to the decoded image, so
			// the sprite rectangle below covers the whole picture with a centred pivot.
			Texture2D imageTexture = new Texture2D( 1, 1 );
			imageTexture.LoadImage( imageBytes );
			this.ThumbnailViewer.sprite = Sprite.Create( imageTexture, new Rect( 0, 0, imageTexture.width, imageTexture.height ), new Vector2( 0.5f, 0.5f ) );
			this.ThumbnailViewer.preserveAspect = true;
		}
	}

	private void clearForm() {
		this.SummaryInput.text = null;
		this.DescriptionInput.text = null;
	}

	private IEnumerator ShowSuccess() {
		this.showSuccess = true;

		// Configure runs again after a successful send, before the panel hides four seconds later.
		UnityUserReporting.Configure();

		yield return new WaitForSeconds( 4f );
		this.showSuccess = false;
	}

	private IEnumerator ShowError() {
		this.showError = true;
		yield return new WaitForSeconds( 4f );
		this.showError = false;
	}
}
