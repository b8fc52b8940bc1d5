/*
 * Drives a character that follows a leader in battle, choosing one move per turn. GetMove collects
 * walk options and the path length to the leader, then picks the first available move in this
 * order: reload, put out fire, then a follow strategy's offensive or defensive chain, then a
 * default. The leader's latest heading is cached from MoveToEvent broadcasts and fed into the
 * strategy through LeaderInfo. The result is announced as MoveReadyEvent, or ChooseEndTurnEvent
 * when it can't be used. SetCharacter and SetFollowTarget must be called before a turn is
 * requested, because GetMove uses both.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameEvents;
using Ninja;
using Pathfinding;
using UnityEngine;

[RequireComponent(typeof(CharacterBattle))]
public class FollowCommander : MonoBehaviour, IUserInput, ICharacter
{
	private Character character;
	private Character target;

	/// <summary>
	/// Cardinal direction the leader last moved in; zero until a MoveToEvent arrives for the
	/// current target.
	/// </summary>
	private Vector3 lastTargetMoveVector;

	private MissionManager mgr;
	/// <summary>
	/// Collected once in Start, so doors created later are not included.
	/// </summary>
	private Door[] allDoors;

	private GUIStyle debugStyle;
	private IEnumerable<AI.WalkOption> debugOptions;

	public void SetFollowTarget(Character character)
	{
		// The heading is cleared only when the leader changes, so reassigning the same leader
		// keeps its learned direction.
		if (character != target)
		{
			target = character;
			lastTargetMoveVector = Vector3.zero;
		}
	}

	private void Start()
	{
		// Looked up once here and passed on to every strategy.
		mgr = FindObjectOfType<MissionManager>();
		allDoors = FindObjectsOfType<Door>();
		debugStyle = new GUIStyle();
		debugStyle.fontSize = 36;
		debugStyle.normal.textColor = Color.white;
	}

	private void OnEnable()
	{
		// Listeners exist only while enabled and are removed in OnDisable, so a disabled follower
		// ignores these events.
		Events.instance.AddListener<MoveToEvent>(onMoveTo);
		Events.instance.AddListener<DebugFollowGridEvent>(onDebugFollowGrid);
	}

	private void OnDisable()
	{
		Events.instance.RemoveListener<MoveToEvent>(onMoveTo);
		Events.instance.RemoveListener<DebugFollowGridEvent>(onDebugFollowGrid);
	}

	public void SetCharacter(Character details)
	{
		character = details;
		character.IsAI = true;
	}

	public void GetWorldMoveInput()
	{
	}

	public void GetBattleInput()
	{
		// The move is chosen over several frames, and the result arrives as an event rather than a
		// return value.
		StartCoroutine(GetMove());
	}

	void onMoveTo(MoveToEvent e)
	{
		// Only moves by the followed leader with a non-empty path count, so the average below
		// always has input.
		if (e.Character == target && e.Move != null && e.Move.Path != null && e.Move.Path.vectorPath.Count > 0)
		{
			// Uses up to the last five path points. For example,
			// (0,0,0),(1,0,0),(2,0,0),(2,0,1),(2,0,2) give offsets averaging (1.4,0,0.6), which is
			// normalized to about (0.92,0,0.39) and then snapped to a cardinal direction.
			lastTargetMoveVector = BoardUtility.SnapToCardinal(
				getMovementDirs(e.Move.Path.vectorPath.TakeLast(5)).Average().normalized);
		}
	}

	/// <summary>
	/// Each direction is an offset from the first position, not from the previous point, so the
	/// first entry is always zero.
	/// </summary>
	IEnumerable<Vector3> getMovementDirs(IEnumerable<Vector3> positions)
	{
		if (!positions.Any())
			return new List<Vector3>();

		List<Vector3> directions = new List<Vector3>();
		Vector3 startPos = positions.First();
		foreach (Vector3 pos in positions)
		{
			Vector3 dir = pos - startPos;
			directions.Add(dir);
		}

		return directions;
	}

	Follow.FollowStrategy MakeStrategy(int pathDistance)
	{
		Follow.LeaderInfo leader = new Follow.LeaderInfo
		(
			target,
			lastTargetMoveVector,
			CoverGrouping.New(target, target.Position, false).GetSingleCover(),
			allDoors
		);

		// Only the character recorded as the follow trailer gets the trailer strategy.
		if (GameState.FollowTrailer == character)
		{
			return new Follow.TrailerStrategy(this, mgr, character, pathDistance, leader);
		}

		return new Follow.FollowStrategy(this, mgr, character, pathDistance, leader);
	}

	IEnumerable<AI.WalkOption> PickNearbyCover(IEnumerable<AI.WalkOption> options)
	{
		// Keeps options that give cover at their tile, are explored and not a door, and lie within
		// follow range of the leader. ToList fixes the result so later filters don't re-run these
		// checks.
		return options
			.Where(o => CoverGrouping.New(this.character, o.TilePos, false).GetSingleCover().Type != CoverType.None &&
				AI.AIUtil.IsExploredAndNotDoor(o.TilePos, allDoors) &&
				Vector3.Distance(target.Position, o.TilePos) <= AI.AIUtil.GetMaxDistanceForFollow(character))
			.ToList();
	}

	private IEnumerator GetDefenseMove
	(
		Follow.FollowStrategy strategy,
		IEnumerable<AI.WalkOption> options,
		int pathDistance,
		System.Action<Move> callback
	)
	{
		Move finalMove = null;
		// Staying in place is scored as its own option, and ComputeMove must finish before it is
		// filtered.
		IEnumerable<AI.WalkOption> stayPut = new AI.WalkOption[] { AI.WalkOption.StayPut(character, target) };
		yield return StartCoroutine(stayPut.First().ComputeMove());
		stayPut = strategy.filter(stayPut).ToList();
		options = strategy.filter(options).ToList();

		IEnumerable<AI.WalkOption> stayPutCovers = PickNearbyCover(stayPut);
		IEnumerable<AI.WalkOption> covers = PickNearbyCover(options);

		// Safe and acceptable sets come only from covered options, with staying put kept apart so
		// it can be tried first in each tier.
		IEnumerable<AI.WalkOption> stayPutSafe = strategy.target.FilterSafe(stayPutCovers);
		IEnumerable<AI.WalkOption> safe = strategy.target.FilterSafe(covers);
		IEnumerable<AI.WalkOption> stayPutAcceptable = strategy.target.FilterAcceptable(stayPutCovers);
		IEnumerable<AI.WalkOption> acceptable = strategy.target.FilterAcceptable(covers);

		// finalMove is still null here. Each step runs only if no earlier step found a move, and
		// move ?? finalMove keeps an earlier result when a step reports null. The priority is
		// loot, evac, doors, safe cover, acceptable cover, then clustering. Within each tier,
		// staying put (count 1) is tried before moving (count 5).
		if (finalMove == null)
		{
			yield return StartCoroutine(strategy.TryCollectLoot(2, move => finalMove = move ?? finalMove));
		}

		if (finalMove == null)
		{
			yield return StartCoroutine(strategy.TryEvac(2, move => finalMove = move ?? finalMove));
		}

		if (finalMove == null)
		{
			yield return StartCoroutine(strategy.TrySafeDoor(stayPutCovers, "stayPutCovers", true, move => finalMove = move ?? finalMove));
		}

		if (finalMove == null)
		{
			yield return StartCoroutine(strategy.TrySafeDoor(covers, "covers", false, move => finalMove = move ?? finalMove));
		}

		if (finalMove == null)
		{
			yield return StartCoroutine(strategy.TrySafeOptions(stayPutSafe, 1, "stayPutSafe", true, move => finalMove = move ?? finalMove));
		}

		if (finalMove == null)
		{
			yield return StartCoroutine(strategy.TrySafeOptions(safe, 5, "safe", false, move => finalMove = move ?? finalMove));
		}

		if (finalMove == null)
		{
			yield return StartCoroutine(strategy.TrySafeOptions(stayPutAcceptable, 1, "stayPutAcceptable", true, move => finalMove = move ?? finalMove));
		}

		if (finalMove == null)
		{
			yield return StartCoroutine(strategy.TrySafeOptions(acceptable, 5, "acceptable", false, move => finalMove = move ?? finalMove));
		}

		if (finalMove == null)
		{
			yield return StartCoroutine(strategy.TryCluster(stayPut, 1, "stayPut", true, move => finalMove = move ?? finalMove));
		}

		if (finalMove == null)
		{
			yield return StartCoroutine(strategy.TryCluster(options, 5, "options", false, move => finalMove = move ?? finalMove));
		}

		callback(finalMove);
	}

	private IEnumerator GetOffenseMove
	(
		Follow.FollowStrategy strategy,
		IEnumerable<AI.WalkOption> options,
		int pathDistance,
		System.Action<Move> callback
	)
	{
		Move finalMove = null;
		IEnumerable<AI.WalkOption> stayPut = new AI.WalkOption[] { AI.WalkOption.StayPut(character, target) };
		// The offensive chain skips the cover and door tiers and goes straight from evac to
		// clustering.
		yield return StartCoroutine(stayPut.First().ComputeMove());
		stayPut = strategy.filter(stayPut);
		options = strategy.filter(options);

		if (finalMove == null)
		{
			yield return StartCoroutine(strategy.TryCollectLoot(2, move => finalMove = move ?? finalMove));
		}

		if (finalMove == null)
		{
			yield return StartCoroutine(strategy.TryEvac(2, move => finalMove = move ?? finalMove));
		}

		if (finalMove == null)
		{
			yield return StartCoroutine(strategy.TryCluster(stayPut, 1, "stayPut", true, move => finalMove = move ?? finalMove));
		}

		if (finalMove == null)
		{
			yield return StartCoroutine(strategy.TryCluster(options, 5, "options", false, move => finalMove = move ?? finalMove));
		}

		callback(finalMove);
	}

	private IEnumerator GetMove()
	{
		IEnumerable<AI.WalkOption> options = new List<AI.WalkOption>();
		yield return StartCoroutine(AI.AIUtil.GetWalkOptions(character, result => options = result, target));

		// -1 means no answer yet. The loop waits one frame at a time until the callback sets the
		// length.
		int pathDistance = -1;
		AI.AIUtil.GetPathDistance(character.Position, target.Position, len => pathDistance = len);
		while (pathDistance == -1)
		{
			yield return new WaitForEndOfFrame();
		}

		Move finalMove = null;
		// A magazine that isn't full takes precedence over burning. Either one leaves finalMove
		// set, so the strategy chains below are skipped.
		if (character.Weapon.AmmoLeft < character.Weapon.AmmoCount)
		{
			finalMove = new Move
			{
				Type = MoveType.Reload,
				Mover = character
			};
		}
		else if (character.HasStatusEffect(CharacterStatus.Effect.Burning))
		{
			finalMove = new Move
			{
				Type = MoveType.PutOutFire,
				Mover = character
			};
		}

		// A character that can't move goes straight to the default move.
		if (character.CanMove)
		{
			Follow.FollowStrategy strategy = MakeStrategy(pathDistance);

			if (GameState.FollowModeOffensive)
			{
				if (finalMove == null)
				{
					yield return StartCoroutine(GetOffenseMove(strategy, options, pathDistance, move => finalMove = move ?? finalMove));
				}
			}
			else
			{
				if (finalMove == null)
				{
					yield return StartCoroutine(GetDefenseMove(strategy, options, pathDistance, move => finalMove = move ?? finalMove));
				}
			}
		}

		if (finalMove == null)
		{
			finalMove = getDefaultFinalMove();
		}

		// sometimes find illegal stuff happens so just redo it if it is going to move too close or to the same pos
		if (Vector3.Distance(finalMove.Target, character.Position) < 0.5f)
		{
			finalMove = getDefaultFinalMove();
		}

		// A dead or stunned character ends its turn, even when a valid move was found.
		if (!character.Dead && !character.HasStatusEffect(CharacterStatus.Effect.Stunned) && finalMove != null && finalMove.IsValid)
		{
			Events.instance.Raise(new MoveReadyEvent()
			{
				Character = character,
				Move = finalMove
			});
		}
		else
		{
			Events.instance.Raise(new ChooseEndTurnEvent() { Character = character });
		}

		yield return null;
	}

	private Move getDefaultFinalMove()
	{
		// The default is Overwatch in offensive mode and Defend otherwise.
		if (GameState.FollowModeOffensive)
		{
			return new Move { Type = MoveType.Overwatch, Mover = character };
		}

		return new Move { Type = MoveType.Defend, Mover = character };
	}

	void onDebugFollowGrid(DebugFollowGridEvent e)
	{
		// The debug callback runs only for this follower's own character.
		if (e.Character != character)
		{
			return;
		}

		e.Callback();
	}
}
