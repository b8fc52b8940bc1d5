/*
 * Cycles a character's candidate equipment with next and previous buttons and announces each
 * choice as a preview. SetCharacter must run before any click: it creates the item list, resets
 * the index to 0 and calls the subclass's SetEditItems, which fills the list through addItem or
 * addItems and may position the index with setIndex. Each click wraps the index around the list
 * and raises PreviewEquipmentEvent with an instance built for the character's gender, or with null
 * equipment when no item sits at the index. Help requests over either button go to the subclass's
 * onShowHelp.
 */
using System.Collections.Generic;
using System.Linq;
using GameEvents;
using UnityEngine;

public abstract class CharacterEquipmentEditButton : MonoBehaviour
{
	[SerializeField]
	private ButtonUI nextButton;
	[SerializeField]
	private ButtonUI prevButton;
	[SerializeField]
	private EquipmentType type;

	private List<EquipmentAsset> items;
	private int itemIndex;
	protected Character character;

	protected EquipmentAsset currentItem
	{
		get
		{
			// An out-of-range index gives null here instead of throwing. One example is the -1
			// that IndexOf returns for an asset not in the list.
			return items.ElementAtOrDefault(itemIndex);
		}
	}

	private void Awake()
	{
		nextButton.OnClick = onClickNext;
		prevButton.OnClick = onClickPrevious;
	}

	private void OnEnable()
	{
		Events.instance.AddListener<TriggerHelpEvent>(onTriggerHelp);	}

	private void OnDisable()
	{
		Events.instance.RemoveListener<TriggerHelpEvent>(onTriggerHelp);
	}

	private void onTriggerHelp(TriggerHelpEvent e)
	{
		if (e.HoverObject == nextButton.gameObject || e.HoverObject == prevButton.gameObject)
		{
			onShowHelp(e.HoverObject);
		}
	}

	protected abstract void SetEditItems(Character character);
	protected abstract void onShowHelp(GameObject buttonObject);

	protected void onClickPrevious()
	{
		// With an empty list the index is left alone, and the preview is still raised, with null
		// equipment.
		if (items.Count() > 0)
		{
			// Wraps around: with 3 items, index 0 moves to 2.
			itemIndex--;
			if (itemIndex < 0)
			{
				itemIndex = items.Count() - 1;
			}
		}
		setCurrentItem();
	}

	protected void onClickNext()
	{
		if (items.Count() > 0)
		{
			itemIndex++;
			if (itemIndex >= items.Count())
			{
				itemIndex = 0;
			}
		}
		setCurrentItem();
	}

	private void setCurrentItem()
	{
		IEquipment equipment = null;
		if (currentItem != null)
		{
			equipment = Utils.CreateEquipmentInstance(currentItem, character.Gender);
		}
		Events.instance.Raise(new PreviewEquipmentEvent
		{
			Character = character,
			Equipment = equipment,
			Type = type
		});
	}

	protected void addItems(IEnumerable<EquipmentAsset> toAdd)
	{
		items.AddRange(toAdd);
	}

	protected void addItem(EquipmentAsset toAdd)
	{
		items.Add(toAdd);
	}

	protected void setIndex(IEquipment equipment)
	{
		if (equipment != null)
		{
			// IndexOf returns -1 when the asset is not in the list, and currentItem then reads as
			// null.
			itemIndex = items.IndexOf(equipment.Asset);
		}
		else
		{
			itemIndex = 0;
		}
	}

	protected void setIndex(EquipmentAsset asset)
	{
		if (asset != null)
		{
			itemIndex = items.IndexOf(asset);
		}
		else
		{
			itemIndex = 0;
		}
	}

	public void SetCharacter(Character details)
	{
		character = details;
		items = new List<EquipmentAsset>();
		itemIndex = 0;
		SetEditItems(character);
	}

	protected void showEquipment(IEquipment item)
	{
	}
}
