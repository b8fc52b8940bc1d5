using System;
using System.Collections.Generic;
using DG.Tweening;
using GameEvents;
using UnityEngine;

// Walks its character's board object along a path: a battle move (MoveToEvent, along the move's path) or a walk to a spot
// (MoveToLocationEvent, along its path or one found to the spot). Raises MoveWaypointReachedEvent at each waypoint and
// MoveCompletedEvent at the end of a battle move. A stop (MovementStopEvent) or, on the current attacker, an interrupt
// (InterruptMovementEvent: an enemy sighted) ends the walk at the next waypoint; an interrupted move gives back the moves not walked.
public class CharacterMove : MonoBehaviour, ICharacter
{
	private Character character;
	private Tween walking;
	private bool stopped;
	private bool interrupted;

	public void SetCharacter(Character character)
	{
		this.character = character;
	}

	void OnEnable()
	{
		Events.instance.AddListener<MoveToEvent>(onMoveTo);
		Events.instance.AddListener<MoveToLocationEvent>(onMoveToLocation);
		Events.instance.AddListener<MovementStopEvent>(onMovementStop);
		Events.instance.AddListener<InterruptMovementEvent>(onInterruptMovement);
	}

	void OnDisable()
	{
		Events.instance.RemoveListener<MoveToEvent>(onMoveTo);
		Events.instance.RemoveListener<MoveToLocationEvent>(onMoveToLocation);
		Events.instance.RemoveListener<MovementStopEvent>(onMovementStop);
		Events.instance.RemoveListener<InterruptMovementEvent>(onInterruptMovement);
		walking?.Kill();
		walking = null;
	}

	private void onMoveTo(MoveToEvent e)
	{
		if (e.Character == character)
		{
			walk(e.Move.Path.vectorPath, e.Speed, walked => completeMove(e.Move, walked));
		}
	}

	private void onMoveToLocation(MoveToLocationEvent e)
	{
		if (e.Character == character)
		{
			Action<int> arrived = walked =>
			{
				// no battle move ends here, so no MoveCompletedEvent
				character.IsMoving = false;
				e.OnComplete?.Invoke();
			};

			if (e.Path != null)
			{
				walk(e.Path.vectorPath, e.Speed, arrived);
			}
			else
			{
				AstarPath.StartPath(Pathfinding.ABPath.Construct(transform.position, e.Location, p => walk(p.vectorPath, e.Speed, arrived)));
			}
		}
	}

	private void onMovementStop(MovementStopEvent e)
	{
		if (e.Character == character && walking != null)
		{
			stopped = true;
		}
	}

	private void onInterruptMovement(InterruptMovementEvent e)
	{
		if (walking != null && BattleManager.CurrentAttacker == character)
		{
			stopped = true;
			interrupted = true;
		}
	}

	// the path starts where the character stands
	private void walk(List<Vector3> path, float speed, Action<int> done)
	{
		stopped = false;
		interrupted = false;
		Events.instance.Raise(new ShowMovingAnimationEvent { Character = character });
		step(path, 1, speed, done);
	}

	private void step(List<Vector3> path, int next, float speed, Action<int> done)
	{
		if (next >= path.Count || stopped)
		{
			walking = null;
			done(next - 1);
			Events.instance.Raise(new ShowMovingAnimationEvent { Character = character });
			return;
		}

		Vector3 waypoint = path[next];
		walking = transform.DOMove(waypoint, Vector3.Distance(transform.position, waypoint) / speed).SetEase(Ease.Linear).OnComplete(() =>
		{
			Events.instance.Raise(new MoveWaypointReachedEvent { Character = character, Waypoint = waypoint });
			step(path, next + 1, speed, done);
		});
	}

	private void completeMove(Move move, int walked)
	{
		if (interrupted)
		{
			character.IsMovementInterrupted = true;
			character.InterruptRefund = move.RequiredMoves - Mathf.Max(1, Move.StepsToMoves(character, walked));
		}

		Events.instance.Raise(new MoveCompletedEvent { Character = character, Move = move });
	}
}
