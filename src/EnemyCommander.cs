/*
 * Drives one enemy character: outside battle it wanders between nearby patrol waypoints, and in
 * battle it picks one move per request and announces it through GameEvents. In the title scene,
 * Start gathers waypoints and Update checks for arrival, while setNextPatrolWaypoint raises move
 * events whose completion callbacks schedule the next waypoint. GetBattleInput starts GetMove,
 * which collects walk options, runs an opponent lookahead, then tries a fixed chain of rules
 * (usable, fire, reload, reposition, approach, weighted finisher) and ends by raising
 * MoveReadyEvent or ChooseEndTurnEvent. fieldWasFlipped and lastMovedFromPos carry state between
 * moves of one turn and are cleared by StartTurnEvent, and isGettingMove stops GetMove from
 * running twice at once. GetWalkOptions reuses the same option pipeline to hand back only the best
 * walk.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Pathfinding;
using System;
using System.Diagnostics;
using AI;
using DG.Tweening;
/// <summary>
/// This is the AI of the game, there are some helper function found in AIUtil.cs.
/// In order to take a "turn", you must fire events on the GameEvents singleton, and for all events you fire you should listen for a corresponding confirm
/// event, which means the animation has started or finished playing. As soon as you start an action (move, attack, etc) you should wait for the corresponding
/// confirmation (finished playing) before taking your next action.
/// </summary>
[RequireComponent(typeof(CharacterBattle))]
[RequireComponent(typeof(Seeker))]
public class EnemyCommander : MonoBehaviour, IUserInput, ICharacter {
	/// <summary>
	/// Positions of tagged waypoints within 5 units of where the character stood when
	/// GetPatrolWaypoints ran; patrolIndex points at the current target.
	/// </summary>
	List<Vector3> patrolPath;
	int patrolIndex;
	Character character;	
	CharacterBattle battle;	
	Transform player;
	bool isPatrolling;
	public bool DebugGrid;
	Vector3? debugChoice;
	IEnumerable<WalkOption> debugOptions;
	/// <summary>
	/// Option for staying on the current tile; rebuilt by GetMove and GetWalkOptions and used by
	/// getBestUtility as the score every walk must beat.
	/// </summary>
	WalkOption stayPutOption;
	/// <summary>
	/// Set when a FlipTheField usable is chosen with moves still left; while set, the burning and
	/// reload branches are skipped. A walk or a new turn clears it.
	/// </summary>
	bool fieldWasFlipped;
	/// <summary>
	/// Tile the character walked away from this turn; neutralOptions leaves it out so an approach
	/// does not step straight back.
	/// </summary>
	Vector3? lastMovedFromPos;
	/// <summary>
	/// Stops GetWorldMoveInput from scheduling a second delayed call while the character waits at a
	/// waypoint.
	/// </summary>
	bool isGettingNextDest;
	bool isDestroyed;
	/// <summary>
	/// True while a GetMove coroutine is running; a second GetBattleInput during that time returns
	/// at once.
	/// </summary>
	bool isGettingMove;

	
	void Update() {
		if (GameManager.IsTitleScene)
			GetWorldMoveInput();
	}

	public void SetCharacter(Character details) {
		character = details;
		character.IsAI = true;
	}

	public void GetWorldMoveInput() {
		// Arrival means being within 0.1 units of the current waypoint. The flag makes sure only
		// one 3-second delayed call is pending, and the callback clears it.
		if (!isGettingNextDest && isPatrolling && patrolPath.Count > 0 && Vector3.Distance(transform.position, patrolPath[patrolIndex]) < 0.1f) {
			isGettingNextDest = true;
			DOVirtual.DelayedCall(3f, () => {
				setNextPatrolWaypoint();
				isGettingNextDest = false;
			});
		}	
	}

	public void GetBattleInput() {
		StartCoroutine(GetMove());
	}

	public void SetPatrolling(bool patrolling) {
		isPatrolling = patrolling;
		// Picks a waypoint at once; setNextPatrolWaypoint does nothing unless patrolling, out of
		// battle and with at least one waypoint.
		setNextPatrolWaypoint();
	}

	void Awake() {
		battle = GetComponent<CharacterBattle>();
		// Created in Awake so it exists before Start, GetPatrolWaypoints or SetPatrolling read it.
		patrolPath = new List<Vector3>();
	}

	void Start() {
		if (GameManager.IsTitleScene)
			StartCoroutine(GetPatrolWaypoints());
	}

	void OnEnable() {
		// Each listener added here is removed in OnDisable, so a disabled commander gets no
		// events.
		GameEvents.Events.instance.AddListener<GameEvents.SceneStartEvent>(onSceneStart);
		GameEvents.Events.instance.AddListener<GameEvents.JoinBattleEvent>(onJoinBattle);
		GameEvents.Events.instance.AddListener<GameEvents.EndMoveEvent>(onEndMove);
		GameEvents.Events.instance.AddListener<GameEvents.StartTurnEvent>(onStartTurn);
	}

	void OnDisable() {
		GameEvents.Events.instance.RemoveListener<GameEvents.SceneStartEvent>(onSceneStart);
		GameEvents.Events.instance.RemoveListener<GameEvents.JoinBattleEvent>(onJoinBattle);
		GameEvents.Events.instance.RemoveListener<GameEvents.EndMoveEvent>(onEndMove);
		GameEvents.Events.instance.RemoveListener<GameEvents.StartTurnEvent>(onStartTurn);
	}

	void OnDestroy() {
		// The delayed patrol callback checks this so it does not start another patrol leg after
		// the object is destroyed.
		isDestroyed = true;
	}

	void onSceneStart(GameEvents.SceneStartEvent e) {
	}

	void onJoinBattle(GameEvents.JoinBattleEvent e) {
	}

	IEnumerator GetPatrolWaypoints() {
		// Waypoints are searched only while the list is empty. If none lie within 5 units, the
		// coroutine waits 0.1 s and starts itself again, repeating until one is found.
		if (patrolPath.Count == 0) {
			var waypoints = GameObject.FindGameObjectsWithTag("Patrol Waypoint");
			foreach (var wp in waypoints) {
				if (Vector3.Distance(transform.position, wp.transform.position) < 5f) {
					patrolPath.Add(wp.transform.position);
				}
			}
		}
		if (patrolPath.Count > 0)
			setNextPatrolWaypoint();
		else {
			yield return new WaitForSeconds(0.1f);
			StartCoroutine(GetPatrolWaypoints());
		}
	}

	void setNextPatrolWaypoint() {
		if (isPatrolling && !battle.IsInBattle && patrolPath.Count > 0) {
			// Every index except the current one is a candidate. For example, with 3 waypoints and
			// patrolIndex 1 the candidates are {0, 2}. With a single waypoint the list is empty,
			// so the index stays the same and the move targets that spot again.
			var options = Enumerable.Range(0, patrolPath.Count).Where(p => p != patrolIndex).ToArray();
			patrolIndex = options.Length > 0 ? options[UnityEngine.Random.Range(0, options.Length)] : patrolIndex;
			// Walks at speed 2; when the walk completes, the next leg starts after 0.5 s, so
			// patrolling chains itself without Update.
			GameEvents.Events.instance.Raise(new GameEvents.MoveToLocationEvent() { Location = patrolPath.ElementAt(patrolIndex), Character = character, Speed = 2f, OnComplete = () => {
				DOVirtual.DelayedCall(0.5f, () => { if (!isDestroyed) setNextPatrolWaypoint(); });
			} });
		}
	}

	void onEndMove(GameEvents.EndMoveEvent e) {
		DebugGrid = false;
	}

	void onStartTurn(GameEvents.StartTurnEvent e) {
		fieldWasFlipped = false;
		// Per-turn memory is cleared so a flip or a walk from the previous turn does not affect
		// this turn's choices.
		lastMovedFromPos = null;
	}

	float getUtility(WalkOption o) {
		return AIUtil.GetUtility(o);
	}

	void Log(string msg) {
	}

	IEnumerator computeAllLookaheads(List<WalkOption> options, Dictionary<IEntity, List<WalkOption>> allCharReachable) {
		// Lookaheads run one after another; each ComputeLookahead coroutine finishes before the
		// next one starts.
		for (var op = 0; op < options.Count; op++) {
			var o = options[op];
			yield return StartCoroutine(o.ComputeLookahead(allCharReachable));
		}
	}

	/// <summary>
	/// For each visible opponent, samples reachable spots that have cover and wraps them as
	/// WalkOptions, then hands the dictionary to callback once at the end. Work is spread across
	/// frames while waiting on pathfinding and whenever more than 200 ms pass.
	/// </summary>
	IEnumerator computeOppTeamReachable(Action<Dictionary<IEntity, List<WalkOption>>> callback) {
		var result = new Dictionary<IEntity, List<WalkOption>>();

		var lookaheadTimer = Stopwatch.StartNew();
		var opponents = ArenaManager.GetEnemies(character).Where(c => c.IsVisible).ToList();
		for (var i = 0; i < opponents.Count; i++) {
			var oppChar = opponents[i];
			// ContainsKey skips an opponent listed twice; dead, destroyed or inactive opponents
			// get no entry.
			if (!result.ContainsKey(oppChar) && !oppChar.Dead && oppChar.Object != null && oppChar.Object.activeSelf) {
				result.Add(oppChar, new List<WalkOption>());
				// Only consider opponent moves at 1 step less than their full move to keep things faster
				var steps = Move.MovesToSteps(oppChar, Mathf.Clamp(oppChar.Moves - 1, 0, oppChar.Moves));
				List<GraphNode> reachable = null;
				// ComputeReachable reports through its callback; reachable stays null until then,
				// and the loop below waits frame by frame.
				BoardUtility.ComputeReachable(oppChar.Position, steps, (list) => {
					reachable = list.Where(spot => CoverGrouping.New(oppChar, (Vector3)spot.position).AllCover.Count > 0).ToList();
				});
				while (reachable == null) yield return new WaitForEndOfFrame();
				var nodesToConsider = new List<GraphNode>();
				// Sampling is without replacement: each chosen node is removed, so no spot is
				// picked twice. For example, 10 spots with a limit of 4 yield 4 distinct spots.
				var max = Mathf.Min(AITuning.MaxOppLookaheadOptions, reachable.Count);
				for (int n = 0; n < max; n++) {
					var rand = UnityEngine.Random.Range(0, reachable.Count);
					nodesToConsider.Add(reachable[rand]);
					reachable.RemoveAt(rand);
				}
				foreach (var spot in nodesToConsider) {
					result[oppChar].Add(WalkOption.New(oppChar, (Vector3)spot.position));
					// Yields once the timer passes 200 ms and restarts it, keeping a long opponent
					// list from stalling one frame.
					if (lookaheadTimer.Elapsed.TotalMilliseconds > 200) {
						yield return new WaitForEndOfFrame();
						lookaheadTimer = Stopwatch.StartNew();
					}
				}
				Log("Opponent reachable spaces for " + oppChar.Name + " = " + result[oppChar].Count);
			}
		}
		callback(result);
	}

	/// <summary>
	/// Returns null for an empty list and also when no option scores strictly above stayPutOption,
	/// so ties favour staying put. stayPutOption must be built before this is called.
	/// </summary>
	WalkOption getBestUtility(List<WalkOption> options) {
		if (options.Count == 0) {
			return null;
		}
		float bestWeight = getUtility(stayPutOption);
		WalkOption bestMove = null;
		for (var i = 0; i < options.Count; i++) {
			WalkOption option = options[i];
			float optionWeight = getUtility(option);
			if (optionWeight > bestWeight) {
				bestWeight = optionWeight;
				bestMove = option;
			}
		}
		return bestMove;
	}

	// The work horse
	IEnumerator GetMove() {
		// Returns without raising any event when another GetMove is running or the character is
		// dead or stunned.
		if (isGettingMove || character.Dead || character.HasStatusEffect(CharacterStatus.Effect.Stunned)) {
			yield break;
		}

		isGettingMove = true;

		// No hit-chance entries means no enemy to consider; the flag is cleared and no move or
		// end-turn event is raised.
		var hitChances = AIUtil.GetCachedEnemyHitChance(character, character.Position).Values;
		if (!hitChances.Any()) {
			isGettingMove = false;
			yield break;
		}

		var getMove_timer = Stopwatch.StartNew();
		var options = new List<WalkOption>();
		var neutralOptions = new List<WalkOption>();
		yield return StartCoroutine(AIUtil.GetWalkOptions(character, (result) =>  {
			options = result.ToList();
		}, null));
		// Non-mech characters consider only tiles with cover for a neutral approach. Both cases
		// drop the tile last walked from this turn.
		if (!character.IsMech) {
			neutralOptions = options.Where(o => CoverGrouping.New(character, o.TilePos).AllCover.Count > 0)
				.Where(o => !lastMovedFromPos.HasValue || !Utils.Approximately(o.TilePos, lastMovedFromPos.Value))
				.ToList();
		}
		else {
			neutralOptions = options.Where(o => !lastMovedFromPos.HasValue || !Utils.Approximately(o.TilePos, lastMovedFromPos.Value))
				.ToList();
		}
		// Options are pruned using AITuning.MaxOptions, and only the first MaxLookaheadOptions of
		// the result get the costly opponent lookahead.
		var betterUtilities = AIUtil.DropOptions(options, AITuning.MaxOptions);
		var lookaheadOptions = betterUtilities.Count > 0 ? betterUtilities.Take(AITuning.MaxLookaheadOptions).ToList() : new List<WalkOption>();
		int pathDistance;
		// The stay-put option gets the same lookahead below, so its utility is comparable with the
		// walk options.
		stayPutOption = WalkOption.New(character, character.Position);
		Dictionary<IEntity, List<WalkOption>> oppTeamReachable = null;
		if (lookaheadOptions.Count > 0) {
			var lookaheadTimer = Stopwatch.StartNew();
			yield return StartCoroutine(computeOppTeamReachable((result) => oppTeamReachable = result));
			yield return StartCoroutine(computeAllLookaheads(lookaheadOptions, oppTeamReachable));
			yield return computeAllLookaheads(new List<WalkOption>(){ stayPutOption }, oppTeamReachable);
			Log("Lookahead completed in " + lookaheadTimer.Elapsed.TotalMilliseconds + " for " + lookaheadOptions.Count + " of my moves");
		}
		debugOptions = betterUtilities;
		Move bestMove = null;

		// Find our path to the player.
		GameEvents.Events.instance.Raise(new GameEvents.FaceDirectionEvent() { Character = character,  Target = stayPutOption.Target });
		// -1 marks that the length is not known yet; the callback overwrites it and the loop waits
		// one frame at a time. The default move is an attack on stayPutOption's target from the
		// current tile.
		pathDistance = -1;
		AIUtil.GetPathDistance(character.Position, stayPutOption.TargetPos, (len) => { pathDistance = len; });
		while (pathDistance == -1) yield return new WaitForEndOfFrame();
		bestMove = new Move() { Mover = character, Type = MoveType.Attack, ActionType = Move.Action.Turn,
			TargetCharacter = stayPutOption.Target, Target = stayPutOption.TargetPos };
		// Hit and safety chances from the current tile drive the rest of the decision, including
		// the finisher weights.
		var chanceOfHit = stayPutOption.ChanceOfHit;
		var chanceOfSafety = stayPutOption.ChanceOfSafety;

		// Determine character strategies
		var positionStrategy = AIUtil.SafeGetStrategy(character, character.Asset.AIPositioning, Strategy.Medium);
		// Each strategy falls back to a default (Medium, Offense, Defense) through SafeGetStrategy
		// and SafeGetStrategyType.
		var attackStrategy = AIUtil.SafeGetStrategy(character, character.Asset.AIOffense, Strategy.Medium);
		var defendStrategy = AIUtil.SafeGetStrategy(character, character.Asset.AIDefense, Strategy.Medium);
		var strategyPriority = AIUtil.SafeGetStrategyType(character, character.Asset.AIPriority, StrategyType.Offense);
		var strategyPriority2 = AIUtil.SafeGetStrategyType(character, character.Asset.AIPriority2, StrategyType.Defense);
		Log("positionStrategy for " + character.Name + " is " + positionStrategy);
		Log("attackStrategy for " + character.Name + " is " + attackStrategy);
		Log("defendStrategy for " + character.Name + " is " + defendStrategy);
		Log("strategyPriority for " + character.Name + " is " + strategyPriority);

		// Determine if this is our last move of the turn
		var lastMoveOfTurn = false;
		if (!character.IsMech) {
			// A non-mech character treats this as its last move when both its shot and its safety
			// are below the terrible thresholds.
			lastMoveOfTurn = chanceOfHit < AITuning.TerribleShot && chanceOfSafety < AITuning.TerribleSafety;
		}

		// Example: with MovesLeft 2 this is true; with MovesLeft 1, in range, not move-only, it is
		// false unless the character is already in a terrible position and has OverwatchOnSprint.
		var movesLeftAfterThis = character.MovesLeft > 1 || bestMove.OutOfRange || character.CanMoveOnly || (lastMoveOfTurn && character.HasSpecial(UsableSpecial.OverwatchOnSprint));
		// The turn's last move is either forced by having no spare move or chosen because the
		// current position is terrible.
		lastMoveOfTurn = !movesLeftAfterThis || lastMoveOfTurn;
		var canConsiderUsables = !character.CanMoveOnly && !character.CanAttackOnly;

		// Find the best position to run to
		var bestWalkOption = getBestUtility(betterUtilities);

		// Find the best usable to use, if considered
		var bestUsable = new AIUsableDecider(character, 
			hitChances, 
			chanceOfSafety, 
			betterUtilities, 
			getBestUtility(betterUtilities),
			movesLeftAfterThis).Decide();

		// The branches below are tried in order and only the first match sets bestMove, so a valid
		// usable always outranks firefighting, reloading and walking.
		if (!character.IsRestricted && canConsiderUsables && bestUsable != null && bestUsable.IsValid) {
			Log("My best move is a usable: " + (bestUsable.Item != null ? bestUsable.Item.ID : bestUsable.Type.ToString()));
			bestMove = bestUsable;
			// A field flip with moves remaining makes the next move of the turn skip the burning
			// and reload branches.
			if (bestUsable.Item != null && bestUsable.Item.AIDecision == AIDecision.FlipTheField && movesLeftAfterThis) {
				fieldWasFlipped = true;
			}
		}

		// Status effect based moves.
		// Burn, etc - have to extinguish fire to maximize safety for the player.
		else if (!fieldWasFlipped && !movesLeftAfterThis && character.HasStatusEffect(CharacterStatus.Effect.Burning)) {
			// This branch is reached only when no move is spare, because putting out fire uses the
			// rest of the turn.
			Log("I'm on fire. My priority is not being on fire. Putting out a fire uses the rest of your turn, so only do it on your last move.");
			bestMove = new Move() { Type = MoveType.PutOutFire, Mover = character, };
		}

		// Out of ammo - need ammo to take any actions
		else if (!fieldWasFlipped && !character.IsRestricted && character.Weapon.AmmoLeft == 0 && lastMoveOfTurn) {
			Log("Need ammo before I can be useful. Forget everything else. Reloading.");
			bestMove = new Move() { Type = MoveType.Reload, Mover = character };
		}

		else if (character.CanMove && bestWalkOption != null && movesLeftAfterThis) {
			// Repositioning happens only when a walk beats staying put and another move remains
			// after it.
			Log("I found at least one better place to stand and can spare a move. Using this move to setup a better shot for next move and/or improve my safety for the player's next turn. Walking.");
			yield return StartCoroutine(bestWalkOption.ComputeMove());
			bestMove = bestWalkOption.Move;
			fieldWasFlipped = false;
			// Stored before the walk is carried out, so this is the tile being left; the next
			// move's neutral options exclude it.
			lastMovedFromPos = character.Position;
		}

		// Can't improve existing position, and far away enough to safely approach blindly
		else if (character.CanMove && bestMove.OutOfRange && Vector3.Distance(character.Position, stayPutOption.TargetPos) > AITuning.MinBlindApproachDistance) {
			Log("I'm out of range and couldn't improve my safety or hit chance. I'm so far from the player that it's safe to blindly approach without fear of them catching me.");
			// Approach aims at the target's current position, ignoring cover, because the distance
			// exceeds MinBlindApproachDistance.
			var approachOption = ApproachOption.New(character, stayPutOption.Target.Position);
			yield return StartCoroutine(approachOption.ComputeMove());
			bestMove = approachOption.Move;
	 	}

	 	// Out of range and too close to approach blindly: approach through cover or overwatch
		else if (character.CanMove && bestMove.OutOfRange) {
			// Path distances are filled in first because the filter below compares them with
			// pathDistance.
			yield return StartCoroutine(AIUtil.ComputePathDistances(neutralOptions));
			// Keeps tiles closer than the current path and safer than TerribleSafety, sorted by
			// safety then by the share of this move's steps gained. Example: pathDistance 20,
			// option 14, 8 steps gives 75.
			var bestOption = neutralOptions
				.Where(o => o.PathDistance < pathDistance && o.ChanceOfSafety > AITuning.TerribleSafety)
				.OrderByDescending(o => o.ChanceOfSafety)
				.ThenByDescending(o => 100f * (pathDistance - o.PathDistance) / Move.MovesToSteps(character, character.MovesLeft));
			if (bestOption.Any()) {
				Log("I'm out of range and couldn't improve my safety or hit chance. I found cover spots closer to the player. I'll spend this move safely approaching.");
				yield return StartCoroutine(bestOption.First().ComputeMove());
				bestMove = bestOption.First().Move;
			}
			else {
				Log("Can't approach safely and too close to approach blindly. I'll wait for them to come to me. Overwatching.");
				bestMove = new Move() { Type = MoveType.Overwatch, Mover = character };
			}
 		}

		// Last move of the turn or can't do anything, pick a finisher move to take the last one
		else {
			// The best walk's Move is computed here so the Positioning priority can offer it.
			Log("Last move of the turn or can't do anything to setup further. Finisher move.");
			if (bestWalkOption != null) {
				yield return StartCoroutine(bestWalkOption.ComputeMove());
			}
			
			// Priorities
			var priorities = new Priority[]{
				new Priority(){ 
					// Fitness is 100 minus the clamped shortfall from the goal. Example: goal 70
					// and chanceOfHit 55 gives 85, so the attack weighs 85 times the weight and
					// overwatch 15 times. Positioning has no fit move and offers only the walk.
					Type = StrategyType.Offense, 
					FitnessFunc = (() => 100 - Mathf.Clamp(AITuning.OffenseGoals[attackStrategy] - chanceOfHit, 0, 100)), 
					FitMove = bestMove, 
					UnfitMove = new Move() { Type = MoveType.Overwatch, Mover = character }
				},
				new Priority() { 
					Type = StrategyType.Defense, 
					FitnessFunc = (() => 100 - Mathf.Clamp(AITuning.DefenseGoals[defendStrategy] - chanceOfSafety, 0, 100)), 
					FitMove = new Move() { Type = MoveType.Overwatch, Mover = character }, 
					UnfitMove = new Move() { Type = MoveType.Defend, Mover = character }
				},
				new Priority() { 
					Type = StrategyType.Positioning, 
					FitnessFunc = (() => bestWalkOption != null ? (100 - Mathf.Clamp(AITuning.DefenseGoals[defendStrategy] - chanceOfSafety, 0, 100)) * 0.5f + (100f - getUtility(bestWalkOption)) * 0.5f : 0),
					FitMove = null, 
					UnfitMove = bestWalkOption != null ? bestWalkOption.Move : null
				},
			};
			// Each valid fit and unfit move gets its fitness, or 100 minus it, times the priority
			// weight from AITuning.GetPriorityWeight.
			var weightedMoves = new Dictionary<Move, float>();
			foreach (var p in priorities) {
				var moveWeight = AITuning.GetPriorityWeight(p, chanceOfHit, attackStrategy, strategyPriority, strategyPriority2);
				if (p.FitMove != null && p.FitMove.IsValid) {
					var weight = p.FitnessFunc() * moveWeight;
					weightedMoves.Add(p.FitMove, weight);
					Log("Stategy priority " + p.Type + " Option (Fit): " + p.FitMove.Type + " weight: " + weight);
				}
				if (p.UnfitMove != null && p.UnfitMove.IsValid) {
					var weight = (100f - p.FitnessFunc()) * moveWeight;
					weightedMoves.Add(p.UnfitMove, weight);
					Log("Stategy priority " + p.Type + " Option (Unfit): " + p.UnfitMove.Type + " weight: " + weight);
				}
			}
			KeyValuePair<Move, float>? bestMoveWithStrategyPriority = null; 
			var maxWeight = weightedMoves.Any() ? weightedMoves.Max(kvp =>  kvp.Value) : 0;
			// Only moves within 18 of the best weight stay in the draw. Example: weights 80, 70
			// and 50 give a cutoff of 62, keeping 80 and 70. A draw below 80 then picks the first
			// move, otherwise the second.
			var movesWithinThreshold = weightedMoves.Where(kvp =>  kvp.Value > maxWeight - 18f).ToList();
			if (movesWithinThreshold.Any()) {
				var currentWeight = 0f;
				var max = movesWithinThreshold.Sum(o =>  o.Value);
				var prob = UnityEngine.Random.Range(0f, max);
				for (var i = 0; i < movesWithinThreshold.Count; i++) {
					var kvp = movesWithinThreshold[i];
					if (prob >= currentWeight && prob < (currentWeight + kvp.Value)) {
						bestMoveWithStrategyPriority = kvp;
					}
					currentWeight += kvp.Value;
				}
			}

			// Having no ammo overrides the weighted pick, since a shoot or overwatch would be
			// invalid.
			if (character.Weapon.AmmoLeft == 0) {
				Log("I want to shoot or use overwatch, but I don't have any ammo. I'll reload instead to avoid an invalid shoot move.");
				bestMove = new Move() { Type = MoveType.Reload, Mover = character, };
			}
			// Special case for faceless, eye can't work w/ move to target overwatch, too finely tuned
			else if (character.HasSpecial(UsableSpecial.OverwatchExtraShot) && chanceOfHit < 40) {
				// Characters with OverwatchExtraShot and under 40 hit chance always overwatch,
				// bypassing the weighted choice.
				Log("I have a special that makes overwatching more powerful. Special case to use it more often");
				bestMove = new Move() { Type = MoveType.Overwatch, Mover = character, };
			}
			else if (bestMoveWithStrategyPriority.HasValue) {
				Log("Using strategy priorities. I have "+weightedMoves.Count+" valid choices with "+movesWithinThreshold.Count()+" good choices and max weight "+maxWeight+". Picked weight "+bestMoveWithStrategyPriority.Value.Value+": "+bestMoveWithStrategyPriority.Value.Key.Type);
				bestMove = bestMoveWithStrategyPriority.Value.Key;
			}
			else {
				Log("I had no valid moves. Skipping move.");
			}
		}

		Log("GetMove completed in " + getMove_timer.Elapsed.TotalMilliseconds);

		// Only walks with a computed path get a drawn path.
		if (bestMove != null && bestMove.Type == MoveType.Walk && bestMove.Path != null) {
			GameEvents.Events.instance.Raise(new GameEvents.DrawPathEvent() { Path = bestMove.Path.vectorPath, Character = character });
		}

		// If we died in the turn, it'll throw off the character.IsMoving logic
		if (character.Dead || character.HasStatusEffect(CharacterStatus.Effect.Stunned) || bestMove == null || !bestMove.IsValid) {
			// Any unusable result ends the turn: the drawn path is cleared, then
			// ChooseEndTurnEvent is raised.
			if (bestMove != null) {
				UnityEngine.Debug.LogWarning(character.Name + " final move invalid, ending turn. nochancetohit=" + bestMove.NoChanceToHit + " outofrange=" + bestMove.OutOfRange + " outofammo=" + bestMove.OutOfAmmo);
			} else if (character.Dead) {
				Log("I died. Ending my turn.");
			}
			else {
				Log("My best move is to end my turn early.");
			}
			GameEvents.Events.instance.Raise(new GameEvents.ClearPathEvent());
			GameEvents.Events.instance.Raise(new GameEvents.ChooseEndTurnEvent() { Character = character });
		}
		else {
			
			// A non-walk move that spends every remaining move, with more than one left, waits
			// half a second before being announced.
			if (character.MovesLeft > 1 && bestMove.RequiredMoves == character.MovesLeft && bestMove.Type != MoveType.Walk) {
				yield return new WaitForSeconds(0.5f);
			}
			GameEvents.Events.instance.Raise(new GameEvents.MoveReadyEvent { Character = character, Move = bestMove });
		}
		
		// end the character's control
		AIUtil.BustHitChanceCaches();
		// Cleared only here and in the early returns, so the next GetBattleInput can run. The
		// hit-chance caches are busted first, so the next decision does not read values cached
		// before this move.
		isGettingMove = false;
	}

	/// <summary>
	/// Runs the same option and lookahead pipeline as GetMove, minus the forbidden tiles, and
	/// passes the best walk to callback. It also overwrites stayPutOption and debugOptions. Passing
	/// lookahead false skips the opponent sampling.
	/// </summary>
	public IEnumerator GetWalkOptions(HashSet<Int3> forbidden, Action<Move> callback, bool lookahead = true) {
		List<WalkOption> options = new List<WalkOption>();
		yield return StartCoroutine(AIUtil.GetWalkOptions(character, (result) => {
			// Forbidden tiles are matched by the Int3 built from each option's tile position.
			options = result.Where(o => !forbidden.Contains(new Int3(o.TilePos))).ToList();
		}, null));
		var betterUtilities = AIUtil.DropOptions(options, AITuning.MaxOptions);
		var lookaheadOptions = betterUtilities.Count > 0 ? betterUtilities.Take(AITuning.MaxLookaheadOptions).ToList() : new List<WalkOption>();
		stayPutOption = WalkOption.New(character, character.Position);
		Dictionary<IEntity, List<WalkOption>> oppTeamReachable = null;
		if (lookahead && lookaheadOptions.Count > 0) {
			var lookaheadTimer = Stopwatch.StartNew();
			yield return StartCoroutine(computeOppTeamReachable((result) => oppTeamReachable = result));
			yield return StartCoroutine(computeAllLookaheads(lookaheadOptions, oppTeamReachable));
			yield return computeAllLookaheads(new List<WalkOption>(){ stayPutOption }, oppTeamReachable);
			Log("Lookahead completed in " + lookaheadTimer.Elapsed.TotalMilliseconds + " for " + lookaheadOptions.Count + " of my moves");
		}
		Move bestMove = null;

		debugOptions = betterUtilities;
		WalkOption bestWalkOption = getBestUtility(betterUtilities);
		if (bestWalkOption != null) {
			yield return StartCoroutine(bestWalkOption.ComputeMove());
			bestMove = bestWalkOption.Move;
		}

		// Receives null when no options remain or none beats staying put.
		callback(bestMove);
	}
}
