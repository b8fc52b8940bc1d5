/*
 * Fills the grid with one panel for each team member for whom the equipment compares as Better,
 * sending each panel the character and then the equipment.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class EquipmentCharacterCompareGrid : ItemGrid
{
	
	public void SetEquipment(IEquipment equipment) {
		clearGrid();
		foreach (Character c in getCharacters(equipment)) {
			GameObject panel = addToGrid();
			panel.SendMessage("SetCharacter", (object)c);
			panel.SendMessage("SetEquipment", (object)equipment);
		}
	}
	
	private List<Character> getCharacters(IEquipment equipment) {
		List<Character> t = new List<Character>();
		
		foreach (Character c in GameState.Team) {
			TierCompareAsset tca = TierCompareAsset.GetItemCompareAsset(equipment, c);
			if (tca != null && tca.Compare == TierCompareAsset.Comparison.Better) {
				// Non-weapons always pass; a weapon passes if the character has no weapon classes
				// and CanEquip allows it, or if its Class is among the character's classes.
				if (!(equipment is Weapon) || ((c.WeaponClasses.Length == 0 && equipment.CanEquip(c)) || (equipment is Weapon && c.WeaponClasses.Contains(((Weapon)equipment).Class)))) {
					t.Add(c);
				}
			}
		}
		return t;
	}
}
