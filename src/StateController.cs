using System;
using System.Collections;
using UnityEngine;

// Base of the components whose phases are the states of an Animator state machine on the same object:
// each state is named after a value of TState, and entering it calls EnterStateCallback with the state's length.
public abstract class StateController<TState> : MonoBehaviour where TState : struct, Enum
{
	private Animator stateAnimator;
	private TState[] states;
	private bool hasState;
	private TState lastState;
	private int lastStateHash;
	private float lastNormalizedTime;

	protected abstract bool ensureSingleStateCall { get; }

	public abstract void EnterStateCallback(TState state, float length);

	protected virtual void Awake()
	{
		stateAnimator = GetComponent<Animator>();
		states = (TState[])Enum.GetValues(typeof(TState));
	}

	private void LateUpdate()
	{
		if (stateAnimator == null || !stateAnimator.isActiveAndEnabled)
		{
			return;
		}

		AnimatorStateInfo info = stateAnimator.GetCurrentAnimatorStateInfo(0);
		bool entered = info.fullPathHash != lastStateHash
			// the same state entered again (a transition to itself restarts its time)
			|| info.normalizedTime < lastNormalizedTime;

		lastStateHash = info.fullPathHash;
		lastNormalizedTime = info.normalizedTime;

		if (!entered)
		{
			return;
		}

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
