/*
 * Moves the EventSystem selection to the configured object, or else to the first active,
 * interactable Selectable among the children, when Select is called.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// Remembers which object of a panel gets the keyboard/controller selection when the panel becomes current.
public class InitialSelect : MonoBehaviour
{
	public GameObject initialSelection;

	public void Select()
	{
		GameObject selection = initialSelection;
		// An unset or inactive choice falls back to the scan; when none is found, the selection is
		// left as it is.
		if (selection == null || !selection.activeInHierarchy)
		{
			selection = firstSelectable();
		}
		// Does nothing without an EventSystem.
		if (selection != null && EventSystem.current != null && EventSystem.current.currentSelectedGameObject != selection)
		{
			EventSystem.current.SetSelectedGameObject(selection);
		}
	}

	GameObject firstSelectable()
	{
		foreach (Selectable selectable in GetComponentsInChildren<Selectable>())
		{
			if (selectable.gameObject.activeInHierarchy && selectable.interactable)
			{
				return selectable.gameObject;
			}
		}
		return null;
	}
}
