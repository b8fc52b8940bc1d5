/*
 * Fills one label/value row of a stat grid, coloring it by the value's sign and optionally bolding
 * it.
 */
using TMPro;
using UnityEngine;

public class ActionStatUI : MonoBehaviour {

	[SerializeField] private TextMeshProUGUI stat;
	[SerializeField] private TextMeshProUGUI value;

	public void SetStat(string statName, int statValue, bool bold = false) {
		stat.text = statName;
		value.text = statValue.ToString();
		// Negative values, such as a -20 modifier, use the alert color; zero and positive values
		// use bright blue.
		if (statValue < 0) {
			stat.color = GameColors.alertColor;
			value.color = GameColors.alertColor;
		} else {
			stat.color = GameColors.BlueBright;
			value.color = GameColors.BlueBright;
		}
        // Both branches set the style, so a reused row doesn't keep bold from an earlier call.
        if (bold)
        {
            stat.fontStyle = FontStyles.Bold;
            value.fontStyle = FontStyles.Bold;
        }
        else
        {
            stat.fontStyle = FontStyles.Normal;
            value.fontStyle = FontStyles.Normal;
        }
	}
}
