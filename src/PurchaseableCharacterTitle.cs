/*
 * Sets the title for a character offer: the hire_a_merc text when IsMerc is set, otherwise
 * code_free_slave.
 */
using UnityEngine;
using TMPro;
using I2.Loc;

public class PurchaseableCharacterTitle : MonoBehaviour
{
	
	[SerializeField]
	private TextMeshProUGUI titleDisplay;
	
	private Character character;
	
	public void SetCharacter(Character details) {
		character = details;
		if (character.IsMerc) {
			titleDisplay.text = ScriptLocalization.hire_a_merc;
		} else {
			titleDisplay.text = ScriptLocalization.code_free_slave;
		}
	}
	
}
