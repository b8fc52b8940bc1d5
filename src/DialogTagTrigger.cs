/*
 * Adds a dialog tag the first time any collider enters this trigger, provided a prerequisite tag
 * is already in the game state and the tag to add is not.
 */
using GameEvents;
using UnityEngine;

public class DialogTagTrigger : MonoBehaviour {

	[SerializeField] private string triggerTag;
	[SerializeField] private string triggerAddTag;
	private Collider2D coll;
	/// <summary>
	/// Nothing here resets this, so each instance raises its event at most once.
	/// </summary>
	private bool triggered;


	private void Awake () {

		coll = GetComponent<Collider2D>();
	}


	private void OnTriggerEnter2D (Collider2D other) {

		if (!triggered && !string.IsNullOrEmpty(triggerTag) && GameState.instance.HasTag(triggerTag) && !string.IsNullOrEmpty(triggerAddTag) && !GameState.instance.HasTag(triggerAddTag)) {

			triggered = true;
			Events.instance.Raise(new AddDialogTagEvent { Tag = triggerAddTag });
		}
	}
}
