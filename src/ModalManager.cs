using System.Collections.Generic;
using GameEvents;
using UnityEngine;

// Opens the shared alert and confirm modals for OpenAlertEvent / OpenConfirmEvent, which the UI raises everywhere. A modal
// is opened by (re)activating its object; when it is already up with another message, a copy opens above it
// (ModalStacking keeps it on top) and is removed once answered.
public class ModalManager : MonoBehaviour
{
	[SerializeField] AlertModal alertModal;
	// The alert shown over the after-mission screens (OpenAlertEvent.IsAfter).
	[SerializeField] AlertModal afterAlertModal;
	[SerializeField] ConfirmModal confirmModal;

	readonly List<Modal> copies = new List<Modal>();

	void Awake()
	{
		// Serialized templates win. Otherwise, a child alert whose name contains "After" becomes
		// the after-mission template, and the first other alert becomes the default.
		foreach (AlertModal alert in GetComponentsInChildren<AlertModal>(true))
		{
			if (alert.name.Contains("After"))
			{
				if (afterAlertModal == null) afterAlertModal = alert;
			}
			else if (alertModal == null)
			{
				alertModal = alert;
			}
		}
		if (confirmModal == null)
		{
			confirmModal = GetComponentInChildren<ConfirmModal>(true);
		}
	}

	void OnEnable()
	{
		Events.instance.AddListener<OpenAlertEvent>(onOpenAlert);
		Events.instance.AddListener<OpenConfirmEvent>(onOpenConfirm);
	}

	void OnDisable()
	{
		Events.instance.RemoveListener<OpenAlertEvent>(onOpenAlert);
		Events.instance.RemoveListener<OpenConfirmEvent>(onOpenConfirm);
	}

	void Update()
	{
		// Runs backwards so RemoveAt does not skip entries. A copy is destroyed once it is
		// answered (no longer showing) or already gone.
		for (int i = copies.Count - 1; i >= 0; i--)
		{
			if (copies[i] == null || !copies[i].IsShowing)
			{
				if (copies[i] != null)
				{
					Destroy(copies[i].gameObject);
				}
				copies.RemoveAt(i);
			}
		}
	}

	void onOpenAlert(OpenAlertEvent e)
	{
		AlertModal template = e.IsAfter && afterAlertModal != null ? afterAlertModal : alertModal;
		if (template == null)
		{
			Debug.LogWarningFormat("No alert modal to show \"{0}\"", e.Message);
			return;
		}
		open(template).PopulateModal(e.Action, e.Message, e.OKButton);
	}

	void onOpenConfirm(OpenConfirmEvent e)
	{
		if (confirmModal == null)
		{
			Debug.LogWarningFormat("No confirm modal to show \"{0}\"", e.Message);
			return;
		}
		open(confirmModal).PopulateModal(e.Action, e.Message, e.OKButton, e.CancelButton, e.ShowClose);
	}

	T open<T>(T template) where T : Modal
	{
		if (!template.IsShowing)
		{
			// Toggled off and on so OnDisable and OnEnable run again even if the object was left
			// active.
			template.gameObject.SetActive(false);
			template.gameObject.SetActive(true);
			return template;
		}
		// The copy shares the template's parent, so it lies in the same canvas, above the one
		// already up.
		GameObject copy = Instantiate(template.gameObject);
		copy.transform.SetParent(template.transform.parent, false);
		copy.SetActive(true);
		T modal = copy.GetComponent<T>();
		copies.Add(modal);
		return modal;
	}
}
