/*
 * Fills one help box. SetHelpContent shows the icon, title, text and value each only when it has
 * content, hides the stats block and shows the ammo grid. SetEquipment, SetCharacter and SetStats
 * show the stats block again and pass their object to it by SendMessage, so they are called after
 * SetHelpContent, as ScreenUIHelp does.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class HelpDisplay : MonoBehaviour
{
	[SerializeField] TextMeshProUGUI titleDisplay;
	[SerializeField] TextMeshProUGUI textDisplay;
	[SerializeField] Image iconDisplay;
    [SerializeField] GameObject stats;
    [SerializeField] GameObject ammoGrid;
    [SerializeField] TextMeshProUGUI valueDisplay;
    /// <summary>
    /// value defaults to empty, which hides the value text.
    /// </summary>
    public void SetHelpContent(string header, string text, Sprite icon, Color iconColor, string value = "")
    {
		if (ammoGrid) {
			ammoGrid.SetActive (true);
		}
		
		if (iconDisplay) {
			iconDisplay.gameObject.SetActive (icon != null);
			if (icon != null) {
                iconDisplay.sprite = icon;
			}
		}
		
		if (titleDisplay) {
			titleDisplay.gameObject.SetActive (!string.IsNullOrEmpty(header));
			if (!string.IsNullOrEmpty (header)) {
				titleDisplay.text = header;
			}
		}
		
		if (textDisplay) {
			textDisplay.gameObject.SetActive (!string.IsNullOrEmpty(text));
			if (!string.IsNullOrEmpty (text)) {
				textDisplay.text = text;
			}
		}
        if (stats)
        {
            stats.SetActive(false);
        }
        if (valueDisplay)
        {
            valueDisplay.gameObject.SetActive(!string.IsNullOrEmpty(value));
            if (!string.IsNullOrEmpty(value))
            {
                valueDisplay.text = value;
            }
        }
    }
	[System.Obsolete("use another method")]
	public void SetItem(IItem item){
		Debug.LogWarning("set IItem in HelpDisplay");
		stats.SetActive (true);
		stats.SendMessage("SetItem", item );
	}
	public void SetEquipment(IEquipment item){
        stats.SetActive (true);
		stats.SendMessage("SetEquipment", item );
		// The icon is replaced only for equipment that implements IDisplay; otherwise the icon
		// from SetHelpContent stays.
		if (iconDisplay && item is IDisplay){
			iconDisplay.gameObject.SetActive(true);
            iconDisplay.sprite = ((IDisplay)item).IconDisplay;
		}
		if (ammoGrid){
			ammoGrid.SetActive(true);
			ammoGrid.SendMessage("SetEquipment", item );
		}
    }
    public void SetCharacter(Character character)
    {
        stats.SetActive(true);
        stats.SendMessage("SetCharacter", character);
    }
    public void SetStats(IStats s)
    {
        stats.SetActive(true);
        stats.SendMessage("SetStats", s);
    }
}
