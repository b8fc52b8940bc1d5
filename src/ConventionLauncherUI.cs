/*
 * Drives the convention pre-mission screen: it fills its own grid with difficulty tiles, builds a
 * recruit roster when a difficulty is picked, tracks which recruits the player ticks, and enables
 * Start only for a complete choice. Choices arrive as SelectDifficultyEvent and SelectClassEvent
 * through the shared event hub, and Start and Reset go out as StartConventionMissionEvent and
 * ResetConventionGameEvent. Each time the roster changes, it is pushed to the separate character
 * grid with SendMessage("SetCharacters").
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ConventionLauncherUI:ItemGrid {
	[SerializeField]
	private GameObject selectScreen;
	[SerializeField]
	private GameObject scoreScreen;

	[SerializeField]
	private GameObject characterGrid;

	[SerializeField]
    private ButtonUI startButton;
	[SerializeField]
    private ButtonUI resetButton;
	[SerializeField]
    private ButtonUI tutorialButton;

	private Mission.Difficulty difficulty;
	private Character.Faction faction;

	private List<Character> characters;
	private List<Character> selectedCharacters;

	private MissionAsset missionAsset;
	private MissionType missionType;
	private bool isStarted;
	private bool isSetup;

	void Awake() {
		characters = new List<Character>();
		selectedCharacters = new List<Character>();

        if (startButton) {
            startButton.OnClick = onClickStart;
        }
        if (resetButton) {
            resetButton.OnClick = onClickReset;
        }
        if (tutorialButton) {
            tutorialButton.OnClick = onClickTutorial;
        }
	}

	/// <summary>
	/// The handlers are removed again in OnDisable, so a disabled screen ignores selections.
	/// </summary>
	void OnEnable() {
		GameEvents.Events.instance.AddListener<GameEvents.SelectDifficultyEvent>(onSelectDifficulty);
		GameEvents.Events.instance.AddListener<GameEvents.SelectClassEvent>(onSelectClass);
		GameEvents.Events.instance.AddListener<GameEvents.ResetConventionGameEvent>(onResetConventionGame);
	}

	void OnDisable() {
		GameEvents.Events.instance.RemoveListener<GameEvents.SelectDifficultyEvent>(onSelectDifficulty);
		GameEvents.Events.instance.RemoveListener<GameEvents.SelectClassEvent>(onSelectClass);
		GameEvents.Events.instance.RemoveListener<GameEvents.ResetConventionGameEvent>(onResetConventionGame);
		isSetup = false;
	}

  	void StartScreen () {
        setup();
  		setState();
 	}

	void setDefaultState() {

	}

	/// <summary>
	/// Start is usable only with a difficulty, its faction and exactly three recruits. The null
	/// check matters because setDifficulty sets the selection to null until the next class event.
	/// </summary>
	void setState() {
		if (startButton) {
			startButton.Interactable = difficulty != Mission.Difficulty.None &&
			faction != Character.Faction.None &&
			selectedCharacters != null &&
			selectedCharacters.Count == 3;
		}
	}

	/// <summary>
	/// Rebuilds the difficulty tiles (Easy, Hard and Impossible only), resends the current roster,
	/// then refreshes Start.
	/// </summary>
	void setup() {
		
		clearGrid(false);
		addDifficultyToGrid(Mission.Difficulty.Easy);
		addDifficultyToGrid(Mission.Difficulty.Hard);
		addDifficultyToGrid(Mission.Difficulty.Impossible);

		characterGrid.SendMessage("SetCharacters",characters);		

		setState();
		setDefaultState();
	}

	void onSelectDifficulty(GameEvents.SelectDifficultyEvent e) {
		setDifficulty(e.Difficulty);
	}

	/// <summary>
	/// Picking a difficulty drops the previous selection. It then rolls one fresh recruit per class
	/// whose Locked flag is false, equipped randomly for that difficulty, so earlier picks are no
	/// longer in the roster.
	/// </summary>
	void setDifficulty(Mission.Difficulty difficulty) {
		this.difficulty = difficulty;
		this.faction = getDifficultyFaction(difficulty);  
		this.selectedCharacters=null;
		characters = new List<Character>();
		foreach(var charclass in AssetFinder.AllCharacterClasses.Where(c=>c.Locked==false)) {
			characters.Add(CharacterUtils.GetRecruitWithRandomEquipment(charclass.Class,difficulty));
		}
		characterGrid.SendMessage("SetCharacters",characters);		
		setState();
	}

	void addDifficultyToGrid(Mission.Difficulty diff) {
    	var element = addToGrid();
    	// Each tile gets the faction asset tied to its difficulty and the matching difficulty
    	// asset; either can be null when no asset matches.
    	element.BroadcastMessage("SetFaction",AssetFinder.AllFactions.Where((f)=>{return f.Faction == getDifficultyFaction(diff);}).FirstOrDefault());
		element.SendMessage("SetDifficulty",AssetFinder.AllDiffifulties.Where((d)=>d.Difficulty==diff).FirstOrDefault());		
	}

	/// <summary>
	/// Medium and Insane are mapped although setup adds no tile for them. Any other value gives
	/// None, which keeps Start disabled.
	/// </summary>
	Character.Faction getDifficultyFaction(Mission.Difficulty diff) {
		switch (diff) {
			case Mission.Difficulty.Easy:
				return Character.Faction.Pirates;		
			case Mission.Difficulty.Medium:
				return Character.Faction.Raiders;					
			case Mission.Difficulty.Hard:
				return Character.Faction.FeralAndroids;		
			case Mission.Difficulty.Impossible:
				return Character.Faction.Cultists;
			case Mission.Difficulty.Insane:
				return Character.Faction.AIAndroids;						
		}
		return Character.Faction.None;
	}

	void onSelectClass(GameEvents.SelectClassEvent e) {
		// Looks up the roster entry by class. If none matches, the selection is left as is, but
		// Start is still refreshed. The Contains checks make a repeated select or deselect of the
		// same recruit do nothing.
		var c = characters.Where((chr)=>chr.Class==e.Class).FirstOrDefault();
		if (selectedCharacters == null) {
			selectedCharacters = new List<Character>();
		}
		if (c != null) {
			if (e.Selected && !selectedCharacters.Contains(c)) {
				selectedCharacters.Add(c);
			} else if (!e.Selected && selectedCharacters.Contains(c)) {
				selectedCharacters.Remove(c);
			}
		}
		setState();
	}

	/// <summary>
	/// The SelectDifficultyEvent is raised before the fields are cleared, so it carries the
	/// difficulty held before the reset. Afterwards the roster and selection are empty and Start is
	/// disabled.
	/// </summary>
	void onResetConventionGame(GameEvents.ResetConventionGameEvent e=null) {
		GameEvents.Events.instance.Raise(new GameEvents.SelectDifficultyEvent(){
			Difficulty = this.difficulty
		});	
		difficulty = Mission.Difficulty.None;
		faction=Character.Faction.None;
		characters.Clear();
		if (selectedCharacters != null) {
			selectedCharacters.Clear();
		}
        characterGrid.SendMessage("SetCharacters",characters);
        setState();
	}

    void onClickStart() {
		GameEvents.Events.instance.Raise(new GameEvents.StartConventionMissionEvent(){
			Difficulty=this.difficulty,
			Faction=this.faction,
			Team=this.selectedCharacters
		});
    }

    void onClickReset() {
    	GameEvents.Events.instance.Raise(new GameEvents.ResetConventionGameEvent());
    }

    void onClickTutorial() {
    }

    MissionTypeAsset getMissionType(MissionType type) {
    	return AssetFinder.AllMissionTypes.Where((m)=>m.MissionType==type).FirstOrDefault();
    }

}
