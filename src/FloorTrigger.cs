/*
 * Starts a conversation and an interaction when any collider enters this trigger, unless a
 * clearing tag is already in the game state. The triggered flag blocks repeats until an
 * EndDialogEvent from this object's entity resets it, so the trigger can fire again after each
 * conversation ends.
 */
using GameEvents;
using UnityEngine;

public class FloorTrigger : MonoBehaviour {

	[SerializeField] private ScriptableObject asset;
	[SerializeField] private IConversation conversation;
	[SerializeField] private IInteractable interactable;
	[SerializeField] private string triggerTag;
	[SerializeField] private string triggerClearTag;
	private Collider2D coll;
	private IEntity entity;
	private bool triggered;

	private void Awake () {

		conversation = GetComponent<IConversation>();
		interactable = GetComponent<IInteractable>();
		coll = GetComponent<Collider2D>();

		if (asset != null) {
			entity = Utils.CreateEntityInstance(asset, gameObject);
			// Sent without DontRequireReceiver; this component's own SetEntity always receives it.
			gameObject.SendMessage("SetEntity", entity);
		}
	}

	private void OnEnable () {

		Events.instance.AddListener(new Events.EventDelegate<EndDialogEvent>(onEndDialog));
	}


	private void OnDisable () {

		Events.instance.RemoveListener(new Events.EventDelegate<EndDialogEvent>(onEndDialog));
	}

	public void SetEntity (IEntity newEntity) {

		entity = newEntity;
	}

	private void onEndDialog (EndDialogEvent e) {

		if (e.Speaker == entity && triggered) {

			triggered = false;
		}
	}


	private void OnTriggerEnter2D (Collider2D other) {

		if (!triggered) {

			// An empty clear tag means the trigger is never suppressed.
			if (string.IsNullOrEmpty(triggerClearTag) || !GameState.instance.HasTag(triggerClearTag)) {

				triggered = true;

				if (conversation != null) {
					conversation.StartConversation(triggerTag);
				}

				if (interactable != null) {
					interactable.Interact();
				}
			}
		}
	}
}
