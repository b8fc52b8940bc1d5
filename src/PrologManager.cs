/*
 * Drives a scripted scene whose cinematic dialog sends named cues to animate. The scene loads
 * Prolog2 when the dialog ends or, in debug mode, when Advance is pressed. Setup builds an easy
 * mission from the asset whose scene name matches the current scene, spawns the player characters
 * and focuses the camera on the first one. StartMonitoring hides the npc, boss and enemy
 * characters before showing the "prolog" cutscene. Later cues reveal those characters, move
 * characters to the serialized points, trigger attacks and change the alert level.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

#pragma warning disable CS0649
/// <summary>
/// Oversees the first-time player experience
/// </summary>
public class PrologManager : CutsceneMissionManager
{
	[SerializeField] private Animator door;
	[SerializeField] private GameObject leaderMovePoint;
	[SerializeField] private GameObject gruntOneMovePoint;
	[SerializeField] private GameObject gruntTwoMovePoint;
	[SerializeField] private GameObject androidMovePoint;
	[SerializeField] private GameObject mechMovePoint;
	[SerializeField] private GameObject retreatMovePoint;
	[SerializeField] private ThemeAsset theme;

	private List<Character> team = new List<Character>();

	private void Update()
	{
		if (GameManager.DebugMode && InputConsolidated.IsButtonDown("Advance", InputConsolidated.InputLayer.Game))
		{
			this.onEndCinematic();
		}
	}

	/// <summary>
	/// Pads the map by 20 on each axis, so a 30 by 20 map becomes 50 by 40.
	/// </summary>
	protected override Vector2 mapSizeBuffer => new Vector2(mapSize.x + 20.0f, mapSize.y + 20.0f);

	protected override void OnEnable()
	{
		base.OnEnable();

		GameEvents.Events.instance.AddListener<GameEvents.CinematicDialogEndEvent>(onCinematicDialogEnd);
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		GameEvents.Events.instance.RemoveListener<GameEvents.CinematicDialogEndEvent>(onCinematicDialogEnd);
	}

	private void onCinematicDialogEnd(GameEvents.CinematicDialogEndEvent e)
	{
		this.onEndCinematic();
	}

	private void onEndCinematic()
	{
		GameEvents.Events.instance.Raise(new GameEvents.LoadSceneEvent() { Name = "Prolog2" });
	}

	public override IEnumerator SetupMission()
	{
		this.mission = new MissionBuilder
		{
			ThemeAsset = this.theme,
			Asset = AssetFinder.AllMissions.FirstOrDefault(m => m.Scene.Name == GameManager.CurrentSceneName),
		}.Mission;

		this.mission.DifficultyLevel = Mission.Difficulty.Easy;

		yield return StartCoroutine(base.SetupMission());

		// Players spawn after base setup has run, and the camera focus that follows is skipped
		// when none spawned.
		this.players.AddRange(this.spawnCharacters(Cutscene.Team.Player, true));

		if (this.players.Count > 0)
		{
			GameEvents.Events.instance.Raise(new GameEvents.FocusOnEvent() { Location = this.players.First().Object.transform.position });
		}
	}

	/// <summary>
	/// Places the sub asset with id "standard" on the map as a set piece.
	/// </summary>
	protected override void spawnSub()
	{
		var prefab = AssetFinder.AllSubs.First(s => s.ID == "standard").Prefab;
		this.spawner.SpawnSetPiece(this.map, prefab);
	}

	public override void StartMonitoring()
	{
		this.hideCharacters(this.npc);
		this.hideCharacters(this.bosses);
		this.hideCharacters(this.enemies);

		GameEvents.Events.instance.Raise(new GameEvents.ShowCutsceneEvent() { ID = "prolog"});
	}

	/// <summary>
	/// Cue strings that match no branch do nothing. The moveTeam cue indexes players 0 to 2, so it
	/// expects at least three spawned players, and retreat moves players 1 and 2 at twice the speed
	/// used by the other moves.
	/// </summary>
	protected override void animate(string value)
	{
		if (value == "door")
		{
			if (this.door)
			{
				this.door.SetBool("locked", false);
				this.door.SetBool("open", true);
			}
		} else if (value == "android")
		{
			this.revealCharacters(this.npc);
		} else if (value == "mechs")
		{
			this.revealCharacters(this.bosses);
			this.revealCharacters(this.enemies);
		} else if (value == "fire")
		{
			// The listener is added before the attack is raised so that the damage this attack
			// produces reaches afterDamage.
			GameEvents.Events.instance.AddListener<GameEvents.DamageEvent>(afterDamage);
			GameEvents.Events.instance.Raise(new GameEvents.AttackEvent() { Attacker = this.enemies.First(), Target = this.npc.First() });
		} else if (value == "moveTeam")
		{
			GameEvents.Events.instance.Raise(new GameEvents.MoveToLocationEvent() { Character = this.players[0], Location = this.leaderMovePoint.transform.position, Speed = 2.0f });
			GameEvents.Events.instance.Raise(new GameEvents.MoveToLocationEvent() { Character = this.players[1], Location = this.gruntOneMovePoint.transform.position, Speed = 2.0f });
			GameEvents.Events.instance.Raise(new GameEvents.MoveToLocationEvent() { Character = this.players[2], Location = this.gruntTwoMovePoint.transform.position, Speed = 2.0f });
		} else if (value == "moveAndroid")
		{
			GameEvents.Events.instance.Raise(new GameEvents.MoveToLocationEvent() { Character = this.npc.First(), Location = this.androidMovePoint.transform.position, Speed = 2.0f });
		} else if (value == "moveMech")
		{
			GameEvents.Events.instance.Raise(new GameEvents.MoveToLocationEvent() { Character = this.enemies.First(), Location = this.mechMovePoint.transform.position, Speed = 2.0f });
		} else if (value == "retreat")
		{
			GameEvents.Events.instance.Raise(new GameEvents.MoveToLocationEvent() { Character = this.players[1], Location = this.retreatMovePoint.transform.position, Speed = 4.0f });
			GameEvents.Events.instance.Raise(new GameEvents.MoveToLocationEvent() { Character = this.players[2], Location = this.retreatMovePoint.transform.position, Speed = 4.0f });
		} else if (value == "fireLeader")
		{
			GameEvents.Events.instance.Raise(new GameEvents.AttackEvent() { Attacker = this.players.First(), Target = this.enemies.First() });
		} else if (value == "aim")
		{
			GameEvents.Events.instance.Raise(new GameEvents.AimEvent() { Character = this.players.First(), Target = this.enemies.First() });
		} else if (value == "music")
		{
			GameEvents.Events.instance.Raise(new GameEvents.AlertLevelChangedEvent() { AlertLevel = AlertLevel.High });
		}
	}

	/// <summary>
	/// Empty override, so this scene adds nothing for a scenario step's goal.
	/// </summary>
	protected override void spawnGoalObject(Scenario.Goal stepGoal)
	{
	}

	/// <summary>
	/// On the first damage event whose target is a Character, the first npc is given damage equal
	/// to its health and a death event is raised for it. The listener then removes itself, so later
	/// hits are ignored.
	/// </summary>
	private void afterDamage(GameEvents.DamageEvent e)
	{
		if (e.Target is Character)
		{
			this.npc.First().Damage = this.npc.First().Health;

			GameEvents.Events.instance.Raise(new GameEvents.DeathEvent() { Character = this.npc.First() });

			GameEvents.Events.instance.RemoveListener<GameEvents.DamageEvent>(this.afterDamage);
		}
	}
}
