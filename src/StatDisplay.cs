/*
 * Fills in one stat row. Setting Stat finds the first stat asset of that type for its icon and
 * name, and setting CurrentValue writes the value text. A UI field left unassigned is skipped.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Linq;

/// <summary>
/// Shows one stat: its icon, name and the value given.
/// </summary>
public class StatDisplay : MonoBehaviour
{
	[SerializeField] private Image icon;
	[SerializeField] private TextMeshProUGUI statName;
	[SerializeField] private TextMeshProUGUI value;

	private PlayerStat.Type stat;
	private string currentValue;

	public PlayerStat.Type Stat
	{
		get
		{
			return stat;
		}
		set
		{
			stat = value;
			var asset = AssetFinder.AllStats.FirstOrDefault(s => s.StatType == stat);
			// When no asset matches, the icon and name keep whatever they showed before.
			if (asset != null)
			{
				if (icon)
				{
					icon.sprite = asset.Icon;
				}
				if (statName)
				{
					statName.text = asset.Name;
				}
			}
		}
	}

	public string CurrentValue
	{
		get
		{
			return currentValue;
		}
		set
		{
			currentValue = value;
			if (this.value)
			{
				this.value.text = value;
			}
		}
	}
}
