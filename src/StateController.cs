using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Base of the components whose phases are the states of an Animator state machine: the object's own, or those of its
// layers (the body's animators CharacterLayers makes below it, all entering the same states at once: ensureSingleStateCall).
// Each state is named after a value of TState, and entering it calls EnterStateCallback with the state's length.
public abstract class StateController<TState> : MonoBehaviour where TState : struct, Enum
{
	private TState[] states;
	private bool hasState;
	private TState lastState;
	// per animator: the state it was in and how far through it, at the last look
	private readonly Dictionary<Animator, (int hash, float time)> seen = new Dictionary<Animator, (int hash, float time)>();

	protected abstract bool ensureSingleStateCall { get; }

	public abstract void EnterStateCallback(TState state, float length);

	protected virtual void Awake()
	{
		states = (TState[])Enum.GetValues(typeof(TState));
	}

	private void LateUpdate()
	{
		foreach (Animator stateAnimator in GetComponentsInChildren<Animator>())
		{
			if (!stateAnimator.isActiveAndEnabled)
			{
				continue;
			}
			AnimatorStateInfo info = stateAnimator.GetCurrentAnimatorStateInfo(0);
			seen.TryGetValue(stateAnimator, out var last);
			seen[stateAnimator] = (info.fullPathHash, info.normalizedTime);
			// a new state, or the same one entered again (a transition to itself restarts its time)
			if (info.fullPathHash != last.hash || info.normalizedTime < last.time)
			{
				enter(info);
			}
		}
	}

	private void enter(AnimatorStateInfo info)
	{
		foreach (TState state in states)
		{
			if (info.IsName(state.ToString()))
			{
				if (ensureSingleStateCall && hasState && lastState.Equals(state))
				{
					return;
				}

				hasState = true;
				lastState = state;
				EnterStateCallback(state, info.length);
				return;
			}
		}
	}

	protected IEnumerator executeDelayed(float delay, Action action)
	{
		yield return new WaitForSeconds(delay);
		action();
	}
}
