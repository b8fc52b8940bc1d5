/*
 * Waits half a second of pointer hover before raising TriggerHelpEvent for hoverObject. Leaving
 * earlier cancels the wait, and each exit raises HideHelpEvent.
 */
using System.Collections;
using GameEvents;
using UnityEngine;
using UnityEngine.EventSystems;

public class HoverHelp : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {

    [SerializeField]
    public GameObject hoverObject;

    void Awake() {
        if (hoverObject == null) {
            hoverObject = gameObject;
        }
    }

    public void OnPointerEnter(PointerEventData eventData) {
        if (hoverObject) {
            // Started by name so OnPointerExit can stop it. An exit before 0.5 seconds means no
            // trigger is ever raised.
            StartCoroutine("showHelpAfter", 0.5f);
        }
    }

    public void OnPointerExit(PointerEventData eventData) {
        if (hoverObject) {
            StopCoroutine("showHelpAfter");
            Events.instance.Raise(new HideHelpEvent());
        }
    }

    IEnumerator showHelpAfter(float helpDelay) {
        yield return new WaitForSeconds(helpDelay);
        if (hoverObject) {
            // DisplayItem matches HoverObject against its own hover object and then raises
            // ShowHelpEvent.
            Events.instance.Raise(new TriggerHelpEvent() {
                HoverObject = hoverObject
            });
        }
    }
}
