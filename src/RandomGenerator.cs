using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Names and texts made up from the word lists in Resources/Names/: one text asset a list, one entry a line
// (characters, mission_adjectives, mission_nouns, locations, victims, villains).
public static class RandomGenerator
{
	private static Dictionary<string, string[]> lists;

	private static string[] getList(string name)
	{
		if (lists == null)
		{
			lists = new Dictionary<string, string[]>();
			foreach (var asset in AssetFinder.AllRandomNames)
			{
				lists[asset.name] = asset.text
					.Split('\n')
					.Select(l => l.Trim())
					.Where(l => l.Length > 0 && !l.StartsWith("#"))
					.ToArray();
			}
		}

		string[] list;
		return lists.TryGetValue(name, out list) ? list : new string[0];
	}

	private static string pick(string name)
	{
		var list = getList(name);
		if (list.Length == 0)
		{
			Debug.LogWarningFormat("no names in Names/{0}", name);
			return "";
		}
		return list.GetRandom();
	}

	public static string GetCharacterName()
	{
		return pick("characters");
	}

	// e.g. "Silent Harpoon"
	public static string GetMissionName()
	{
		return (pick("mission_adjectives") + " " + pick("mission_nouns")).Trim();
	}

	public static string GetLocationName()
	{
		return pick("locations");
	}

	// the objective's description (a term, or English text) with its tokens filled:
	// {victim} and {villain} are made up once for the objective, {zone} and {faction} are its own
	public static string GetGoalDescription(string description, Objective objective)
	{
		var text = I2.Loc.LocalizationManager.GetTermTranslation(description);
		if (string.IsNullOrEmpty(text))
		{
			text = description ?? "";
		}

		if (string.IsNullOrEmpty(objective.Victim))
		{
			objective.Victim = pick("victims");
		}
		if (string.IsNullOrEmpty(objective.Villain))
		{
			objective.Villain = pick("villains");
		}

		return text
			.Replace("{victim}", objective.Victim)
			.Replace("{villain}", objective.Villain)
			.Replace("{zone}", objective.Zone != null ? objective.Zone.NameDisplay : "")
			.Replace("{faction}", objective.Faction.ToString());
	}
}
