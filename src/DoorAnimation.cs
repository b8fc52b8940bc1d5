/*
 * Sends every animator parameter write to each Animator on this object and its children, so
 * multi-part doors animate together. Reads come only from the first Animator found, returning
 * false or zero when there are none.
 */
using UnityEngine;

public class DoorAnimation : MonoBehaviour, ICharacterAnimation {

	private Animator[] animators;

	void Awake () {

		// Collected once, so Animators added later are not driven.
		animators = GetComponentsInChildren<Animator>();
	}

	public void SetAnimationSpeed (float speed) {

		foreach (Animator anim in animators) {
			anim.speed = speed;
		}
	}

	public void SetBool (string name, bool value) {

		foreach (Animator anim in animators) {
			anim.SetBool(name, value);
		}
	}

	public void SetFloat (string name, float value) {

		foreach (Animator anim in animators) {
			anim.SetFloat(name, value);
		}
	}

	public void SetInteger (string name, int value) {

		foreach (Animator anim in animators) {
			anim.SetInteger(name, value);
		}
	}

	public bool GetBool (string name) {

		if (animators.Length > 0) {
			return animators[0].GetBool(name);
		} else {
			return false;
		}
	}

	public float GetFloat (string name) {

		if (animators.Length > 0) {
			return animators[0].GetFloat(name);
		} else {
			return 0f;
		}
	}

	public int GetInteger (string name) {

		if (animators.Length > 0) {
			return animators[0].GetInteger(name);
		} else {
			return 0;
		}
	}
}
