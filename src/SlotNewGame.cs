/*
 * Save-slot row for an empty slot, with New and Save buttons. Each click calls the owner's
 * callback with this row's sibling index, so the slot number is its position under the parent. The
 * Save button is shown only in the base or arena scene.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;

public class SlotNewGame : SaveSlot
{
	[SerializeField]
	private ButtonUI newButton = null;

	[SerializeField]
	private ButtonUI saveButton = null;

	public Action<int> OnNewClicked;
	public Action<int> OnSaveClicked;

	protected override void Awake()
	{
		if (newButton)
		{
			// The buttons are wired before base.Awake runs.
			newButton.OnClick = onClickNew;
		}
		if (saveButton)
		{
			saveButton.OnClick = onClickSave;
		}
		base.Awake();
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		saveButton.gameObject.SetActive(GameManager.IsBaseScene || GameManager.IsArenaScene);
	}

	#region Public

	public void Reset()
	{
		// After Reset, clicks do nothing until new callbacks are assigned.
		OnNewClicked = null;
		OnSaveClicked = null;
	}

	#endregion

	#region Button Events

	private void onClickNew()
	{
		if(OnNewClicked != null)
		{
			OnNewClicked(transform.GetSiblingIndex());
		}
	}

	private void onClickSave()
	{
		if (OnSaveClicked != null)
		{
			OnSaveClicked(transform.GetSiblingIndex());
		}
	}

	#endregion
}
