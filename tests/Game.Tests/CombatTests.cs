/*
 * Play-mode tests of battles in an arena scene. Fight builds the scene and spawns characters on
 * it; each test then raises the game's events and steps the engine loop until a condition holds or
 * a frame limit runs out. Every battle test calls Fight.Arena first, the door test being the only
 * one without it. Fight.Start, where used, comes after the spawns and is handed the characters
 * that join. Tests capture the events they wait for, such as DamageEvent, with listeners on
 * Events.instance, then assert on what they caught.
 */
using System.Collections.Generic;
using System.Linq;
using GameEvents;
using UnityEngine;
using Xunit;

// An arena's battle as its scene holds it: the camera, the battle manager stepped by its state machine, the cinematic queue
// that plays the attacks, the arena's manager, and characters made from a prefab carrying the character classes
// (state machine, mover, damage taker, weapon, and the player's or the AI's input), on a small open board.
static class Fight
{
	/// <summary>
	/// Loads the arena scene through a fresh GameManager and waits for it, then adds the managers a
	/// battle needs and builds the test board. It returns the mission it made current.
	/// </summary>
	public static Mission Arena(System.Action layout = null, Mission mission = null)
	{
		// the game's manager (from the Start scene) loads the arena scene; its objects are made once it is loaded
		UnityEngine.SceneManagement.SceneManager.SceneContents = null;
		UnityEngine.SceneManagement.SceneManager.SetActiveSceneByName("Arena_Test");
		bool loaded = false;
		Events.instance.AddListener<SceneWasLoadedEvent>(e => loaded = true);
		new GameObject("GameManager").AddComponent<GameManager>();
		// Up to 600 frames; the result is not checked, so a load that fails to arrive shows up
		// only in later asserts.
		EngineLoop.StepUntil(() => loaded, 600);

		// The given mission is used if there is one; otherwise a new one is made from the asset
		// with ID "arena". Either way it becomes the current mission.
		mission = GameState.CurrentMission = mission ?? Mission.New(AssetFinder.AllMissions.First(m => m.ID == "arena"));
		// This object only carries the Mission Manager tag.
		new GameObject("Mission Manager") { tag = "Mission Manager" };
		var camera = new GameObject("Main Camera") { tag = "MainCamera" };
		camera.AddComponent<Camera>();
		camera.AddComponent<CameraFollow>();
		var manager = new GameObject("BattleManager");
		// The BattleManager animator controller is the battle manager's state machine, stepped by
		// the engine loop.
		manager.AddComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Animators/BattleManager");
		manager.AddComponent<BattleManager>();
		new GameObject("CinematicManager").AddComponent<CinematicManager>();
		new GameObject("ArenaManager").AddComponent<ArenaManager>();
		// Runs before TestBoard.Build, so walls the layout adds are part of the board that is
		// built.
		layout?.Invoke();
		TestBoard.Build();
		return mission;
	}

	/// <summary>
	/// Defaults give a tier 1 gun with attack 2, range 4, a clip of 2 and no critical or area.
	/// StatusEffects is an empty array rather than left unset.
	/// </summary>
	public static EquipmentAsset Gun(int attack = 2, int range = 4, int ammo = 2, int critChance = 0, int critical = 0, int area = 0)
	{
		var gun = ScriptableObject.CreateInstance<EquipmentAsset>();
		gun.ID = "gun";
		gun.Type = EquipmentType.Weapon;
		gun.Tier = 1;
		gun.DropRate = 1f;
		gun.Stats = new Stats { Attack = attack, Range = range, Ammo = ammo, CriticalChance = critChance, Critical = critical, Area = area, StatusEffects = new StatusEffectStat[0] };
		return gun;
	}

	/// <summary>A crew member (or, as an enemy, a pirate) at the spot, holding the gear, on the board as ArenaManager spawns it.</summary>
	public static Character Spawn(string name, bool enemy, Vector3 at, params EquipmentAsset[] gear) => Spawn(Character.ClassType.Butcher, name, enemy, at, gear);

	/// <summary>
	/// The class is chosen by the caller; the other overload passes Butcher.
	/// </summary>
	public static Character Spawn(Character.ClassType klass, string name, bool enemy, Vector3 at, params EquipmentAsset[] gear)
	{
		var asset = ScriptableObject.CreateInstance<CharacterAsset>();
		asset.ID = asset.Name = name;
		asset.Class = klass;
		// Crew members have no faction and enemies are pirates.
		asset.Faction = enemy ? Character.Faction.Pirates : Character.Faction.None;
		asset.Inventory = gear;
		// Each character also gets the first Body equipment found as its random inventory, and the
		// first voice.
		asset.InventoryRand = new[] { AssetFinder.AllEquipment.First(e => e.Type == EquipmentType.Body) };
		asset.Voice = AssetFinder.AllVoices.First();
		var assembly = new CharacterAssembly { Asset = asset };
		return Place(enemy ? assembly.GetEnemyCharacter() : assembly.GetPlayerCharacter(), at);
	}

	/// <summary>The character on the board at the spot, from the crew's or the enemies' prefab.</summary>
	public static Character Place(Character character, Vector3 at)
	{
		bool enemy = character.IsEnemyCharacter;
		// The prefab sits under an inactive parent, so its components do not wake while they are
		// being added and wired.
		var prefabs = new GameObject("Prefabs");
		prefabs.SetActive(false);
		var prefab = new GameObject(character.Name) { tag = enemy ? "Enemy" : "Player" };
		prefab.transform.SetParent(prefabs.transform);
		prefab.AddComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Animators/CharacterBattle");
		prefab.AddComponent<BoxCollider2D>();
		// its body: the layer CharacterLayers makes for its body part, whose animator AnimationController follows
		var body = new GameObject("body");
		// The body is the prefab's sibling, not its child, and is reached only through the
		// CharacterLayers field wired to it.
		body.transform.SetParent(prefabs.transform);
		body.AddComponent<SpriteRenderer>().sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), Vector2.zero);
		body.AddComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Animators/CharacterBody");
		body.AddComponent<ChangeAnimation>();
		Scene.Wire(prefab.AddComponent<CharacterLayers>(), "animatorPrefab", body);
		prefab.AddComponent<AnimationController>();
		prefab.AddComponent<CharacterBattle>();
		prefab.AddComponent<CharacterMove>();
		prefab.AddComponent<CharacterApply>();
		prefab.AddComponent<WeaponController>();
		// The input component decides who drives the character: EnemyCommander for enemies,
		// PlayerInput for the crew.
		if (enemy)
			prefab.AddComponent<EnemyCommander>();
		else
			prefab.AddComponent<PlayerInput>();
		ArenaManager.CreateCharacter(character, at, prefab);
		return character;
	}

	/// <summary>The character's state machine waits for its input (its turn's GetInput phase).</summary>
	public static bool Ready(Character character) => character.Object.GetComponent<CharacterBattle>().CanAcceptInput && !GameManager.IsPaused;

	/// <summary>The battle as MissionManager.startBattle begins it, run until the first turn comes.</summary>
	public static Character Start(params Character[] all)
	{
		// The listener keeps the character of the latest StartTurnEvent.
		Character turn = null;
		Events.instance.AddListener<StartTurnEvent>(e => turn = e.Character);
		// One frame is stepped before the battle events are raised.
		EngineLoop.Step();
		Events.instance.Raise(new SceneStartEvent());
		Events.instance.Raise(new StartBattleEvent());
		Events.instance.Raise(new JoinBattleEvent { Pod = all.ToList() });
		Events.instance.Raise(new AllJoinedBattleEvent());
		// Waits up to 600 frames for a turn whose character accepts input. The character is
		// returned even if the wait runs out, and it is null if no turn started.
		EngineLoop.StepUntil(() => turn != null && Ready(turn), 600);
		return turn;
	}
}

// SaveScene: a game mode is a save's (GameState)
public class CombatTests : SaveScene
{
	[Fact]
	public void AShotChosenOnItsTurnHitsTheTargetInRangeForTheWeaponsDamageSpendsARoundAndEndsTheTurn()
	{
		Fight.Arena();
		// The shooter is 3 units from the pirate, inside the gun's range of 4.
		var shooter = Fight.Spawn("shooter", false, new Vector3(1.5f, 1.5f), Fight.Gun(attack: 3));
		var pirate = Fight.Spawn("pirate", true, new Vector3(4.5f, 1.5f), Fight.Gun());
		// Five extra speed puts the shooter first, which the next line checks.
		shooter.Stats.AddStatValue(PlayerStat.Type.Speed, 5);
		Assert.Same(shooter, Fight.Start(shooter, pirate));
		var health = pirate.Health;
		DamageEvent shot = null;
		Events.instance.AddListener<DamageEvent>(e => shot = e);

		// as FireConfirmUI raises it
		Events.instance.Raise(new ChooseAttackEvent { Attacker = shooter, Target = pirate, TargetLocation = pirate.Position });

		// StepUntil returns false if the shot has not landed within 600 frames.
		Assert.True(EngineLoop.StepUntil(() => shot != null, 600));
		var summary = shot.GetDamageSummary(pirate);
		Assert.Equal(100, summary.HitChance.ChanceToHit);
		Assert.True(summary.IsHit);
		Assert.Equal(health - summary.Damage, pirate.Health);
		Assert.InRange(summary.Damage, 1, 99);
		// The clip of 2 loses one round.
		Assert.Equal(1, shooter.Weapon.AmmoLeft);
		// a shot takes the moves left: the turn passes to the pirate
		Assert.True(EngineLoop.StepUntil(() => BattleManager.CurrentAttacker == pirate, 600));
		Assert.Equal(0, shooter.MovesLeft);
	}

	static int chance(Character attacker, Character defender) => new HitChance { Attacker = attacker, Defender = defender }.ChanceToHit;

	[Fact]
	public void TheChanceToHitFallsBeyondTheWeaponsRangeIsNoneBeyondTwiceItAndDefendingTakesFortyOff()
	{
		Fight.Arena();
		// From the target, near is 3 units away, far is 6 and short is 5.
		var target = Fight.Spawn("target", true, new Vector3(0.5f, 0.5f), Fight.Gun());
		var near = Fight.Spawn("near", false, new Vector3(3.5f, 0.5f), Fight.Gun(range: 4));
		var far = Fight.Spawn("far", false, new Vector3(6.5f, 0.5f), Fight.Gun(range: 4));
		var short_ = Fight.Spawn("short", false, new Vector3(5.5f, 0.5f), Fight.Gun(range: 2));

		// Within range the chance is 100.
		Assert.Equal(100, chance(near, target));
		// range 4 at 6: -100 * (6 - 4) / 4
		Assert.Equal(50, chance(far, target));
		// beyond twice the range
		Assert.Equal(0, chance(short_, target));
		Assert.True(new HitChance { Attacker = short_, Defender = target }.OutOfRange);

		Events.instance.Raise(new EnterDefendEvent { Character = target });
		Assert.True(target.IsDefending);
		// Defending takes 40 off: 100 becomes 60 and 50 becomes 10.
		Assert.Equal(60, chance(near, target));
		Assert.Equal(10, chance(far, target));
	}

	[Fact]
	public void AWallBetweenShooterAndTargetIsCoverThatLowersTheChanceAndFromTheOtherSideTheTargetIsFlankedAndCriticalChanceDoubles()
	{
		// A 1 by 1 wall just west of the target stands between it and west; east sees the target
		// from the open side.
		Fight.Arena(() => TestBoard.Wall(new Vector2(2.5f, 1.5f), new Vector2(1f, 1f)));
		var target = Fight.Spawn("target", true, new Vector3(3.5f, 1.5f), Fight.Gun());
		var west = Fight.Spawn("west", false, new Vector3(0.5f, 3.5f), Fight.Gun(critChance: 10));
		var east = Fight.Spawn("east", false, new Vector3(6.5f, 3.5f), Fight.Gun(critChance: 10));

		var covered = new HitChance { Attacker = west, Defender = target };
		var flanked = new HitChance { Attacker = east, Defender = target };
		Assert.Equal(100, flanked.ChanceToHit);
		Assert.InRange(covered.ChanceToHit, 1, 99);
		Assert.NotNull(covered.Cover);
		Assert.True(flanked.CoverGroup.IsFlanked());
		Assert.False(covered.CoverGroup.IsFlanked());
		// The flanked shot's critical chance is twice the covered one's, which must itself be
		// above 0 for the doubling to show.
		Assert.Equal(2 * covered.GetCriticalChance(), flanked.GetCriticalChance());
		Assert.True(covered.GetCriticalChance() > 0);
	}

	[Fact]
	public void AnEnemyOnOverwatchStopsAWalkerCrossingItsViewAndShootsIt()
	{
		Fight.Arena();
		var walker = Fight.Spawn("walker", false, new Vector3(0.5f, 0.5f), Fight.Gun());
		// The watcher stands above the walker's path from (0.5, 0.5) to (6.5, 0.5), within its
		// range of 6.
		var watcher = Fight.Spawn("watcher", true, new Vector3(3.5f, 4.5f), Fight.Gun(attack: 1, range: 6));
		walker.Stats.AddStatValue(PlayerStat.Type.Speed, 5);
		Assert.Same(walker, Fight.Start(walker, watcher));
		Events.instance.Raise(new EnterOverwatchEvent { Character = watcher });
		Assert.True(watcher.Overwatch);

		var goal = new Vector3(6.5f, 0.5f);
		Pathfinding.Path path = null;
		// The callback stores the path A* computes for the walk.
		AstarPath.StartPath(Pathfinding.ABPath.Construct(walker.Position, goal, p => path = p));
		DamageEvent shot = null;
		Events.instance.AddListener<DamageEvent>(e => shot = e);
		Character stopped = null;
		Events.instance.AddListener<MovementStopEvent>(e => stopped = e.Character);
		Events.instance.Raise(new MoveReadyEvent { Character = walker, Move = new Move { Mover = walker, Type = MoveType.Walk, Path = path, Target = goal } });

		// Up to 900 frames for the watcher's overwatch shot.
		Assert.True(EngineLoop.StepUntil(() => shot != null, 900));
		Assert.Same(watcher, shot.Attacker);
		Assert.Same(walker, shot.Target);
		// stopped at the waypoint it was aimed at
		Assert.Same(walker, stopped);
		Assert.True(EngineLoop.StepUntil(() => !walker.IsMoving, 900));
		// The watcher fired exactly once on overwatch.
		Assert.Equal(1, watcher.OverwatchAttacks);
	}

	[Fact]
	public void ReloadingRefillsTheClip()
	{
		Fight.Arena();
		var shooter = Fight.Spawn("shooter", false, new Vector3(0.5f, 0.5f), Fight.Gun(ammo: 3));
		// An empty clip, so the reload's effect shows: it refills to the gun's Ammo of 3.
		shooter.Weapon.AmmoLeft = 0;

		Events.instance.Raise(new ReloadEvent { Character = shooter });
		Assert.Equal(3, shooter.Weapon.AmmoLeft);
	}

	[Fact]
	public void AShotThatKillsTheLastEnemyDropsItsCreditsAndGear()
	{
		Fight.Arena();
		// 40 attack fells the pirate in one shot.
		var shooter = Fight.Spawn("shooter", false, new Vector3(0.5f, 0.5f), Fight.Gun(attack: 40));
		var pirate = Fight.Spawn("pirate", true, new Vector3(3.5f, 0.5f), Fight.Gun());
		shooter.Stats.AddStatValue(PlayerStat.Type.Speed, 5);
		Assert.Same(shooter, Fight.Start(shooter, pirate));
		Loot dropped = null;
		Events.instance.AddListener<EnemyDropLootEvent>(e => dropped = e.Loot);

		// its health gone, its body's death (AnimationController) tells of the death
		Events.instance.Raise(new ChooseAttackEvent { Attacker = shooter, Target = pirate, TargetLocation = pirate.Position });
		Assert.True(EngineLoop.StepUntil(() => dropped != null, 600));
		Assert.True(pirate.Dead);
		Assert.Same(pirate, dropped.CollectFrom);
		// The loot's credits add up to between 3 and 5, and the rewards include the pirate's own
		// weapon.
		Assert.InRange(dropped.Rewards.Sum(r => r.Credits), 3, 5);
		Assert.Contains(dropped.Rewards, r => r.Equipment == pirate.Weapon);
	}

	[Fact]
	public void ALockedDoorStaysShutUntilItsNodeIsActivatedThenOpensAndClearsItsWay()
	{
		// Only the scene is set here; the door, its lock and the node are built by hand.
		UnityEngine.SceneManagement.SceneManager.SetActiveSceneByName("Arena_Test");
		var node = new GameObject("node") { tag = "Mission/Unlock" };
		node.AddComponent<ActivationNode>();
		var doorObject = new GameObject("door");
		// Inactive while it is wired, so Door finds its block set when it wakes.
		doorObject.SetActive(false);
		var block = doorObject.AddComponent<BoxCollider2D>();
		var doorLock = doorObject.AddComponent<DoorLock>();
		var door = doorObject.AddComponent<Door>();
		Wire(door, "block", block);
		doorObject.SetActive(true);
		// Two frames let the components wake and find one another before the door is used.
		EngineLoop.Step(2);
		string alert = null;
		Events.instance.AddListener<OpenAlertEvent>(e => alert = e.Message);
		DoorOpenedEvent opened = null;
		Events.instance.AddListener<DoorOpenedEvent>(e => opened = e);

		door.Interact();
		Assert.False(door.IsOpen);
		// Using a locked door raises the localized locked-door alert rather than opening it.
		Assert.Equal(I2.Loc.ScriptLocalization.code_door_locked, alert);

		node.GetComponent<ActivationNode>().Activate();
		Assert.True(doorLock.IsUnlocked);
		door.Interact();
		Assert.True(door.IsOpen);

		// the door's opening animation tells when it is done
		door.DoorAnimDone(0.2f);
		Assert.True(EngineLoop.StepUntil(() => opened != null, 120));
		Assert.Same(block, opened.DoorBlock);
		// Once open, the door's collider no longer blocks the way.
		Assert.False(block.enabled);
	}

	[Fact]
	public void ACertainCriticalDealsTheWeaponsCriticalDamageAndAShotWithNoChanceMissesForNothing()
	{
		Fight.Arena();
		var target = Fight.Spawn("target", true, new Vector3(0.5f, 0.5f), Fight.Gun());
		// sure stands 2 away with a critical chance of 100.
		var sure = Fight.Spawn("sure", false, new Vector3(2.5f, 0.5f), Fight.Gun(attack: 2, critical: 5, critChance: 100));
		// hopeless stands 6 away with range 2, beyond twice its range, so its chance is 0.
		var hopeless = Fight.Spawn("hopeless", false, new Vector3(6.5f, 0.5f), Fight.Gun(range: 2));
		var health = target.Health;

		// as the weapon's shot lands (WeaponController)
		var critical = new DamageEvent { Attacker = sure, Target = target };
		Events.instance.Raise(critical);
		var summary = critical.GetDamageSummary(target);
		Assert.Equal(AttackResult.Critical, summary.Result);
		// A critical deals the weapon's Critical of 5 plus the attacker's damage bonus, not its
		// Attack.
		Assert.Equal(5 + sure.DamageBonus, summary.Damage);
		Assert.Equal(health - summary.Damage, target.Health);

		var miss = new DamageEvent { Attacker = hopeless, Target = target };
		Events.instance.Raise(miss);
		Assert.Equal(AttackResult.Miss, miss.GetDamageSummary(target).Result);
		Assert.Equal(0, miss.GetDamageSummary(target).Damage);
		// The miss leaves the target's health where the critical left it.
		Assert.Equal(health - summary.Damage, target.Health);

		// fired at the target's spot (WeaponController.FireWeapon: a spot, no target, no move), the shot lands there and fells it
		sure.Object.GetComponent<WeaponController>().FireWeapon(sure, target.Position);
		Assert.True(target.Dead);

		// in Easy the enemies roll no criticals (Balancing): the pirate's certain critical is a plain hit
		Make<GameState>();
		EngineLoop.Step();
		Events.instance.Raise(new SetGameModeEvent { GameMode = GameMode.Easy });
		var pirate = Fight.Spawn("pirate", true, new Vector3(2.5f, 3.5f), Fight.Gun(critChance: 100));
		var plain = new DamageEvent { Attacker = pirate, Target = sure };
		Events.instance.Raise(plain);
		Assert.Equal(AttackResult.Hit, plain.GetDamageSummary(sure).Result);
	}

	[Fact]
	public void ACrewMemberWhoGetsBackUpOnTheEnemysTurnStaysInTheQueueAndHasItsTurnAgain()
	{
		Fight.Arena();
		// 40 attack is enough to fell the diver with one shot.
		var pirate = Fight.Spawn("pirate", true, new Vector3(4.5f, 1.5f), Fight.Gun(attack: 40, range: 6));
		// gear that revives once: the fallen gets back up after the turn it fell in (the post-turn queue)
		var revive = Fight.Gun();
		revive.Special = UsableSpecial.Revive1;
		// diver carries a gun whose special is Revive1.
		var diver = Fight.Spawn("diver", false, new Vector3(1.5f, 1.5f), revive);
		var mate = Fight.Spawn("mate", false, new Vector3(1.5f, 3.5f), Fight.Gun());
		diver.Stats.AddStatValue(PlayerStat.Type.Speed, 5);
		// an empty clip: on its turn the pirate reloads and shoots no one
		pirate.Weapon.AmmoLeft = 0;
		// The extra speed gives diver the first turn, followed by mate and then the pirate.
		Assert.Same(diver, Fight.Start(pirate, diver, mate));
		Events.instance.Raise(new ChooseEndTurnEvent { Character = diver });
		Assert.True(EngineLoop.StepUntil(() => BattleManager.CurrentAttacker == mate && Fight.Ready(mate), 600));
		Events.instance.Raise(new ChooseEndTurnEvent { Character = mate });
		Assert.True(EngineLoop.StepUntil(() => BattleManager.CurrentAttacker == pirate, 600));

		// felled on the pirate's turn, by a shot that lands (as WeaponController raises it)
		Events.instance.Raise(new DamageEvent { Attacker = pirate, Target = diver });
		Assert.True(diver.Dead);

		// back up at the end of the pirate's turn, it waits in the queue for its turn after the mate's
		Assert.True(EngineLoop.StepUntil(() => BattleManager.CurrentAttacker == mate && Fight.Ready(mate), 3000));
		Assert.False(diver.Dead);
		Assert.True(BattleManager.IsInBattle(diver));
		Events.instance.Raise(new ChooseEndTurnEvent { Character = mate });
		// diver's turn comes after mate's, and it is still in the battle.
		Assert.True(EngineLoop.StepUntil(() => BattleManager.CurrentAttacker == diver && Fight.Ready(diver), 600));
	}

	[Fact]
	public void AnAreaShotDamagesEveryoneAroundTheSpotItLandsOnAndNoOneFurther()
	{
		Fight.Arena();
		// The shot has range 6 and area 3.
		var shooter = Fight.Spawn("shooter", false, new Vector3(0.5f, 1.5f), Fight.Gun(range: 6, area: 3));
		var target = Fight.Spawn("target", true, new Vector3(3.5f, 1.5f), Fight.Gun());
		// beside is about 1.4 units from the target and further is 2 units from it; only beside is
		// damaged.
		var beside = Fight.Spawn("beside", true, new Vector3(4.5f, 2.5f), Fight.Gun());
		var further = Fight.Spawn("further", true, new Vector3(5.5f, 1.5f), Fight.Gun());
		var health = further.Health;

		var blast = new DamageEvent { Attacker = shooter, Target = target };
		Events.instance.Raise(blast);

		Assert.True(blast.IsDamaged(beside));
		Assert.False(blast.IsDamaged(further));
		Assert.True(target.Health < target.HealthMax);
		Assert.True(beside.Health < beside.HealthMax);
		// further's health is unchanged.
		Assert.Equal(health, further.Health);
	}

	[Fact]
	public void AnEnemyWhoReturnsFireShootsBackOnceTheShootersTurnIsOverBeforeTheNextTurn()
	{
		Fight.Arena();
		var diver = Fight.Spawn("diver", false, new Vector3(1.5f, 1.5f), Fight.Gun(attack: 1));
		// a soldier's rifle whose special is to return fire (the post-turn queue)
		var rifle = Fight.Gun(range: 6);
		rifle.Class = Weapon.ClassType.Rifle;
		rifle.Special = UsableSpecial.ReturnFireSelf;
		var pirate = Fight.Spawn(Character.ClassType.Soldier, "pirate", true, new Vector3(4.5f, 1.5f), rifle);
		Fight.Start(diver, pirate);
		var order = new List<string>();
		// Each listener appends a line to order, so the list records shots, post-turn attacks and
		// turn starts in the order they happen.
		Events.instance.AddListener<DamageEvent>(e => order.Add(((Character)e.Attacker).Name + " shoots"));
		Events.instance.AddListener<PostTurnAttackEvent>(e => order.Add(e.Character.Name + " " + e.Type));
		Events.instance.AddListener<StartTurnEvent>(e => order.Add(e.Character.Name + "'s turn"));

		Events.instance.Raise(new ChooseAttackEvent { Attacker = diver, Target = pirate, TargetLocation = pirate.Position });

		Assert.True(EngineLoop.StepUntil(() => order.Contains("pirate's turn"), 1200));
		// Only the first four entries are compared. The pirate's return fire comes between diver's
		// shot and the pirate's own turn.
		Assert.Equal(new[] { "diver shoots", "pirate ReturnFire", "pirate shoots", "pirate's turn" }, order.Take(4));
	}
}
