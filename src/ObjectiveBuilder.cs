using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Builds an objective for a zone: picks an objective asset the rules allow (story objectives by zone level;
/// Once and OncePerZone objectives not taken before; no objective twice at once in a zone), sets its faction,
/// difficulty and credits, and lays its way across the zone's map areas from the start area to the goal area.
/// </summary>
public class ObjectiveBuilder
{
	public Zone Zone;
	public Zone CurrentZone;
	public ObjectiveAsset Asset;
	public Character.Faction Faction;
	public Sub Sub;
	public GameMode Mode;
	public int Level;
	public Objective.Constraint Constraint;
	public List<Objective> CurrentObjectives;
	public List<Objective> PastObjectives;

	/// <summary>
	/// A new objective, or null when no objective asset is left for this zone.
	/// </summary>
	public Objective Objective
	{
		get
		{
			var asset = Asset ?? pickAsset();
			if (asset == null || Zone == null)
			{
				return null;
			}

			var objective = new Objective
			{
				Asset = asset,
				Zone = Zone,
				Faction = getFaction(asset),
				Difficulty = getDifficulty(asset)
			};

			setMapAreas(objective);
			setCredits(objective);

			if (Sub != null)
			{
				objective.Inventory.AddSub(Sub);
			}

			return objective;
		}
	}

	/// <summary>
	/// The map areas from start to goal, one step a time along the zone's grid (both ends included).
	/// </summary>
	public List<MapArea> CreatePath(MapArea start, MapArea goal)
	{
		var areas = Zone.MapAreas;
		var pather = new ProcMapPath();
		pather.SetNodes(areas.Select(a => a.GridLocation));
		return pather.GetShortestPath(start.GridLocation, goal.GridLocation)
			.Select(location => areas.First(a => Utils.Approximately(a.GridLocation, location)))
			.ToList();
	}

	#region Asset
	private IEnumerable<Objective> allObjectives
	{
		get
		{
			var all = new List<Objective>();
			if (CurrentObjectives != null) all.AddRange(CurrentObjectives);
			if (PastObjectives != null) all.AddRange(PastObjectives);
			return all;
		}
	}

	private ObjectiveAsset pickAsset()
	{
		if (Zone == null)
		{
			return null;
		}

		var zoneLevel = Zone.UnlockLevel;
		IEnumerable<ObjectiveAsset> options;

		if (Constraint == Objective.Constraint.Story)
		{
			options = AssetFinder.AllObjectives.Where(a => a.Constraint == Objective.Constraint.Story && a.ZoneLevel == zoneLevel);
		}
		else
		{
			options = AssetFinder.AllObjectives.Where(a => a.Constraint != Objective.Constraint.Story && a.Random && a.ZoneLevel <= zoneLevel);
			if (Constraint != Objective.Constraint.None)
			{
				options = options.Where(a => a.Constraint == Constraint);
			}
		}

		if (Faction != Character.Faction.None)
		{
			options = options.Where(a => a.Faction == Character.Faction.None || a.Faction == Faction);
		}

		return options.Where(isAllowed).ToList().GetRandom();
	}

	private bool isAllowed(ObjectiveAsset asset)
	{
		// never the same objective twice at once in a zone
		if (CurrentObjectives != null && CurrentObjectives.Any(o => o.Asset == asset && o.Zone == Zone))
		{
			return false;
		}

		switch (asset.Constraint)
		{
			case Objective.Constraint.Story:
			case Objective.Constraint.Once:
				return !allObjectives.Any(o => o.Asset == asset);
			case Objective.Constraint.OncePerZone:
				return !allObjectives.Any(o => o.Asset == asset && o.Zone != null && o.Zone.ID == Zone.ID);
		}
		return true;
	}
	#endregion

	#region Settings
	private Character.Faction getFaction(ObjectiveAsset asset)
	{
		if (Faction != Character.Faction.None) return Faction;
		if (asset.Faction != Character.Faction.None) return asset.Faction;
		return Zone.Faction;
	}

	private Mission.Difficulty getDifficulty(ObjectiveAsset asset)
	{
		var difficulty = Mode == GameMode.Easy ? asset.Difficulty : asset.DifficultyHC;
		if (difficulty != Mission.Difficulty.None)
		{
			return difficulty;
		}
		// none set on the asset: one of the zone's difficulties, Easy at least
		var min = Mathf.Max((int)Mission.Difficulty.Easy, (int)Zone.MinDifficulty);
		var max = Mathf.Max(min, (int)Zone.MaxDifficulty);
		return (Mission.Difficulty)Random.Range(min, max + 1);
	}

	/// <summary>
	/// Credits to start with and to win grow with the zone (or the player's level, when higher) and the difficulty.
	/// </summary>
	private void setCredits(Objective objective)
	{
		var level = Mathf.Max(Zone.UnlockLevel, Level, CurrentZone != null ? CurrentZone.UnlockLevel : 0) + 1;
		var difficulty = Mathf.Max(1, (int)objective.Difficulty);
		objective.StartBonus = 50 * level * difficulty;
		objective.CompleteBonus = 2 * objective.StartBonus;
	}
	#endregion

	#region Map areas
	private void setMapAreas(Objective objective)
	{
		var areas = Zone.MapAreas;
		var home = areas.FirstOrDefault(a => a.MapAreaType == MapAreaType.Start) ?? areas.First();
		var taken = CurrentObjectives == null
			? new List<MapArea>()
			: CurrentObjectives.Where(o => o.Zone == Zone).SelectMany(o => new[] { o.StartMapArea, o.GoalMapArea }).ToList();
		var free = areas.Where(a => a.MapAreaType != MapAreaType.Start && !taken.Contains(a)).ToList();
		if (free.Count == 0)
		{
			free = areas.Where(a => a.MapAreaType != MapAreaType.Start).ToList();
		}

		var start = home;
		if (objective.Asset.StartPoint == Objective.Start.Enemy && free.Count > 1)
		{
			start = free.GetRandom();
			free.Remove(start);
		}

		objective.StartMapArea = start;
		objective.GoalMapArea = pickGoal(start, free);
		objective.Path = CreatePath(objective.StartMapArea, objective.GoalMapArea);
	}

	/// <summary>
	/// A goal among the farther half of the free areas, so that the way there crosses the zone.
	/// </summary>
	private MapArea pickGoal(MapArea start, List<MapArea> free)
	{
		if (free.Count == 0)
		{
			return start;
		}
		var byDistance = free.OrderByDescending(a => CreatePath(start, a).Count).ToList();
		return byDistance.Take(Mathf.Max(1, byDistance.Count / 2)).ToList().GetRandom();
	}
	#endregion
}
