/*
 * Builds the missions for one map area the first time Missions is read, then keeps them. It picks
 * start and end corners from Direction and asks MapBuilder for a node grid. Each node becomes a
 * Mission through MissionBuilder, with a mission type and faction chosen per node. The
 * grid-location links recorded per mission are then turned into node names. In a tutorial, one
 * neighbour of the start mission is swapped for a storage tutorial mission, which becomes the
 * start's only link.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class MissionsMapBuilder
{
	public MapArea MapArea;
	public Zone Zone;
	public List<Character> Team;
	public GameMode GameMode;
	public Character.Faction Faction;
	public MapAreaTypeAsset MapAreaTypeAsset;
	public Vector2 Direction;
	public Vector2 NodeDimensions;
	public int NodeSpacing;
	public bool IsTutorial;
	public Objective Objective;

	private List<Mission> missions;
	private MapBuilder.Location startLocation;
	private MapBuilder.Location endLocation;
	private Dictionary<Mission, Vector2[]> connections;
	private List<MapBuilder.Node> nodes;
	private List<MissionTypeOption> MissionTypeOptions;

	public List<Mission> Missions
	{
		get
		{
			// The list is built once and reused on later reads. For a Start-type area, or with no
			// MapArea, this returns null.
			if (missions == null && shouldCreateMissions)
			{
				createMissions();
			}
			return missions;
		}
	}
	public bool IsGoal { get { return Objective != null && Objective.Active && Objective.GoalMapArea == MapArea; } }

	private bool shouldCreateMissions { get { return MapArea != null && MapArea.MapAreaType != MapAreaType.Start; } }

	private void createMissions()
	{
		missions = new List<Mission>();
		connections = new Dictionary<Mission, Vector2[]>();

		setLocations();
		nodes = getNodes();
		var copy = new List<MapBuilder.Node>(nodes);
		// Each pass adds one mission, so the map holds the node count or 50 missions, whichever is
		// smaller.
		int safety = 50;
		while (missions.Count < nodes.Count && copy.Count > 0 && missions.Count < safety)
		{
			var node = copy.PopAt(0);
			var missionType = getMissionType(node);
			var faction = getFaction(missionType);
			
			// Reading Missions here returns the list being filled, because missions was set above.
			// This collects the equipment rewarded by earlier nodes of this area.
			var areaRewards = Missions.SelectMany(m => m.Rewards).Where(r => r.Equipment != null).Select(r => r.Equipment).ToList();

			var builder = new MissionBuilder
			{
				MapArea = MapArea,
				Difficulty = Balancing.GetMissionDifficulty(Zone, Team),
				Node = node,
				MissionType = missionType,
				Faction = faction,
				AreaRewards = areaRewards,
			};
			
			// Only the end node of the area holding the active objective's goal receives the
			// objective.
			if (node.IsEnd && IsGoal)
			{
				builder.Objective = Objective;
			}
			else if (node.IsStart && Objective != null && MapArea == Objective.StartMapArea && Objective.Asset.StartPoint == Objective.Start.Enemy)
			{
				builder.Objective = Objective;
				
				//Primary objectives that start in a map area force a boss node at that zone. Increase the boss difficulty
				//Note: had to case to Mission.Difficulty from Asset.Difficulty, since their order is backwards
				builder.Difficulty = (Mission.Difficulty)Objective.Difficulty - 1;
			}

			var mission = builder.Mission;
			missions.Add(mission);
			addConnections(mission, node);
		}

		//populate node connections
		foreach (var mission in missions)
			mission.NodeConnections = missions.Where(m => connections[mission].Contains(m.GridLocation)).Select(m => m.NodeName).ToArray();

		//Tutorial edit the map so that the first node is the "storage" dungeon and this replaces one of the start node connections
		if (IsTutorial)
		{
			Debug.Log("perform tutorial edit");
			// First throws if no Start mission was made, so this needs the map to have a start
			// node.
			var start = missions.Where(m => m.MissionType == MissionType.Start).First();
			// The replaced node is a random neighbour of the start mission.
			var tutorialNodeId = Utils.GetRandom(start.NodeConnections);

			var replace = missions.Where(m => m.ID == tutorialNodeId).First();
			var builder = new MissionBuilder
			{
				MapArea = this.MapArea,
				Asset = AssetFinder.AllMissions.FirstOrDefault(m => m.ID == "arena_tutorial"),
				Node = nodes.Where(n => n.Location == replace.GridLocation).First(),
				Facility = AssetFinder.AllFacilities.FirstOrDefault(f => f.FacilityType == FacilityAsset.Type.Storage),
				MissionType = MissionType.Tutorial,
			};
			var tutorial = builder.Mission;
			// The tutorial takes over the replaced mission's ID, links, position and grid cell.
			// This keeps the other missions' NodeConnections pointing at a valid name.
			tutorial.ID = replace.ID;
			tutorial.NodeConnections = replace.NodeConnections;
			tutorial.Position = replace.Position;
			tutorial.GridLocation = replace.GridLocation;
			
			missions.Remove(replace);
			missions.Add(tutorial);

			//replace start connection
			foreach (var connection in start.NodeConnections.Where(c => c != tutorial.ID))
			{
				// Each other neighbour drops its link back to start, so start and tutorial stay
				// linked both ways and start links to nothing else.
				var go = missions.Where(m => m.ID == connection).First();
				go.NodeConnections = go.NodeConnections.Where(c => c != start.ID).ToArray();
			}
			start.NodeConnections = new string[] { tutorial.ID };
		}
	}

	private Character.Faction getFaction(MissionType type)
	{
		// A missing Zone is filled from GameState and kept for later calls.
		if (Zone == null)
			Zone = GameState.CurrentZone;

		if (Zone != null)
			if (type == MissionType.Stronghold || type == MissionType.MiniBoss)
				return UnityEngine.Random.Range(0, 99) >= 50 ? Faction : Zone.SecondaryFaction;

		return Faction;
	}

	private MissionType getMissionType(MapBuilder.Node node)
	{
		if (node.IsStart)
			return MissionType.Start;

		if (node.IsEnd)
			return IsGoal ? MissionType.Final : MissionType.Exit;

		setMissionTypeOptions();

		// First choice is a type still below its Min. Next is any type below its Max. Last is any
		// extendable type, whatever its count.
		MissionTypeOption option = Utils.GetRandom(MissionTypeOptions.Where(o => o.ShouldAdd(missions)));
		if (option == null) //if none are left, use required
			option = Utils.GetRandom(MissionTypeOptions.Where(o => o.CanAdd(missions)));

		if (option == null) //if none are left, use any
			option = Utils.GetRandom(MissionTypeOptions.Where(o => o.CanExtend));

		if (option == null)
		{
			Debug.LogErrorFormat("unable to assign mission type for {0}", MapArea.MapAreaType);
			return MissionType.None;
		}

		return option.MissionType;
	}

	private void setMissionTypeOptions()
	{
		// The options are built once per builder. CanAdd on an empty list is true only when Max is
		// not 0, so types not allowed in this area type are left out.
		if (MissionTypeOptions == null || MissionTypeOptions.Count == 0)
		{
			MissionTypeOptions = new List<MissionTypeOption>();
			var mapAreaTypeAsset = AssetFinder.AllMapAreaTypes.First(m => m.MapAreaType == MapArea.MapAreaType);

			foreach (var missionType in AssetFinder.AllMissionTypes)
			{
				var option = new MissionTypeOption(missionType, mapAreaTypeAsset);
				if (option.CanAdd(new List<Mission>())) MissionTypeOptions.Add(option);
			}
		}
	}

	private void addConnections(Mission mission, MapBuilder.Node node)
	{
		// Stores grid locations rather than missions, because linked nodes may not have missions
		// yet. They are resolved to names after the loop.
		connections.Add(mission, node.Connections.Select(n => n.Location).ToArray());
	}

	private List<MapBuilder.Node> getNodes()
	{
		var builder = new MapBuilder(new MapBuilder.Settings
		{
			Dimensions = NodeDimensions,
			Spacing = NodeSpacing,
			DefineStart = true,
			DefineEnd = true,
			Start = startLocation,
			End = endLocation
		});

		return builder.Map;
	}

	private void setLocations()
	{
		// For example, Direction (1, 1) runs from lower left to upper right. Any case the first
		// three tests miss, including a zero component such as (0, 1), falls to the last branch.
		if (Direction.x > 0 && Direction.y > 0)
		{
			startLocation = MapBuilder.Location.LowerLeft;
			endLocation = MapBuilder.Location.UpperRight;
		}
		else if (Direction.x > 0 && Direction.y < 0)
		{
			startLocation = MapBuilder.Location.UpperLeft;
			endLocation = MapBuilder.Location.LowerRight;
		}
		else if (Direction.x < 0 && Direction.y < 0)
		{
			startLocation = MapBuilder.Location.UpperRight;
			endLocation = MapBuilder.Location.LowerLeft;
		}
		else
		{
			startLocation = MapBuilder.Location.LowerRight;
			endLocation = MapBuilder.Location.UpperLeft;
		}
	}

	private List<MissionType> getMissionTypes(int cnt, IEnumerable<MissionType> assets)
	{
		var types = new List<MissionType>();

		if (assets.Count() > 0)
		{
			// With 3 types and cnt 5, all 3 are added once and 2 random picks follow. When cnt is
			// below the type count, every entry is random. No types gives an empty list.
			if (cnt >= assets.Count())
				types.AddRange(assets);

			while (types.Count < cnt)
				types.Add(assets.GetRandom());
		}

		return types;
	}

	private class MissionTypeOption
	{
		public MissionType MissionType;
		public int Min;
		public int Max;
		public bool CanExtend;

		public MissionTypeOption(MissionTypeAsset missionTypeAsset, MapAreaTypeAsset mapAreaTypeAsset)
		{
			MissionType = missionTypeAsset.MissionType;
			var asset = AssetFinder.AllMissionTypes.First(m => m.MissionType == MissionType);

			// The area type's list decides the count range: "more" gives 2 to 4 and allows extra
			// beyond that, the plain list gives 1 to 2, "less" gives 0 to 1, and no listing gives
			// 0.
			if (asset.MapAreaTypesMore.Contains(mapAreaTypeAsset.MapAreaType))
			{
				Min = 2;
				Max = 4;
				CanExtend = true;
			}
			else if (asset.MapAreaTypes.Contains(mapAreaTypeAsset.MapAreaType))
			{
				Min = 1;
				Max = 2;
			}
			else if (asset.MapAreaTypesLess.Contains(mapAreaTypeAsset.MapAreaType))
			{
				Min = 0;
				Max = 1;
			}
			else
			{
				Min = 0;
				Max = 0;
			}
		}

		public bool CanAdd(List<Mission> missions)
		{
			// True while this type's count is under Max, never when Max is 0.
			return Max != 0 && missions.Count(m => m.MissionType == MissionType) < Max;
		}

		public bool ShouldAdd(List<Mission> missions)
		{
			// True while this type's count is under Min. A Min of 0 is never under, so such types
			// come only from the CanAdd or CanExtend fallbacks.
			return Max != 0 && missions.Count(m => m.MissionType == MissionType) < Min;
		}
	}
}
