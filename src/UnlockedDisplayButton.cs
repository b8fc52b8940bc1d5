/*
 * Labels an unlocked item button by the item's kind. For a character due a level-up, a click opens
 * the LevelUp screen.
 */
using I2.Loc;
using TMPro;
using UnityEngine;


public class UnlockedDisplayButton : ButtonUI
{
	[SerializeField] TextMeshProUGUI itemTypeDisplay;

	private IDisplay item;
	private Sub sub;
	private Character character;
	private IEquipment equipment;
	private Zone zone;

	public void SetDisplayItem(IDisplay item)
	{
		this.item = item;
		// Each cast leaves its field null unless the item is that type; the label checks character
		// before equipment.
		sub = this.item as Sub;
		character = this.item as Character;
		equipment = this.item as IEquipment;
		zone = this.item as Zone;
		setTypeDisplay();
	}

	private void setTypeDisplay()
	{
		if (itemTypeDisplay)
		{ 
			if (character != null)
			{
				itemTypeDisplay.text = ScriptLocalization.code_notifications_character;
			}
			else if (equipment != null)
			{
				itemTypeDisplay.text = ScriptLocalization.code_notifications_equipment;
			}
			else
			{
				itemTypeDisplay.text = ScriptLocalization.code_notifications_item;
			}
		}
	}

	protected override void onClick()
	{
		if (character != null && character.IsLevelUp)
		{
			// Clicks on other items do nothing here.
			GameEvents.Events.instance.Raise(new GameEvents.ShowScreenEvent<PanelScreenManager.Screen>() { Screen = PanelScreenManager.Screen.LevelUp });
		}
	}
}
