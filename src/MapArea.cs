using System;
using System.Collections.Generic;
using System.Linq;
using FullSerializer;
using UnityEngine;

/// <summary>
/// An area of a zone's map: a node of the zone map, and itself a map of mission nodes built for it
/// (start, encounters, exit or the objective's final mission). Its type (MapAreaTypeAsset) says which
/// missions it holds and how its merchants price.
/// </summary>
[fsObject(Processor = typeof(SerializableProcessor))]
public class MapArea : ISerializable, IDisplay, IScreenMap, IScreenNode
{
	public string ID;
	public string Name;
	public MapAreaType MapAreaType;
	public Character.Faction Faction;

	[SerializeField] private Vector2 position;
	[SerializeField] private Vector2 gridLocation;
	[SerializeField] private Vector2 direction;
	[SerializeField] private string[] nodeConnections;
	[SerializeField] private bool completed;
	[SerializeField] private Objective objective;
	[SerializeField] private List<Mission> missions;
	[SerializeField] private string currentMissionId;

	[NonSerialized] private Zone zone;
	[NonSerialized] private Mission currentMission;
	[NonSerialized] private MapAreaTypeAsset asset;

	#region Properties
	public MapAreaTypeAsset Asset
	{
		get
		{
			if (asset == null)
			{
				asset = AssetFinder.AllMapAreaTypes.FirstOrDefault(a => a.MapAreaType == MapAreaType);
			}
			return asset;
		}
	}

	public Zone Zone
	{
		get { return zone; }
		set { zone = value; }
	}

	/// <summary>
	/// The objective whose start or goal is in this area, while that objective is active.
	/// </summary>
	public Objective Objective
	{
		get { return objective; }
		set { objective = value; }
	}

	/// <summary>
	/// The missions (nodes) of this area, built the first time they are asked for.
	/// </summary>
	public List<Mission> Missions
	{
		get
		{
			if (missions == null)
			{
				buildMissions();
			}
			return missions;
		}
	}

	public bool HasMissions
	{
		get { return missions != null && missions.Count > 0; }
	}

	/// <summary>
	/// The mission node the team stands on; the start node until the team moves.
	/// </summary>
	public Mission CurrentMission
	{
		get
		{
			if (currentMission == null && !string.IsNullOrEmpty(currentMissionId))
			{
				currentMission = Missions.FirstOrDefault(m => m.ID == currentMissionId);
			}
			if (currentMission == null)
			{
				currentMission = Missions.FirstOrDefault(m => m.MissionType == MissionType.Start);
			}
			return currentMission;
		}
		set
		{
			if (value != null && currentMission != null && value != currentMission)
			{
				value.Direction = (value.Position - currentMission.Position).normalized;
			}
			currentMission = value;
			currentMissionId = value != null ? value.ID : null;
		}
	}

	/// <summary>
	/// Columns and rows of the mission node grid.
	/// </summary>
	public Vector2 MapDimensions
	{
		get { return Asset != null ? Asset.NodeDimensions : new MapBuilder().MapSettings.Dimensions; }
	}

	private int nodeSpacing
	{
		get { return Asset != null ? Asset.NodeSpacing : new MapBuilder().MapSettings.Spacing; }
	}

	/// <summary>
	/// Price multiplier for what the team sells here (0: no change).
	/// </summary>
	public float SellMult
	{
		get { return Asset != null ? Asset.SellMult : 0f; }
	}

	/// <summary>
	/// Price multiplier for what the team buys here (0: no change).
	/// </summary>
	public float BuyMult
	{
		get { return Asset != null ? Asset.BuyMult : 0f; }
	}
	#endregion

	#region Paths
	/// <summary>
	/// The grid locations from the current mission node to the target, along the node connections.
	/// </summary>
	public IEnumerable<Vector2> GetPathTo(Mission target)
	{
		Mission from = CurrentMission;
		if (from == null || target == null)
		{
			return new List<Vector2>();
		}
		var pather = new ProcMapPath();
		pather.SetNodes(Missions);
		return pather.GetShortestPath(from.GridLocation, target.GridLocation);
	}
	#endregion

	#region IScreenNode
	public string NodeName { get { return ID; } }

	public string[] NodeConnections
	{
		get { return nodeConnections ?? new string[0]; }
		set { nodeConnections = value; }
	}

	public Vector2 Position
	{
		get { return position; }
		set { position = value; }
	}

	public Vector2 GridLocation
	{
		get { return gridLocation; }
		set { gridLocation = value; }
	}

	public Vector2 Direction
	{
		get { return direction; }
		set { direction = value; }
	}

	public bool Completed { get { return completed; } }

	public GameObject Object { get; set; }

	public void CompleteNode()
	{
		completed = true;
		GameEvents.Events.instance.Raise(new GameEvents.MapAreaCompletedEvent { MapArea = this });
	}

	/// <summary>
	/// Forget the missions built and the progress made, so that the area is built anew for the next objective.
	/// </summary>
	public void Reset()
	{
		completed = false;
		missions = null;
		currentMission = null;
		currentMissionId = null;
	}
	#endregion

	#region IScreenMap
	public IScreenNode StartNode
	{
		get { return Missions.FirstOrDefault(m => m.MissionType == MissionType.Start); }
	}

	public IScreenNode CurrentNode
	{
		get { return CurrentMission; }
		set { CurrentMission = value as Mission; }
	}

	public List<IScreenNode> Nodes
	{
		get { return Missions.Cast<IScreenNode>().ToList(); }
	}

	public Sprite Background
	{
		get { return Asset != null && Asset.Background != null ? Asset.Background : (zone != null ? zone.Background : null); }
	}
	#endregion

	#region IDisplay
	public string NameDisplay { get { return string.IsNullOrEmpty(Name) && Asset != null ? Asset.Name : Name; } }
	public string DescriptionDisplay { get { return Asset != null ? Asset.Description : ""; } }
	public string HelpDisplay { get { return ""; } }
	public Sprite IconDisplay { get { return Asset != null ? Asset.Icon : null; } }
	public Sprite IconLargeDisplay { get { return IconDisplay; } }
	public Color ColorDisplay { get { return Color.white; } }
	#endregion

	private void buildMissions()
	{
		var builder = new MissionsMapBuilder
		{
			MapArea = this,
			Zone = zone,
			Team = GameState.Team,
			GameMode = GameState.GameMode,
			Faction = Faction,
			MapAreaTypeAsset = Asset,
			Direction = direction,
			NodeDimensions = MapDimensions,
			NodeSpacing = nodeSpacing,
			IsTutorial = GameState.instance != null && GameState.instance.DoTutorial,
			Objective = objective
		};
		// an empty list while building, so that a mission asking for its area's missions finds no half-built map
		missions = new List<Mission>();
		missions = builder.Missions ?? missions;
	}

	public override string ToString()
	{
		return NameDisplay;
	}

	#region Serialization
	public void OnSerializing()
	{
	}

	public void OnDeserialized()
	{
		currentMission = null;
	}
	#endregion
}
