/*
 * Turns a UI pointer click on this object into an advance-cutscene event.
 */
using UnityEngine.EventSystems;

public class IntroCutsceneClick : UnityEngine.MonoBehaviour, IPointerClickHandler
{
	public void OnPointerClick(PointerEventData eventData)
	{
		GameEvents.Events.instance.Raise(new GameEvents.AdvanceCutsceneEvent());
	}
}
