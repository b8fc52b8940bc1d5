/*
 * Drives the level-up screen for one character. It switches between a class-picking grid and a
 * stat-assignment screen, tracks how many of the level's points remain, and raises a LevelUpEvent
 * once all points are spent and confirmed. Stat clicks arrive on the global event bus as
 * ClickStatPointEvent, are clamped and recorded in changingStats, then rebroadcast as
 * ChangeStatPointEvent, which this class also hears to update pointsLeft and its buttons.
 * SetCharacter must run before clicks or class events arrive, because those handlers read
 * character and the stats it sets up.
 */
using DG.Tweening;
using UnityEngine;

using GameEvents;
using TMPro;
using I2.Loc;
using StatTypes = PlayerStat.Type;

public class CharacterLevelUp : MonoBehaviour {
	[SerializeField] TextMeshProUGUI pointsLeftDisplay;
	[SerializeField] ButtonUI submitButton;
	[SerializeField] ButtonUI resetButton;
	[SerializeField] GameObject statsUpgradeScreen;
	[SerializeField] GameObject classGrid;
	[SerializeField] GameObject classScreen;
	[SerializeField] GameObject detailScreen;

	/// <summary>
	/// UIPanel wrappers for the four screens, created in Awake and added to or removed from
	/// InputConsolidated as the shown screen changes.
	/// </summary>
	UIPanel statsPanel;
	UIPanel classGridPanel;
	UIPanel classPanel;
	UIPanel detailPanel;
	/// <summary>
	/// pointsAvailable is the level's budget (2 when levelling, otherwise 0); pointsLeft mirrors
	/// the last ChangeStatPointEvent.
	/// </summary>
	int pointsAvailable;
	int pointsLeft;

	/// <summary>
	/// Keep track of changes here
	/// </summary>
	Character character;
	/// <summary>
	/// changingStats holds only this session's additions, kept apart from currentStats (the
	/// character's own stats), so a reset can discard them.
	/// </summary>
	CharacterStats changingStats;
	CharacterStats currentStats;
	bool newClassAdded;
	/// <summary>
	/// Points spent so far; the reset button is enabled only while this is above zero.
	/// </summary>
	int pointsAssigned { get { return pointsAvailable - pointsLeft; } }

	Character.ClassType selectedClass;
	bool isModalOpen;

	/// <summary>
	/// Adds a UIPanel to any screen that lacks one, so the panel fields are set once Awake has run.
	/// </summary>
	void Awake(){
		statsPanel = statsUpgradeScreen.GetOrAddComponent<UIPanel> ();
		classGridPanel = classGrid.GetOrAddComponent<UIPanel> ();
		classPanel = classScreen.GetOrAddComponent<UIPanel> ();
		detailPanel = detailScreen.GetOrAddComponent<UIPanel> ();
	}
	void OnEnable () {
		Events.instance.AddListener<ClickStatPointEvent> (onClickPoint);
		Events.instance.AddListener<ChangeStatPointEvent> (onChangePoints);
		Events.instance.AddListener<AddClassEvent> (onAddClass);
		Events.instance.AddListener<LevelUpEvent> (onLevelUp);
		Events.instance.AddListener<ShowDisplayItemEvent> (onSelectClass);
		Events.instance.AddListener<PreviewClassEvent> (onPreviewClass);
		// This can run before any character is set, which is why setButtonState checks character
		// for null.
		setButtonState ();
        statsPanel.OnCancelEvent += StatsPanel_OnCancelEvent;
		classPanel.OnCancelEvent += ClassPanel_OnCancelEvent;
    }

	void OnDisable(){
		Events.instance.RemoveListener<ClickStatPointEvent> (onClickPoint);
		Events.instance.RemoveListener<ChangeStatPointEvent> (onChangePoints);
		Events.instance.RemoveListener<AddClassEvent> (onAddClass);
		Events.instance.RemoveListener<LevelUpEvent> (onLevelUp);
		Events.instance.RemoveListener<ShowDisplayItemEvent> (onSelectClass);
		Events.instance.RemoveListener<PreviewClassEvent> (onPreviewClass);
		
        statsPanel.OnCancelEvent -= StatsPanel_OnCancelEvent;
		classPanel.OnCancelEvent -= ClassPanel_OnCancelEvent;
		InputConsolidated.RemovePanel (statsPanel);
		InputConsolidated.RemovePanel (classGridPanel);
		InputConsolidated.RemovePanel (classPanel);
		InputConsolidated.RemovePanel (detailPanel);
    }
	void Start(){
		if (submitButton) {
			submitButton.OnClick += onClickSubmit;
		}
		if (resetButton) {
			resetButton.OnClick += onClickReset;
		}
	}
	/// <summary>
	/// Reloads the same character, which creates an empty changingStats and restores the point
	/// count.
	/// </summary>
	void onClickReset(){
		SetCharacter(character);
	}

	void onPreviewClass(PreviewClassEvent e){
		//only preview if they don't have a class selected
		if (character.Class == Character.ClassType.None && classGrid.activeInHierarchy && classScreen) {
			// When a different class is previewed, turning the screen off first makes it run its
			// enable callbacks again before it receives the new class.
			if (selectedClass != e.Class.Class) {
				classScreen.SetActive (false);
			}
			classScreen.SetActive(true);
			classScreen.SendMessage ("SetCharacter", character);
			classScreen.SendMessage ("SetClass", e.Class);
			selectedClass = e.Class.Class;
		}
	}
	/// <summary>
	/// Handles a class being chosen in the grid; unlike a preview, it also rebroadcasts the point
	/// count and gives the class panel input.
	/// </summary>
	void onSelectClass(ShowDisplayItemEvent e){
		if (e.DisplayItem is CharacterClass && character.Class == Character.ClassType.None && classGrid.activeInHierarchy) {
            Events.instance.Raise(new HideAllTutorialBoxesEvent());
            if (classScreen) {
				CharacterClass c = (CharacterClass)e.DisplayItem;
				if (selectedClass != c.Class) {
					classScreen.SetActive (false);
				}
				classScreen.SetActive(true);
				classScreen.SendMessage ("SetCharacter", character);
				classScreen.SendMessage ("SetClass", c);
				// Re-raises the unchanged count, so listeners such as ClassAddButton refresh their
				// state.
				Events.instance.Raise(new ChangeStatPointEvent { PointsLeft = pointsLeft});
                InputConsolidated.AddPanel(classPanel);
                selectedClass = c.Class;
			}	
		} 
	}
	void StatsPanel_OnCancelEvent (UIPanel obj){
		InputConsolidated.RemovePanel (statsPanel);
	}
	void ClassPanel_OnCancelEvent (UIPanel obj){
		InputConsolidated.RemovePanel (classPanel);
	}
	/// <summary>
	/// Disables submit at once and releases every panel, then reloads the character 0.1 s later,
	/// ignoring time scale, but only if this object is still active by then.
	/// </summary>
	void onLevelUp(LevelUpEvent e){
		submitButton.Interactable = false;
		InputConsolidated.RemovePanel (statsPanel);
		InputConsolidated.RemovePanel (classGridPanel);
		InputConsolidated.RemovePanel (classPanel);
		InputConsolidated.RemovePanel (detailPanel);
		DOVirtual.DelayedCall (0.1f, () => {
			if(gameObject.activeInHierarchy){
				SetCharacter (character);
			}
		}, true);
	}
	/// <summary>
	/// Takes effect only when a class is given and points remain: the grid is hidden, the class is
	/// added to changingStats and to the stats screen, and one point is spent on it through the
	/// normal click path.
	/// </summary>
	void onAddClass(AddClassEvent e){
        Events.instance.Raise(new HideAllTutorialBoxesEvent());
        InputConsolidated.RemovePanel (classGridPanel);
		InputConsolidated.RemovePanel (classPanel);
		showStatScreen ();
		if (e.Class != null && pointsLeft > 0) {
			newClassAdded = true;
			if (classGrid) {
				classGrid.SetActive (false);
			}
			changingStats.AddStatValue(e.Class);
			statsUpgradeScreen.SendMessage("AddClass", e.Class);
			StartCoroutine(addStatPoint(e.Class.Class));
		}
		setButtonState ();
	}
	/// <summary>
	/// Waits one frame, then raises a click with Value 1, which onClickPoint clamps like any user
	/// click.
	/// </summary>
	System.Collections.IEnumerator addStatPoint(Character.ClassType klass){
		yield return null;
		Events.instance.Raise(new ClickStatPointEvent(){
			Class = klass,
			Value = 1
		});
	}

	/// <summary>
	/// e.Value is the requested total, clamped between the current value and current + changed +
	/// pointsLeft; the difference from the present total is the cost. Example: current 3, changed
	/// 1, pointsLeft 1: Value 7 gives 5, diff 1, pointsLeft 0; Value 2 gives 3, diff -1, pointsLeft
	/// 2.
	/// </summary>
	void onClickPoint(ClickStatPointEvent e){
		if (character.IsLevelUp) {
			int characterCurrentStat = 0;
			int changingStat = 0;
			if(e.Type != StatTypes.None){
				characterCurrentStat = currentStats.GetStatValue (e.Type);
				changingStat = changingStats.GetStatValue(e.Type);
			} else if(e.Class != Character.ClassType.None){
				characterCurrentStat = currentStats.GetStatValue(e.Class);
				changingStat = changingStats.GetStatValue(e.Class);
			}
			int newValue =  Mathf.Clamp(e.Value, characterCurrentStat, characterCurrentStat + changingStat + pointsLeft);
			int statDiff = newValue - (characterCurrentStat + changingStat);
            if(statDiff > 0)
            {
                SoundManager.PlayClip(SoundEffects.Type.LevelUpAdd);
            }
            else if(statDiff < 0)
            {
                SoundManager.PlayClip(SoundEffects.Type.LevelUpRemove);
            }
			if (e.Type != StatTypes.None) {
				changingStats.AddStatValue(e.Type, statDiff);
			} else if(e.Class != Character.ClassType.None){
				changingStats.AddStatValue (e.Class, statDiff);
			} else {
				Debug.Log ("Issue with ClickStatPointEvent");
				return;
			}
			// pointsLeft is not changed here; it updates when this same event reaches
			// onChangePoints.
			Events.instance.Raise(new ChangeStatPointEvent {Type = e.Type, Class = e.Class, NewValue = newValue, PointsLeft = pointsLeft - statDiff});
		}
	}
	void onChangePoints(ChangeStatPointEvent e){
		pointsLeft = e.PointsLeft;
		setButtonState ();
		if (character.IsLevelUp && pointsLeft == 0) {
			InputConsolidated.AddPanel(detailPanel);
		}
	}
	/// <summary>
	/// The confirm message gets the first name and the level being reached; LevelUpEvent is raised
	/// only if the dialog returns true.
	/// </summary>
	void onClickSubmit(){
		if (character.IsLevelUp && pointsLeft == 0) {
			Events.instance.Raise (new OpenConfirmEvent () {
				Message = string.Format(ScriptLocalization.code_levelup_confirm,character.FirstName, character.Level + 1),
				OKButton = ScriptLocalization.code_confirm,
				Action = (bool obj)=>{
					if(obj){
						Events.instance.Raise (new LevelUpEvent () {
							Character = character,
							StatsChange = changingStats,
							NewClass = newClassAdded,
						});
					}
				}
			});
		}
	}

	/// <summary>
	/// Uses the preview layouts, so no input panels or tutorial boxes are set and changingStats is
	/// left as it was.
	/// </summary>
	public void PreviewCharacter(Character details){
		character = details;
		previewwDefaultScreen ();
		if (character.IsLevelUp) {
			pointsAvailable = 2;
			Events.instance.Raise (new ChangeStatPointEvent () {
				PointsLeft = 2
			});
		}  else {
			pointsAvailable = 0;
			Events.instance.Raise (new ChangeStatPointEvent () {
				PointsLeft = 0
			});
		}
	}
	/// <summary>
	/// Starts a fresh session with an empty changingStats and a cleared class flag. The point count
	/// reaches pointsLeft through onChangePoints.
	/// </summary>
	public void SetCharacter(Character details){
		character = details;
		changingStats = new CharacterStats();
		newClassAdded = false;
		currentStats = character.Stats;
		showDefaultScreen ();
		if (character.IsLevelUp) {
			pointsAvailable = 2;
			Events.instance.Raise (new ChangeStatPointEvent () {
				PointsLeft = 2
			});
		} else {
			pointsAvailable = 0;
			Events.instance.Raise (new ChangeStatPointEvent () {
				PointsLeft = 0
			});
		}
	}

	void previewwDefaultScreen(){
		if (character.IsLevelUp) {
			if (character.Class == Character.ClassType.None) {
				previewClassScreen ();
			} else {
				previewStatsScreen ();
			}
		} else {
			previewStatsScreen();
		}
	}
	/// <summary>
	/// A levelling character with no class must pick one first; every other case goes to the stat
	/// screen.
	/// </summary>
	void showDefaultScreen(){
		if (character.IsLevelUp) {
			if (character.Class == Character.ClassType.None) {
				showClassScreen ();
			} else {
				showStatScreen ();
			}
		} else {
			showStatScreen();
		}
	}
	void hideAll(){
		if (statsUpgradeScreen) {
			statsUpgradeScreen.SetActive (false);
		}
		if (detailScreen){
			detailScreen.SetActive(false);
		}
		if (classGrid) {
			classGrid.SetActive (false);
		}
		if (classScreen){
			classScreen.SetActive(false);
		}
	}

	void previewClassScreen(){
		if (classGrid) {
			classGrid.SetActive (true);
		}
		if (classScreen) {
			classScreen.SetActive (false);
		}
		if (detailScreen) {
			detailScreen.SetActive (false);
		}
		if (statsUpgradeScreen) {
			statsUpgradeScreen.SetActive (false);
		}
		// Fills the grid with every class from GameState.
		classGrid.SendMessage ("SetClasses", GameState.instance.GetAllClasses());
		setButtonState ();
	}
	void showClassScreen(){
		previewClassScreen ();
		InputConsolidated.RemovePanel (statsPanel);
		InputConsolidated.AddPanel (classGridPanel);
		Events.instance.Raise(new ShowTutorialBoxEvent { Key="LevelUpChooseClass", Settings = new BoxAutoPosition.Settings(){ AnchorPosition = new Vector2(90, -80)}});
	}
	void previewStatsScreen(){
		if (classGrid) {
			classGrid.SetActive (false);
		}
		if (classScreen) {
			classScreen.SetActive (false);
		}
		if (detailScreen){
			detailScreen.SetActive(true);
		}
		if (statsUpgradeScreen) {
			statsUpgradeScreen.SetActive (true);
		}
		statsUpgradeScreen.SendMessage ("SetCharacter", character);

		setButtonState ();
	}

	/// <summary>
	/// The stats panel takes input from the class grid, and three tutorial boxes are requested,
	/// each at a fixed anchor offset.
	/// </summary>
	void showStatScreen(){
		previewStatsScreen ();
		InputConsolidated.RemovePanel (classGridPanel);

		InputConsolidated.AddPanel (statsPanel);
		Events.instance.Raise(new ShowTutorialBoxEvent { Key="LevelUpPoints", Settings = new BoxAutoPosition.Settings(){ AnchorPosition = new Vector2(-128, -15)}});
		Events.instance.Raise(new ShowTutorialBoxEvent { Key="LevelUpPointsCon", Settings = new BoxAutoPosition.Settings(){ AnchorPosition = new Vector2(85, 10)}});

		Events.instance.Raise(new ShowTutorialBoxEvent { Key="LevelUpStatEffects", Settings = new BoxAutoPosition.Settings(){ AnchorPosition = new Vector2(325, -155)}});
	}

	/// <summary>
	/// Submit is enabled only while levelling with every point spent.
	/// </summary>
	void setButtonState(){
		if (submitButton) {
			submitButton.Interactable = character != null && (character.IsLevelUp && pointsLeft == 0);
		}
		if (resetButton) {
			resetButton.Interactable = character != null && pointsAssigned > 0;
		}
	}
}
