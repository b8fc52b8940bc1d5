/*
 * Logs the object's name when the event system selects, deselects or cancels it. The object is
 * passed as the log context, so the console entry links back to it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIIdentifySelected : MonoBehaviour, ISelectHandler, ICancelHandler, IDeselectHandler {

    public void OnCancel(BaseEventData eventData) {
        Debug.LogFormat(this.gameObject, "cancel {0}", this.gameObject.name);
    }

    public void OnSelect(BaseEventData eventData) {
        Debug.LogFormat(this.gameObject, "select {0}", this.gameObject.name);
    }

    public void OnDeselect(BaseEventData eventData) {
        Debug.LogFormat(this.gameObject, "deselect {0}", this.gameObject.name);
    }
}
