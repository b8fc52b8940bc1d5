/*
 * Listens for dialog action events. When the speaker is this object's entity and the action is the
 * configured one, it turns a Highlight request into a focus event on either the tagged target or
 * this object itself.
 */
using Dialog;
using GameEvents;
using UnityEngine;

public class DialogActionTrigger : MonoBehaviour {

	private IEntity entity;
	[SerializeField] private string triggerObjectTag;
	[SerializeField] private GameObject actionTarget;
	[SerializeField] private DialogAction action;

	public void SetEntity (IEntity newEntity) {

		entity = newEntity;
	}


	private void OnEnable () {

		Events.instance.AddListener(new Events.EventDelegate<DialogActionEvent>(onDialogAction));
	}


	private void OnDisable () {

		Events.instance.RemoveListener(new Events.EventDelegate<DialogActionEvent>(onDialogAction));
	}


	/// <summary>
	/// Only matching events get past this check. The entity compared here is whatever SetEntity
	/// last received, such as the one Environment broadcasts.
	/// </summary>
	private void onDialogAction (DialogActionEvent e) {

		if (e.Speaker == entity && e.Action == action) {

			Debug.Log(string.Format("{0} wants {1} on {2}", e.Speaker.Name, e.Action, e.Object));

			// Every matching action is logged, but only Highlight raises an event.
			switch (action) {

			case DialogAction.Highlight:

				if (e.Object == triggerObjectTag && actionTarget != null) {
					Events.instance.Raise(new FocusOnEvent { Target = actionTarget.transform });
				} else if (e.Object == "self") {
					Events.instance.Raise(new FocusOnEvent { Target = transform });
				}
				break;
			}
		}
	}
}
