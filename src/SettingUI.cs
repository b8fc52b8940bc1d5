using UnityEngine;
using UnityEngine.EventSystems;

// Base of a row of the settings screen: shows its highlight while it has the keyboard/controller selection.
public class SettingUI : MonoBehaviour, ISelectHandler, IDeselectHandler
{
	[SerializeField] protected GameObject highlight;

	public virtual void OnSelect(BaseEventData eventData)
	{
		if (highlight)
		{
			highlight.SetActive(true);
		}
	}

	public virtual void OnDeselect(BaseEventData eventData)
	{
		if (highlight)
		{
			highlight.SetActive(false);
		}
	}
}
