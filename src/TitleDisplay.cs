/*
 * Writes a title string into its text label when the label is assigned.
 */
using I2.Loc;
using TMPro;
using UnityEngine;

public class TitleDisplay : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI titleDisplay;

	public void SetTitle(string title)
	{
		if ((bool)titleDisplay)
		{
			titleDisplay.text = title;
		}
	}
}
