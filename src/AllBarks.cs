/*
 * Loads bark phrase sets from YAML resources into a per-class lookup plus one mercenary set, then
 * turns a phrase request for a character into localized text and raises it as an on-screen
 * message. ShowBark calls GetBarkText, which pools lines from the character's class, the merc set
 * and a generic set, picks one at random, translates it and fills its placeholders through
 * insertVariables. The two-character overloads first swap EnemySighted for a faction-specific
 * phrase based on the other character's class. Placeholder numbers come from the current mission's
 * experience records and the battle participants.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using I2.Loc;

public class AllBarks {
	/// <summary>
	/// Keyed by class; barks whose Classes list is empty are filed under ClassType.None and serve
	/// as the generic pool.
	/// </summary>
	public Dictionary<Character.ClassType, Bark> barks;
	/// <summary>
	/// Holds the last loaded file with IsMerc set, or null if none was loaded.
	/// </summary>
	public Bark mercBarks;

	public AllBarks() {
		initialize();
	}

	void initialize() {
		System.Diagnostics.Stopwatch watch = new Stopwatch();
		watch.Start();
		barks = new Dictionary<Character.ClassType, Bark>();
		foreach(TextAsset yamlFile in AssetFinder.AllBarks) {
			Bark bark = Utils.DeserializeResource<Bark>(yamlFile);
			// IsMerc is tested first, so a merc file is never also filed under the classes it
			// lists.
			if(bark.IsMerc) {
				mercBarks = bark;
			} else if(bark.Classes.Count() > 0) {
				foreach(Character.ClassType klass in bark.Classes) {
					addBarkData(klass, bark);
				}
			} else {
				addBarkData(Character.ClassType.None, bark);
			}
		}
		watch.Stop();
		UnityEngine.Debug.LogFormat("LoadingBM Barks {0} ms", watch.ElapsedMilliseconds);
	}

	/// <summary>
	/// When two files name the same class, the one loaded later replaces the earlier one instead of
	/// making Dictionary.Add throw on the duplicate key.
	/// </summary>
	void addBarkData(Character.ClassType klass, Bark bark) {
		if(barks.ContainsKey(klass)) {
			barks[klass] = bark;
		} else {
			barks.Add(klass, bark);
		}
	}

	/// <summary>
	/// Turrets never bark, and an empty result raises no event.
	/// </summary>
	public void ShowBark(Bark.Phrase phrase, Character character) {
		if(character.IsTurret) { return; }


		string dialog = GetBarkText(phrase, character);
		if(!string.IsNullOrEmpty(dialog)) {
			GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent() {
				MessageType = getDialogType(phrase),
				Message = dialog,
				ReceivingObj=character.Object,
				Time = 3
			});
		}
	}

	public void ShowBark(Bark.Phrase phrase, Character character, Character other) {
		if(character.IsTurret) { return; }
		string dialog = GetBarkText(phrase, character, other);
		if(!string.IsNullOrEmpty(dialog)) {
			GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent() {
				MessageType = getDialogType(phrase),
				Message = dialog,
				ReceivingObj=character.Object,
				Time = 3
			});
		}
	}

	/// <summary>
	/// Enemy-tagged characters stay silent for the hit, death, low-health and low-ammo phrases.
	/// </summary>
	public string GetBarkText(Bark.Phrase phrase, Character character) {
		if(character.IsTurret) { return ""; }
		if(character.CompareTag("Enemy") && skipEnemyDialog(phrase)) { return ""; }


		List<string> barkList = new List<string>();
		if(barks.ContainsKey(character.Class) && barks[character.Class].GetBarks(phrase) != null) {
			barkList.AddRange(barks[character.Class].GetBarks(phrase));
		}
		if(mercBarks != null && character.IsMerc && mercBarks.GetBarks(phrase) != null) {
			barkList.AddRange(mercBarks.GetBarks(phrase));
		}
		// For player-tagged characters the generic lines are added only when the pool is small, so
		// a class with 2 Kill lines gets the generic lines as well, while a class with 3 does not.
		if(character.CompareTag("Player") && barkList.Count <= 2 && barks.ContainsKey(Character.ClassType.None) && barks[Character.ClassType.None].GetBarks(phrase) != null) {
			barkList.AddRange(barks[Character.ClassType.None].GetBarks(phrase));
		}

		// The randomly chosen entry is passed to the localization manager as the term to
		// translate.
		string dialog = LocalizationManager.GetTranslation(Utils.GetRandom(barkList), true, 0, true, false, null, null, true);
		if(string.IsNullOrEmpty(dialog)) {
			// If no translation came back, another random entry is used as literal text.
			dialog = Utils.GetRandom(barkList);
		}
		return insertVariables(dialog, character);
	}

	/// <summary>
	/// Enemy classes not listed in the switch keep the plain EnemySighted phrase.
	/// </summary>
	public string GetBarkText(Bark.Phrase phrase, Character character, Character other) {
		if(phrase == Bark.Phrase.EnemySighted) {
			switch(other.Class) {
			case Character.ClassType.Hazard:
			case Character.ClassType.Annihilator:
			case Character.ClassType.AnnihilatorHealer:
			case Character.ClassType.AnnihilatorMech:
			case Character.ClassType.AnnihilatorStealth:
			case Character.ClassType.HazardBomber:
			case Character.ClassType.HazardSniper: phrase = Bark.Phrase.EnemySightedAndroid; break;
			case Character.ClassType.Swashbuckler: phrase = Bark.Phrase.EnemySightedPirates; break;
			case Character.ClassType.Butcher:
			case Character.ClassType.ButcherSniper:
			case Character.ClassType.ButcherJunkie: phrase = Bark.Phrase.EnemySightedRaiders; break;
			case Character.ClassType.Scourge:
			case Character.ClassType.ScourgeSniper:
			case Character.ClassType.Sanguin: phrase = Bark.Phrase.EnemySightedCultists; break;
			}
		}
		string dialog = GetBarkText(phrase, character);
		return insertVariables(dialog, other);
	}

	/// <summary>
	/// The same four phrases also count as alerts in getDialogType.
	/// </summary>
	bool skipEnemyDialog(Bark.Phrase phrase) {
		return phrase == Bark.Phrase.IsHit || phrase == Bark.Phrase.Death || phrase == Bark.Phrase.HealthLow || phrase == Bark.Phrase.AmmoLow;
	}

	string insertVariables(string dialog, Character character) {
		if(string.IsNullOrEmpty(dialog)) { return dialog; }
		dialog = dialog.Replace("{name}", character.FirstName);
		dialog = dialog.Replace("{fullname}", character.Name);
		dialog = dialog.Replace("{num_kills}", Mathf.Max(1, getNumberOfKills(character)).ToString()); //max 1 so it won't say "kill 0 androids"
		// Hits are also floored at 1, so a character with 0 recorded hits shows "1".
		dialog = dialog.Replace("{num_hits}", Mathf.Max(1, getNumberOfHits(character)).ToString());
		dialog = dialog.Replace("{num_left}", getNumberOfEnemiesLeft(character).ToString());
		return dialog;
	}

	/// <summary>
	/// For player-tagged characters this counts living Enemy-tagged battle participants; for anyone
	/// else it counts living characters among the mission's experience records, and it is 0 when
	/// there is no mission.
	/// </summary>
	int getNumberOfEnemiesLeft(Character character) {
		if(character.CompareTag("Player")) {
			return BattleManager.Participants.Where(c => c.CompareTag("Enemy") && !c.Dead).Count();
		} else if(GameState.CurrentMission != null) {
			return GameState.CurrentMission.Experiences.Keys.Where(c => !c.Dead).Count();
		}
		return 0;
	}

	int getNumberOfHits(Character character) {
		Mission.Experience experience = getBattleExperience(character);
		return experience != null ? experience.Hits : 0;
	}
	
	/// <summary>
	/// For a player-tagged character this is that character's own kill count; for anyone else it is
	/// the number of dead characters in the mission's experience records.
	/// </summary>
	int getNumberOfKills(Character character) {
		if(character.CompareTag("Player")) {
			Mission.Experience experience = getBattleExperience(character);
			return experience != null ? experience.Kills.Count : 0;
		} else if(GameState.CurrentMission != null) {
			return GameState.CurrentMission.Experiences.Keys.Where(c => c.Dead).Count();
		}
		return 0;
	}

	/// <summary>
	/// Returns null when there is no mission or the character has no record, and callers read that
	/// as 0.
	/// </summary>
	Mission.Experience getBattleExperience(Character character) {
		return GameState.CurrentMission != null && GameState.CurrentMission.Experiences.ContainsKey(character) ? GameState.CurrentMission.Experiences[character] : null;
	}

	/// <summary>
	/// The hit, death, low-health, low-ammo and ally-killed phrases become alerts; all other
	/// phrases are shown as dialog.
	/// </summary>
	GameEvents.ShowMessageEvent.Type getDialogType(Bark.Phrase phrase) {
		return phrase == Bark.Phrase.IsHit 
			|| phrase == Bark.Phrase.Death 
			|| phrase == Bark.Phrase.HealthLow 
			|| phrase == Bark.Phrase.AmmoLow 
			|| phrase == Bark.Phrase.AllyKilled 
			? GameEvents.ShowMessageEvent.Type.Alert : GameEvents.ShowMessageEvent.Type.Dialog;
	}
}
