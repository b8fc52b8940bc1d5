/*
 * StartBalanceMissionEvent gathers a difficulty, faction, class list and room set, and builds from
 * them on demand what a mission start needs: the mission asset, its scene name, a Mission flagged
 * as a balance mission with a scripted outcome, an objective and a team. Only the asset is cached.
 * Objective, Mission and Team build new objects on every read, so callers should keep the result
 * rather than read twice. The Select events each carry one of those choices, and
 * MissionStepEvaluateEvent carries a mission or a bare goal.
 */
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using UnityEngine;

namespace GameEvents {
	public class StartBalanceMissionEvent : GameEvent {
		public Mission.Difficulty Difficulty;
		public Character.Faction Faction;
		public List<Character.ClassType> Classes;
		public RoomSetAsset RoomSet;

		public virtual MissionEncounter.Outcome MissionOutcome { get; set; }
		public Objective Objective {
			get {
				return new ObjectiveBuilder {
					Faction = Faction,
					Zone = new Zone { Asset = AssetFinder.AllZones.Where (z => z.Faction == Faction).First () },
					Sub = new Sub { Asset = Utils.GetRandom<SubAsset>(AssetFinder.AllSubs) }
				}.Objective;
			}
		}

		private MissionAsset asset;
		public MissionAsset MissionAsset {
			get {
				if (asset == null) {
					// The lookup tries the room set first and then the "arena" ID. A null result
					// is not cached, so a failed lookup is retried on the next read.
					asset = AssetFinder.AllMissions.Where (m => m.RoomSet == RoomSet).FirstOrDefault();
				}
				if (asset == null) {
					asset = AssetFinder.AllMissions.Where (m => m.ID == "arena").FirstOrDefault();
				}
				return asset;
			}
			set { asset = value; }
		}

		public virtual string SceneName {
			get {
				return this.MissionAsset.Scene.Name;
			}
		}

		public virtual Mission Mission {
			get {
				var mission = new MissionBuilder {
					Difficulty = Difficulty,
					Faction = Faction,
					Asset = this.MissionAsset,
					RoomSet = RoomSet
				}.Mission;
				mission.IsBalanceMission = true;
				mission.EncounterOutcome = new MissionEncounter.ScriptOutcome {Outcome = MissionOutcome};
				return mission;
			}
		}

		public List<Character> Team {
			get {
				var team = new List<Character> ();
				foreach (var c in Classes) {
					var recruit = CharacterUtils.GetRecruitWithRandomEquipment (c, Difficulty);
					team.Add (recruit);
				}
				// Example: two classes and a difficulty whose int value is 3 give a team of 2,
				// which is below 3, so the player character is added to make 3. At most one player
				// is added, however short the team is.
				if (team.Count() < Mathf.Min((int)Difficulty, 3)) { // add player character to fill team
					team.Add (CharacterUtils.GetPlayerCharacter ());
				}
				return team;
			}
		}
	}

	public class SelectDifficultyEvent : GameEvent {
		public Mission.Difficulty Difficulty;
	}

	public class SelectFactionEvent : GameEvent {
		public Character.Faction Faction;
	}

	public class SelectRoomSetEvent : GameEvent {
		public RoomSetAsset RoomSet;
	}

	public class SelectMissionOutcomeEvent : GameEvent {
		public MissionEncounter.Outcome Outcome;
	}

    public class SelectClassEvent : GameEvent {
        public Character.ClassType Class;
        public bool Selected;
    }

	public class MissionStepEvaluateEvent : GameEvent {
		public Mission Mission;
		private Scenario.Goal step;
		public Scenario.Goal Step {
			get {
				// A set Mission takes precedence; the stored step is used only while Mission is
				// null.
				return Mission != null ? Mission.CurrentStep : step;
			}
			set {
				step = value;
			}
		}
	}
}
