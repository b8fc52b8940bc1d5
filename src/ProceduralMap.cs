/*
 * Builds a grid-based room layout for a mission scenario and gives every cell a role. Initialize
 * repeatedly runs setUpMap, which does five things in turn. It sums the rooms the scenario needs
 * and picks a size preset. It lays out parallel corridors of grid cells. It places typed rooms
 * (entry, exit, boss, goal, loot, nodes, enemies) by rules relative to rooms already placed, fills
 * the rest as General, and trims dead-end General rooms. An attempt is kept only when ProcMapPath
 * finds a path from the entry to every cell; otherwise the state is cleared and rebuilt. After
 * setup, public queries look up rooms by type, grid position or world position.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ProceduralMap
{
	/// <summary>
	/// Number of cells along one corridor, copied from the chosen size preset; it also bounds each
	/// corridor's positions to 0 through MaxCorridorSize - 1.
	/// </summary>
	public int MaxCorridorSize;
	/// <summary>
	/// Room count of the chosen preset, which createMap tries to reach; it can be below RoomsNeeded
	/// when no preset is large enough.
	/// </summary>
	public int TotalRooms;
	/// <summary>
	/// Sum built by setRoomsNeeded with +=, so resetMap must zero it before each new attempt;
	/// trimExcessRooms never shrinks the map below it.
	/// </summary>
	public int RoomsNeeded;

	public bool IsFinal;
	public Scenario Scenario;
	public enum RoomLocation { None, Random, Edge, Between, Farthest, Closest, Entry, Exit, EntryExit }
	private List<Map> _mapOptions = null;
	private enum MapSize { None, Small, Medium, Large, XL }
	private enum Proximity { Near, Far, Middle }

	enum CorridorType { Main, Connecting, Extra }
	enum Orientation { Horizontal, Vertical }
	/// <summary>
	/// Decides which axis a corridor index maps to; see getRoomPosition.
	/// </summary>
	Orientation orientation;
	/// <summary>
	/// Laid-out cell positions before any room type is given; a set, so adding a position twice has
	/// no effect.
	/// </summary>
	HashSet<Vector2> rooms;
	/// <summary>
	/// Cell position to assigned room, with null marking a cell still free for placement.
	/// </summary>
	Dictionary<Vector2, Room> roomGrid;
	/// <summary>
	/// Path graph over the grid keys, rebuilt by each createMap call and used for path placement,
	/// trimming and validation.
	/// </summary>
	ProcMapPath mapGraph;

	/// <summary>
	/// One size preset; its corridor length is drawn once from MinCorridorSize to MaxCorridorSize
	/// inclusive and then kept.
	/// </summary>
	class Map
	{
		public int TotalRooms;
		public int MinCorridorSize;
		public int MaxCorridorSize;
		int? corridorSize;
		/// <summary>
		/// Lazily picks and caches the corridor length. For Min 2 and Max 4, Enumerable.Range(2, 3)
		/// yields 2, 3, 4. Because the presets are cached in _mapOptions, retries within one
		/// ProceduralMap reuse the same length for a given preset.
		/// </summary>
		public int CorrdorSize => corridorSize == null ? (corridorSize = Utils.GetRandom(Enumerable.Range(MinCorridorSize, MaxCorridorSize - MinCorridorSize + 1))).Value : corridorSize.Value;
		public MapSize MapSize;
	}

	/// <summary>
	/// Copies only the scenario and the final-mission flag; Initialize must be called afterwards to
	/// build the map.
	/// </summary>
	public static ProceduralMap New(Mission mission)
	{
		return new ProceduralMap()
		{
			Scenario = mission.Scenario,
			IsFinal = mission.IsFinalMission,
		};
	}

	/// <summary>
	/// With no scenario the method returns at once and roomGrid stays null.
	/// </summary>
	public void Initialize()
	{
		if (Scenario == null)
		{
			return;
		}

		// The loop allows up to 11 attempts, for count 0 through 10.
		int max_attempts = 10;
		int count = 0;
		while (count <= max_attempts)
		{
			setUpMap();
			if (isMapValid())
			{
				break;
			}
			// Clears the accumulated room count and both layouts so the next setUpMap starts from
			// scratch; createMap builds a layout only when these are null, so without this it
			// would reuse the old one.
			resetMap();
			count++;
		}
		// Reached only when every attempt fails, and since resetMap ran last, rooms and roomGrid
		// are null at this point.
		if (count > max_attempts)
		{
			Debug.LogError("infinite loop");
		}
	}

	/// <summary>
	/// Order matters: the room count picks the preset, the preset sizes the layout, the layout's
	/// free cells receive types, and trimming needs typed General rooms and the path graph.
	/// </summary>
	void setUpMap()
	{
		setRoomsNeeded();
		setMapSize();
		createMap();
		setRoomTypes();
		trimExcessRooms();
	}

	void resetMap()
	{
		RoomsNeeded = 0;
		roomGrid = null;
		rooms = null;
	}

	/// <summary>
	/// Valid only if the entry room, or the EntryExit room through GetRoom's fallback, reaches
	/// every other grid cell; an empty path or a lookup failure inside the path search marks the
	/// map invalid and ends the scan.
	/// </summary>
	bool isMapValid()
	{
		var is_valid = true;
		var start_room = GetRoom(Room.Type.Entry);
		foreach (var kvp in roomGrid)
		{
			// The start cell itself is skipped, since no path to itself is needed.
			if (Utils.Approximately(start_room.MapCoordinate.Value, kvp.Key) == false)
			{
				try
				{
					if (mapGraph.GetShortestPath(start_room.MapCoordinate.Value, kvp.Key).Count == 0)
					{
						Debug.LogWarningFormat("No path between {0} and {1}", start_room.MapCoordinate.Value, kvp.Key);
						is_valid = false;
						break;
					}
				}
				catch (System.NullReferenceException)
				{
					Debug.LogWarningFormat("NullReferenceException for path between {0} and {1}", start_room.MapCoordinate.Value, kvp.Key);
					is_valid = false;
					break;
				}
				catch (System.Collections.Generic.KeyNotFoundException)
				{
					Debug.LogWarningFormat("KeyNotFoundException for path between {0} and {1}", start_room.MapCoordinate.Value, kvp.Key);
					is_valid = false;
					break;
				}
			}
		}
		return is_valid;
	}

	/// <summary>
	/// Largest x and largest y among the grid keys, each plus one; keys reaching (2, 3) give (3,
	/// 4). As with LINQ Max, an empty grid throws.
	/// </summary>
	public Vector2 RoomGridSize => new Vector2((roomGrid.Keys.Select(v => v.x).Max()) + 1, roomGrid.Keys.Select(v => v.y).Max() + 1);

	/// <summary>
	/// Size presets, built once per instance; TotalRooms runs from 4 to 10, and setMapSize chooses
	/// among them by RoomsNeeded.
	/// </summary>
	List<Map> mapOptions {
		get {
			if (_mapOptions == null)
			{
				_mapOptions = new List<Map>();
				_mapOptions.Add(new Map { MapSize = MapSize.Small, MinCorridorSize = 2, MaxCorridorSize = 2, TotalRooms = 4 });
				_mapOptions.Add(new Map { MapSize = MapSize.Small, MinCorridorSize = 2, MaxCorridorSize = 3, TotalRooms = 4 });
				_mapOptions.Add(new Map { MapSize = MapSize.Small, MinCorridorSize = 2, MaxCorridorSize = 3, TotalRooms = 5 });
				_mapOptions.Add(new Map { MapSize = MapSize.Small, MinCorridorSize = 2, MaxCorridorSize = 3, TotalRooms = 6 });
				_mapOptions.Add(new Map { MapSize = MapSize.Medium, MinCorridorSize = 2, MaxCorridorSize = 3, TotalRooms = 6 });
				_mapOptions.Add(new Map { MapSize = MapSize.Medium, MinCorridorSize = 2, MaxCorridorSize = 3, TotalRooms = 7 });
				_mapOptions.Add(new Map { MapSize = MapSize.Medium, MinCorridorSize = 2, MaxCorridorSize = 4, TotalRooms = 8 });
				_mapOptions.Add(new Map { MapSize = MapSize.Medium, MinCorridorSize = 2, MaxCorridorSize = 4, TotalRooms = 9 });
				_mapOptions.Add(new Map { MapSize = MapSize.Large, MinCorridorSize = 3, MaxCorridorSize = 5, TotalRooms = 10 });
			}
			return _mapOptions;
		}
	}

	int? _maxEnemyRoomCount = null;
	/// <summary>
	/// Cached after the first read: 1 for Easy difficulty, 2 for any other, plus 1 for a final
	/// mission. It reads Scenario, so it needs Scenario set first.
	/// </summary>
	public int MaxEnemyRoomCount {
		get
		{
			if (_maxEnemyRoomCount == null)
			{
				_maxEnemyRoomCount = 0;
				switch (Scenario.Difficulty)
				{
					case Mission.Difficulty.Easy:
						_maxEnemyRoomCount += 1;
						break;
					default:
						_maxEnemyRoomCount += 2;
						break;
				}
				if (IsFinal)
				{
					_maxEnemyRoomCount += 1;
				}
			}
			return _maxEnemyRoomCount.Value;
		}
	}

	/// <summary>
	/// Zero when enemies spawn near nodes; otherwise the enemy budget minus the unlock and boss
	/// rooms. A non-Easy, non-final boss scenario with an unlock room gives 2 - 1 - 1 = 0.
	/// </summary>
	int enemyRoomCount {
		get {
			var count = 0;
			if (Scenario.EnemySpawnPattern != Scenario.SpawnPattern.NearNodes)
			{
				count = MaxEnemyRoomCount;
				count -= unlockRoomCount;
				count -= bossRoomCount;
			}
			return count;
		}
	}

	/// <summary>
	/// One more when the scenario names a loot location than when it is None, matching the extra
	/// primary loot room setRoomTypes can place beside the always-created Loot room.
	/// </summary>
	int lootRoomCount {
		get {
			switch (Scenario.LootRoomLocation)
			{
				case RoomLocation.None: return 1;
				default: return 2;
			}
		}
	}

	/// <summary>
	/// Two or three when both goal and node prefabs exist, since the clamp keeps (int)Difficulty -
	/// 1 within 2 to 3; zero otherwise, even if only the node prefab is set, and setRoomTypes then
	/// places no nodes.
	/// </summary>
	int nodeRoomCount {
		get {
			if (Scenario.GoalPrefab != null && Scenario.NodePrefab != null)
			{
				return Mathf.Clamp((int)Scenario.Difficulty - 1, 2, 3);
			}
			return 0;
		}
	}

	/// <summary>
	/// One unlock room only when an unlock prefab exists and the scenario has turrets, is locked or
	/// is a boss fight.
	/// </summary>
	int unlockRoomCount {
		get {
			if (Scenario.UnlockPrefab != null)
			{
				if (Scenario.HasTurrets || Scenario.IsLocked || Scenario.IsBoss)
				{
					return 1;
				}
			}
			return 0;
		}
	}

	int bossRoomCount {
		get {
			if (Scenario.IsBoss)
			{
				return 1;
			}
			return 0;
		}
	}

	/// <summary>
	/// Integer division runs before rounding: TotalRooms 5 gives 5 / 3 = 1, and TotalRooms 9 gives
	/// 3, capped at 2. It sets how many candidates GetFarthestLocation and GetClosestLocation
	/// choose from.
	/// </summary>
	int takeLastCount => Mathf.Min(2, Mathf.RoundToInt(TotalRooms / 3));

	/// <summary>
	/// Rooms placed in an unlinked connecting corridor: 1 for corridor length 2, otherwise length
	/// minus 2 but at least 2, so 3 gives 2 and 5 gives 3.
	/// </summary>
	int connectingRoomCount {
		get {
			if (MaxCorridorSize == 2)
			{
				return 1;
			}
			return Mathf.Max(2, MaxCorridorSize - 2);
		}
	}

	/// <summary>
	/// Rooms yields assigned rooms only, and availableRooms yields the keys of free cells; both are
	/// re-evaluated on each enumeration, so they follow the grid as placement proceeds.
	/// </summary>
	public IEnumerable<Room> Rooms => roomGrid.Where(r => r.Value != null).Select(r => r.Value);
	IEnumerable<Vector2> availableRooms => roomGrid.Where(r => r.Value == null).Select(r => r.Key);

	/// <summary>
	/// Picks a random Boss room. For a final mission with none, it falls back in order to primary
	/// loot, cell, sub, node and enemy rooms, stopping at the first type that yields a room.
	/// </summary>
	public Room GetBossRoom()
	{
		var room = Rooms.Where(r => r.RoomType == Room.Type.Boss).GetRandom();
		if (IsFinal)
		{
			if (room == null)
			{
				room = Rooms.Where(r => r.RoomType == Room.Type.LootPrimary).GetRandom();
			}
			if (room == null)
			{
				room = Rooms.Where(r => r.RoomType == Room.Type.Cell).GetRandom();
			}
			if (room == null)
			{
				room = Rooms.Where(r => r.RoomType == Room.Type.Sub).GetRandom();
			}
			if (room == null)
			{
				room = Rooms.Where(r => r.RoomType == Room.Type.Node).GetRandom();
			}
			if (room == null)
			{
				room = Rooms.Where(r => r.RoomType == Room.Type.Enemy).GetRandom();
			}
		}
		return room;
	}

	/// <summary>
	/// Random room of the type. Entry and Exit fall back to the first EntryExit room, so with a
	/// shared room both return the same one; LootPrimary falls back to a random Loot room.
	/// </summary>
	public Room GetRoom(Room.Type type)
	{
		var room = Rooms.Where(r => r.RoomType == type).GetRandom();
		if (room == null)
		{
			switch (type)
			{
				case Room.Type.Exit:
				case Room.Type.Entry:
					room = Rooms.Where(r => r.RoomType == Room.Type.EntryExit).FirstOrDefault();
					break;
			}
		}

		if (room == null)
		{
			switch (type)
			{
				case Room.Type.LootPrimary:
					room = Rooms.Where(r => r.RoomType == Room.Type.Loot).GetRandom();
					break;
			}
		}

		return room;
	}

	public Room GetRoom(Vector2 location)
	{
		return LocationExists(location) ? roomGrid[location] : null;
	}

	/// <summary>
	/// Loot also matches LootPrimary rooms, and an empty result for Entry or Exit is replaced by
	/// the EntryExit rooms; the result is a lazy query over the grid.
	/// </summary>
	public IEnumerable<Room> GetRooms(Room.Type type)
	{
		IEnumerable<Room> rooms = null;
		if (type == Room.Type.Loot)
		{
			rooms = Rooms.Where(r => r.RoomType == Room.Type.Loot || r.RoomType == Room.Type.LootPrimary);
		}
		else
		{
			rooms = Rooms.Where(r => r.RoomType == type);
		}

		if (rooms.Count() == 0)
		{
			switch (type)
			{
				case Room.Type.Entry:
				case Room.Type.Exit:
					rooms = Rooms.Where(r => r.RoomType == Room.Type.EntryExit);
					break;
			}
		}

		return rooms;
	}

	public IEnumerable<Room> GetRoomsNotOfType(Room.Type type)
	{
		return Rooms.Where(r => r.RoomType != type);
	}

	/// <summary>
	/// Reads MapCenterWorld from every grid value, so it relies on each remaining cell holding a
	/// room, as the General fill in setRoomTypes arranges.
	/// </summary>
	public Room GetClosestRoomToWorldPosition(Vector3 position)
	{
		return roomGrid.Values.OrderBy(r => (r.MapCenterWorld - position).sqrMagnitude).FirstOrDefault();
	}

	public bool LocationExists(Vector2 location)
	{
		return roomGrid.ContainsKey(location);
	}

	/// <summary>
	/// Sorts free cells by squared distance from the location and picks at random among the last
	/// takeLastCount, which are the farthest; with no free cells it falls back to
	/// GetRandomLocation.
	/// </summary>
	Vector2 GetFarthestLocation(Vector2 location)
	{
		var locations = availableRooms.OrderBy(l => (l - location).sqrMagnitude).TakeLast(takeLastCount);
		if (locations.Count() == 0)
		{
			return GetRandomLocation();
		}
		return locations.GetRandom();
	}

	Vector2 GetClosestLocation(Vector2 location)
	{
		// Keeps only free cells one step away along exactly one axis; for (1, 1) these are (0, 1),
		// (2, 1), (1, 0) and (1, 2). All of them are at squared distance 1, so one of up to
		// takeLastCount of them is picked, and with none free any free cell is used.
		var locations = availableRooms.Where(r => (Mathf.Abs(r.x - location.x).Equals(1) && Mathf.Abs(r.y - location.y).Equals(0))
			|| (Mathf.Abs(r.y - location.y).Equals(1) && Mathf.Abs(r.x - location.x).Equals(0)))
			.OrderByDescending(l => (l - location).sqrMagnitude).TakeLast(takeLastCount);
		if (locations.Count() == 0)
		{
			return GetRandomLocation();
		}
		return locations.GetRandom();
	}

	/// <summary>
	/// Midpoint by Lerp, then a free neighbour of it. For (0, 0) and (2, 0) the midpoint (1, 0) is
	/// a grid cell; for (0, 0) and (3, 0) it is (1.5, 0), which has no integer neighbour under the
	/// exact tests, so a random free cell is returned.
	/// </summary>
	Vector2 GetBetweenLocation(Vector2 locationA, Vector2 locationB)
	{
		var locationC = Vector2.Lerp(locationA, locationB, 0.5f);
		return GetClosestLocation(locationC);
	}

	/// <summary>
	/// Logs when no cell is free but still calls GetRandom on the empty set.
	/// </summary>
	Vector2 GetRandomLocation()
	{
		if (availableRooms.Count() == 0)
		{
			Debug.LogError("no rooms available");
		}
		return availableRooms.GetRandom();
	}

	public bool IsLocationAvailable(Vector2 location)
	{
		return roomGrid.ContainsKey(location) && roomGrid[location] == null;
	}

	/// <summary>
	/// True when either coordinate is 0 or equals the largest value of that coordinate among the
	/// grid keys.
	/// </summary>
	public bool IsEdgeLocation(Vector2 location)
	{
		var max_x = roomGrid.Keys.Select(l => l.x).Max();
		var max_y = roomGrid.Keys.Select(l => l.y).Max();
		if (location.x.Equals(0) || location.y.Equals(0))
		{
			return true;
		}
		if (location.x.Equals(max_x) || location.y.Equals(max_y))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Chooses a random free edge cell, with an extra coordinate test chosen by whether the grid is
	/// wider than tall, taller than wide, or square.
	/// </summary>
	public Vector2 GetEdgeLocation()
	{
		if (RoomGridSize.x > RoomGridSize.y)
		{
			return availableRooms.Where(r => (r.x.Equals(0) || r.x.Equals(RoomGridSize.x + 1)) && IsEdgeLocation(r)).GetRandom();
		}
		else if (RoomGridSize.x < RoomGridSize.y)
		{
			return availableRooms.Where(r => (r.y.Equals(0) || r.x.Equals(RoomGridSize.y + 1)) && IsEdgeLocation(r)).GetRandom();
		}
		return availableRooms.Where(r => IsEdgeLocation(r)).GetRandom();
	}

	/// <summary>
	/// GetRoom returns null for a position not in the grid, so such positions count as unassigned.
	/// </summary>
	bool isRoomAssigned(Vector2 location)
	{
		return GetRoom(location) != null;
	}

	/// <summary>
	/// Later rooms are placed relative to earlier ones. Entry and exit come first, then boss, goal,
	/// and a cell, sub or primary loot room relative to the entry. Nodes, unlock, one random Loot
	/// room and enemies follow. Every remaining free cell then becomes General, since the count
	/// passed is the number of free cells.
	/// </summary>
	void setRoomTypes()
	{
		// When the entry location is neither Random nor Entry, separate rooms are made, the exit
		// first so the entry can be placed relative to it; otherwise one EntryExit room serves
		// both.
		if (Scenario.EntryRoomLocation != RoomLocation.Random && Scenario.EntryRoomLocation != RoomLocation.Entry)
		{
			createRoom(Room.Type.Exit, Scenario.ExitRoomLocation);
			createRoom(Room.Type.Entry, Scenario.EntryRoomLocation, GetRoom(Room.Type.Exit));
		}
		else
		{
			createRoom(Room.Type.EntryExit, RoomLocation.Random);
		}
		// boss
		if (Scenario.IsBoss)
		{
			// The boss goes to one of the cells farthest from the entry.
			createRoom(Room.Type.Boss, RoomLocation.Farthest, GetRoom(Room.Type.Entry));
		}
		// goal
		if (Scenario.GoalPrefab != null)
		{
			createRoom(Room.Type.Goal, Scenario.GoalSpawnPattern);
		}
		// loot and sub
		if (Scenario.IsHostage)
		{
			// Hostage scenarios place a cell instead of primary loot, at the loot location
			// relative to the entry.
			createRoom(Room.Type.Cell, Scenario.LootRoomLocation, GetRoom(Room.Type.Entry));
		}
		else if (Scenario.EncounterOutcome == MissionEncounter.Outcome.FindSub)
		{
			createRoom(Room.Type.Sub, RoomLocation.Farthest, GetRoom(Room.Type.Entry));
		}
		else if (Scenario.LootRoomLocation != RoomLocation.None)
		{
			createRoom(Room.Type.LootPrimary, Scenario.LootRoomLocation, GetRoom(Room.Type.Entry));
		}
		// node
		if (Scenario.NodePrefab != null && nodeRoomCount > 0)
		{
			createRooms(Room.Type.Node, Scenario.NodeSpawnPattern, nodeRoomCount);
		}
		// unlock
		if (Scenario.UnlockPrefab != null && unlockRoomCount > 0)
		{
			createRoom(Room.Type.Unlock, Scenario.UnlockSpawnPattern);
		}
		// loot
		createRoom(Room.Type.Loot, RoomLocation.Random);
		// enemy
		if (Scenario.EnemySpawnPattern != Scenario.SpawnPattern.None && Scenario.EnemySpawnPattern != Scenario.SpawnPattern.NearNodes)
		{
			createRooms(Room.Type.Enemy, Scenario.EnemySpawnPattern, enemyRoomCount);
		}
		// fill empty
		createRooms(Room.Type.General, Scenario.SpawnPattern.Random, availableRooms.Count());
	}

	/// <summary>
	/// Far patterns and most Near patterns walk paths between placed rooms, while NearEntry and the
	/// default place one room at a time until count rooms of the type exist or no cell is free.
	/// Counts include rooms of the type already placed.
	/// </summary>
	void createRooms(Room.Type type, Scenario.SpawnPattern pattern, int count)
	{
		switch (pattern)
		{
			case Scenario.SpawnPattern.FarLoot:
				createRoomsOnPath(type, Room.Type.LootPrimary, pattern, count);
				break;
			case Scenario.SpawnPattern.FarCell:
				createRoomsOnPath(type, Room.Type.Cell, pattern, count);
				break;
			case Scenario.SpawnPattern.FarBoss:
				createRoomsOnPath(type, Room.Type.Boss, pattern, count);
				break;
			case Scenario.SpawnPattern.FarEntry:
				createRoomsOnPath(type, Room.Type.Entry, pattern, count);
				break;
			case Scenario.SpawnPattern.NearEntry:
				while (GetRooms(type).Count() < count && availableRooms.Count() > 0)
				{
					createRoom(type, pattern);
				}
				break;
			case Scenario.SpawnPattern.NearExit:
				// Both calls return the same room only when the shared EntryExit room stands in
				// for both, so rooms then go next to it instead.
				if (GetRoom(Room.Type.Entry) == GetRoom(Room.Type.Exit))
				{
					createRooms(type, Scenario.SpawnPattern.NearEntry, count);
				}
				else
				{
					createRoomsOnPath(type, Room.Type.Entry, pattern, count);
				}
				break;
			case Scenario.SpawnPattern.NearLoot:
			case Scenario.SpawnPattern.NearGoal:
			case Scenario.SpawnPattern.NearNodes:
			case Scenario.SpawnPattern.NearCell:
			case Scenario.SpawnPattern.NearBoss:
			case Scenario.SpawnPattern.NearUnlock:
			case Scenario.SpawnPattern.NearSub:
				createRoomsOnPath(type, Room.Type.Entry, pattern, count);
				break;
			default:
				while (GetRooms(type).Count() < count && availableRooms.Count() > 0)
				{
					createRoom(type, pattern);
				}
				if (GetRooms(type).Count() < count)
				{
					Debug.LogWarningFormat("unable to generate {0} {1} rooms", count, type);
				}
				break;
		}

		// Tops up any shortfall with random placement while free cells remain; the Random pattern
		// reaches the default branch, which stops once the count is met or cells run out.
		if (count > GetRooms(type).Count() && availableRooms.Count() > 0)
		{
			createRooms(type, Scenario.SpawnPattern.Random, count);
		}
	}

	/// <summary>
	/// BetweenGoalLoot walks from the goal room; every other pattern walks from the entry.
	/// </summary>
	void createRoomsOnPath(Room.Type type, Scenario.SpawnPattern pattern, int count)
	{
		if (pattern == Scenario.SpawnPattern.BetweenGoalLoot)
		{
			createRoomsOnPath(type, Room.Type.Goal, pattern, count);
		}
		else
		{
			createRoomsOnPath(type, Room.Type.Entry, pattern, count);
		}
	}

	/// <summary>
	/// Takes the origin room and, by pattern, the end rooms and which part of each shortest path to
	/// fill: Near takes cells with Pop, Far with Shift, Middle from the path's middle. Each end
	/// room gets up to maxPerPath new rooms, and any shortfall afterwards goes to random placement.
	/// </summary>
	void createRoomsOnPath(Room.Type type, Room.Type originType, Scenario.SpawnPattern pattern, int count)
	{
		var origin = GetRoom(originType);
		var proximity = Proximity.Near;
		var endPoints = new List<Room>();
		switch (pattern)
		{
			case Scenario.SpawnPattern.BetweenEntryBoss:
				endPoints.AddRange(GetRooms(Room.Type.Boss));
				proximity = Proximity.Middle;
				break;
			case Scenario.SpawnPattern.BetweenEntryLoot:
				endPoints.AddRange(GetRooms(Room.Type.LootPrimary));
				proximity = Proximity.Middle;
				break;
			case Scenario.SpawnPattern.BetweenEntryCell:
				endPoints.AddRange(GetRooms(Room.Type.Cell));
				proximity = Proximity.Middle;
				break;
			case Scenario.SpawnPattern.BetweenGoalLoot:
				endPoints.AddRange(GetRooms(Room.Type.LootPrimary));
				proximity = Proximity.Middle;
				break;
			case Scenario.SpawnPattern.FarLoot:
				endPoints.AddRange(GetRooms(Room.Type.LootPrimary));
				endPoints.AddRange(GetRooms(Room.Type.Loot));
				proximity = Proximity.Far;
				break;
			case Scenario.SpawnPattern.FarCell:
				endPoints.AddRange(GetRooms(Room.Type.Cell));
				proximity = Proximity.Far;
				break;
			case Scenario.SpawnPattern.FarBoss:
				endPoints.AddRange(GetRooms(Room.Type.Boss));
				proximity = Proximity.Far;
				break;
			case Scenario.SpawnPattern.FarEntry:
				endPoints.AddRange(GetRooms(Room.Type.Entry));
				proximity = Proximity.Far;
				break;
			case Scenario.SpawnPattern.NearExit:
				endPoints.AddRange(GetRooms(Room.Type.Exit));
				break;
			case Scenario.SpawnPattern.NearGoal:
				endPoints.AddRange(GetRooms(Room.Type.Goal));
				break;
			case Scenario.SpawnPattern.NearNodes:
				endPoints.AddRange(GetRooms(Room.Type.Node));
				break;
			case Scenario.SpawnPattern.NearLoot:
				endPoints.AddRange(GetRooms(Room.Type.Loot));
				break;
			case Scenario.SpawnPattern.NearCell:
				endPoints.AddRange(GetRooms(Room.Type.Cell));
				break;
			case Scenario.SpawnPattern.NearBoss:
				endPoints.AddRange(GetRooms(Room.Type.Boss));
				break;
			case Scenario.SpawnPattern.NearUnlock:
				endPoints.AddRange(GetRooms(Room.Type.Unlock));
				break;
			case Scenario.SpawnPattern.NearSub:
				endPoints.AddRange(GetRooms(Room.Type.Sub));
				break;
		}
		try
		{
			if (endPoints.Count() > 0)
			{
				// count / endPoints.Count() is integer division before rounding, so 3 rooms over 2
				// end rooms gives 1 per path, and 1 room over 2 end rooms gives 0; the random
				// fallback at the end covers the rest.
				var maxPerPath = Mathf.RoundToInt(count / endPoints.Count());
				foreach (var location in endPoints)
				{
					// The counter restarts for each end room, so the later test against count
					// compares one path's total only.
					var totalRoomsCreated = 0;
					var path = mapGraph.GetShortestPath(origin.MapCoordinate.Value, location.MapCoordinate.Value);
					// Cells that already hold a room are taken off the path without counting; the
					// loop ends when the quota is met, the path is empty or no cell is free.
					while (totalRoomsCreated < maxPerPath)
					{
						if (path.Count() == 0 || availableRooms.Count() == 0)
						{
							break;
						}
						Vector2? nextLocation = null;
						switch (proximity)
						{
							case Proximity.Near:
								nextLocation = path.Pop();
								break;
							case Proximity.Far:
								nextLocation = path.Shift();
								break;
							default:
								Debug.LogFormat("get middle of path {2} assigned {3} index {1} with {0} nodes", path.Count, Mathf.Max(0, Mathf.CeilToInt(path.Count / 2f) - 1), path[Mathf.Max(0, Mathf.CeilToInt(path.Count / 2f) - 1)], isRoomAssigned(path[Mathf.Max(0, Mathf.CeilToInt(path.Count / 2f) - 1)]));
								// Index ceil(n / 2) - 1, floored at 0: a 5-cell path gives index
								// 2, and a 4-cell path gives 1.
								nextLocation = path.PopAt(Mathf.Max(0, Mathf.CeilToInt(path.Count / 2f) - 1));
								break;
						}
						if (nextLocation != null && isRoomAssigned(nextLocation.Value) == false)
						{
							createRoom(type, nextLocation.Value);
							totalRoomsCreated++;
						}
					}
					// Stops visiting further end rooms once this path alone reached count or the
					// grid is full.
					if (totalRoomsCreated >= count || availableRooms.Count() == 0)
					{
						break;
					}
				}
			}
		}
		catch (System.Collections.Generic.KeyNotFoundException)
		{
			// The error is logged, and the shortfall check below still runs.
			Debug.LogWarningFormat("KeyNotFoundException for type {0}, origin {1} pattern {2} count {3}", type, origin, pattern, count);
		}
		// Tops up with random placement when the typed count is still short.
		if (GetRooms(type).Count() < count)
		{
			createRooms(type, Scenario.SpawnPattern.Random, count);
		}
	}

	/// <summary>
	/// Turns a spawn pattern into one placement. Near patterns go next to the named room and Far
	/// patterns to the farthest cells from it. Between patterns walk a path for one room, and any
	/// other pattern, such as Random or NearNodes, goes to a random free cell.
	/// </summary>
	void createRoom(Room.Type type, Scenario.SpawnPattern pattern)
	{
		switch (pattern)
		{
			case Scenario.SpawnPattern.NearEntry:
				createRoom(type, RoomLocation.Closest, GetRoom(Room.Type.Entry));
				break;
			case Scenario.SpawnPattern.NearExit:
				createRoom(type, RoomLocation.Closest, GetRoom(Room.Type.Exit));
				break;
			case Scenario.SpawnPattern.NearGoal:
				createRoom(type, RoomLocation.Closest, GetRoom(Room.Type.Goal));
				break;
			case Scenario.SpawnPattern.FarLoot:
				createRoom(type, RoomLocation.Farthest, GetRoom(Room.Type.LootPrimary));
				break;
			case Scenario.SpawnPattern.NearLoot:
				createRoom(type, RoomLocation.Closest, GetRoom(Room.Type.Loot));
				break;
			case Scenario.SpawnPattern.NearCell:
				createRoom(type, RoomLocation.Closest, GetRoom(Room.Type.Cell));
				break;
			case Scenario.SpawnPattern.FarCell:
				createRoom(type, RoomLocation.Farthest, GetRoom(Room.Type.Cell));
				break;
			case Scenario.SpawnPattern.NearSub:
				createRoom(type, RoomLocation.Closest, GetRoom(Room.Type.Sub));
				break;
			case Scenario.SpawnPattern.FarBoss:
				createRoom(type, RoomLocation.Farthest, GetRoom(Room.Type.Boss));
				break;
			case Scenario.SpawnPattern.FarEntry:
				createRoom(type, RoomLocation.Farthest, GetRoom(Room.Type.Entry));
				break;
			case Scenario.SpawnPattern.BetweenEntryBoss:
			case Scenario.SpawnPattern.BetweenEntryLoot:
			case Scenario.SpawnPattern.BetweenGoalLoot:
			case Scenario.SpawnPattern.BetweenEntryCell:
				createRoomsOnPath(type, pattern, 1);
				break;
			case Scenario.SpawnPattern.NearBoss:
				createRoom(type, RoomLocation.Closest, GetRoom(Room.Type.Boss));
				break;
			case Scenario.SpawnPattern.NearUnlock:
				createRoom(type, RoomLocation.Closest, GetRoom(Room.Type.Unlock));
				break;
			default:
				createRoom(type, RoomLocation.Random);
				break;
		}
	}

	/// <summary>
	/// Logs and places nothing when the anchor room is absent.
	/// </summary>
	void createRoom(Room.Type type, RoomLocation location, Room room)
	{
		if (room == null)
		{
			Debug.LogErrorFormat("relative room not available for {0} at {1}", type, location);
			return;
		}
		createRoom(type, location, room.MapCoordinate);
	}

	void createRoom(Room.Type type, RoomLocation location, Room roomA, Room roomB)
	{
		if (roomA == null || roomB == null)
		{
			Debug.LogErrorFormat("relative room not available for {0}", type);
			return;
		}
		createRoom(type, location, roomA.MapCoordinate, roomB.MapCoordinate);
	}

	/// <summary>
	/// Between needs both anchors, and Farthest or Closest need the first. When an anchor is absent
	/// these fall through to a random free cell, as do None, Random, Entry, Exit and EntryExit.
	/// </summary>
	void createRoom(Room.Type type, RoomLocation location, Vector2? locationA = null, Vector2? locationB = null)
	{
		if (location == RoomLocation.Between && locationA.HasValue && locationB.HasValue)
		{
			createRoom(type, GetBetweenLocation(locationA.Value, locationB.Value));
		}
		else if (location == RoomLocation.Farthest && locationA.HasValue)
		{
			createRoom(type, GetFarthestLocation(locationA.Value));
		}
		else if (location == RoomLocation.Closest && locationA.HasValue)
		{
			createRoom(type, GetClosestLocation(locationA.Value));
		}
		else if (location == RoomLocation.Edge)
		{
			createRoom(type, GetEdgeLocation());
		}
		else
		{
			createRoom(type, GetRandomLocation());
		}
	}

	/// <summary>
	/// Rounds to the nearest integer cell so keys match the grid built in createMap, and assigns
	/// only when that cell exists and is free; otherwise nothing is placed and the new Room is
	/// dropped. MapCoordinate is set to the rounded key so later lookups by coordinate hit the
	/// dictionary.
	/// </summary>
	void createRoom(Room.Type type, Vector2 location)
	{
		var room = new Room
		{
			RoomType = type,
		};
		var roomRounded = new Vector2(Mathf.Round(location.x), Mathf.Round(location.y));
		if (roomGrid.ContainsKey(roomRounded) && roomGrid[roomRounded] == null)
		{
			roomGrid[roomRounded] = room;
			room.MapCoordinate = roomRounded;
		}
	}

	/// <summary>
	/// Prefers presets whose TotalRooms equals RoomsNeeded, then those with one room more, picking
	/// at random among matches. Otherwise it takes the smallest-size preset that fits, or the
	/// largest when none does. RoomsNeeded 6 picks between the two 6-room presets, 2 gives the
	/// first 4-room preset, and 11 gives the 10-room one.
	/// </summary>
	void setMapSize()
	{
		var mapOptionsFilter = mapOptions.Where(o => o.TotalRooms == RoomsNeeded);
		if (mapOptionsFilter.Count() == 0)
		{
			mapOptionsFilter = mapOptions.Where(o => o.TotalRooms >= RoomsNeeded && o.TotalRooms <= RoomsNeeded + 1);
		}
		if (mapOptionsFilter.Count() == 0)
		{
			mapOptionsFilter = mapOptions.Where(o => o.TotalRooms == RoomsNeeded + 1);
		}
		if (mapOptionsFilter.Count() == 0)
		{
			mapOptionsFilter = mapOptions.Where(o => o.TotalRooms >= RoomsNeeded && o.TotalRooms <= RoomsNeeded + 1);
		}
		Map mapOption = null;
		if (mapOptionsFilter.Count() == 0)
		{
			mapOption = mapOptions.Where(o => o.TotalRooms >= RoomsNeeded).OrderBy(o => o.MapSize).FirstOrDefault() ?? mapOptions.OrderBy(o => o.TotalRooms).Last();
		}
		else
		{
			mapOption = mapOptionsFilter.GetRandom();
		}

		// Reading CorrdorSize here fixes the preset's corridor length on its first use.
		MaxCorridorSize = mapOption.CorrdorSize;
		TotalRooms = mapOption.TotalRooms;
	}

	IEnumerable<MapSize> getMapSizes()
	{
		return ((MapSize[])System.Enum.GetValues(typeof(MapSize))).Where(m => m != MapSize.None);
	}

	/// <summary>
	/// Upper bound for the random corridor count: 3 when more than 6 rooms are needed, else 2;
	/// createMap may add up to two corridors beyond it.
	/// </summary>
	int maxCorridorCount => RoomsNeeded > 6 ? 3 : 2;

	/// <summary>
	/// Runs in three stages: pick a corridor count and fill some corridors fully as main lines,
	/// partly fill the connecting corridors, then add single cells until TotalRooms is reached.
	/// Each layout is built only when null, and the path graph is always rebuilt from the grid
	/// keys.
	/// </summary>
	void createMap()
	{
		if (rooms == null)
		{
			rooms = new HashSet<Vector2>();

			// set up corridors
			var avgRoomsPerCorridor = Mathf.RoundToInt(TotalRooms / MaxCorridorSize * 1f);
			// avgRoomsPerCorridor uses integer division before the float multiply, so it is a
			// whole number. With TotalRooms 10 and corridor length 3 it is 3, Random.Range(1, 2)
			// adds 1 for 4, the clamp gives 3, and since 3 × 3 = 9 is under 10 one corridor is
			// added, for 4.
			var numTotalCorridors = Mathf.Clamp(avgRoomsPerCorridor + Random.Range(1, avgRoomsPerCorridor - 1), 2, maxCorridorCount);
			if (numTotalCorridors * MaxCorridorSize < TotalRooms)
			{
				numTotalCorridors++;
			}
			if (numTotalCorridors * MaxCorridorSize < TotalRooms)
			{
				numTotalCorridors++;
			}
			orientation = ((Orientation[])System.Enum.GetValues(typeof(Orientation))).GetRandom();
			// avgRoomsPerCorridor also serves as the number of main corridors; the rest become
			// connecting ones.
			var corridors = getCorridors(numTotalCorridors, avgRoomsPerCorridor);
			foreach (var m in corridors.Where(c => c.Value == CorridorType.Main).Select(kvp => kvp.Key))
			{
				// Main corridors get every position from 0 to MaxCorridorSize - 1.
				for (int i = 0; i < MaxCorridorSize; i++)
				{
					rooms.Add(getRoomPosition(m, i));
				}
			}
			// set up connecting corridors
			int last_connection = -1;
			foreach (var c in corridors.Where(c => c.Value == CorridorType.Connecting).Select(kvp => kvp.Key).OrderBy(k => k))
			{
				// While TotalRooms is not yet reached, a connecting corridor right after another
				// connecting one copies that corridor's positions so the cells line up across the
				// two; otherwise it gets connectingRoomCount random positions.
				if (rooms.Count < TotalRooms && last_connection >= 0 && last_connection + 1 == c)
				{
					addConnectingRooms(c, last_connection);
				}
				else
				{
					addRandomConnectingRooms(c, connectingRoomCount);
				}
				last_connection = c;
			}

			if (rooms.Count < TotalRooms)
			{
				// One extra cell per missing room, each in a random corridor not yet full; asking
				// for the corridor's current count plus one adds exactly one free position.
				for (int i = 0, missing = TotalRooms - rooms.Count; i < missing; i++)
				{
					var corridor = corridors.Where(c => getRoomsInCorridor(c.Key).Count() < MaxCorridorSize).Select(kvp => kvp.Key).GetRandom();
					addRandomConnectingRooms(corridor, getRoomsInCorridor(corridor).Count() + 1);
				}
			}
		}
		// Keys are rounded to integer coordinates, and every value starts null, marking all cells
		// free.
		if (roomGrid == null)
		{
			roomGrid = new Dictionary<Vector2, Room>();
			foreach (var room in rooms)
			{
				roomGrid.Add(new Vector2(Mathf.Round(room.x), Mathf.Round(room.y)), null);
			}
		}
		mapGraph = new ProcMapPath();
		mapGraph.SetNodes(roomGrid.Keys);
	}

	/// <summary>
	/// Removes General rooms with exactly one connection in the graph, stopping once the room count
	/// would drop to RoomsNeeded; with 10 rooms and RoomsNeeded 8, at most two go. Removals are
	/// collected first because changing roomGrid while the lazy query enumerates it would throw.
	/// </summary>
	void trimExcessRooms()
	{
		var generalRooms = GetRooms(Room.Type.General);
		var toRemove = new List<Room>();
		foreach (var generalRoom in generalRooms)
		{
			var connectionCount = mapGraph.GetConnectionCount(generalRoom);
			if (rooms.Count - toRemove.Count() <= RoomsNeeded)
			{
				break;
			}
			if (connectionCount == 1)
			{
				toRemove.Add(generalRoom);
			}
		}
		foreach (var room in toRemove)
		{
			if (room.MapCoordinate.HasValue)
			{
				rooms.Remove(room.MapCoordinate.Value);
			}
			if (room.MapCoordinate.HasValue && roomGrid.ContainsKey(room.MapCoordinate.Value))
			{
				roomGrid.Remove(room.MapCoordinate.Value);
			}
		}
	}

	/// <summary>
	/// Adds random free positions to the corridor until it holds connectorsToAdd rooms, each pass
	/// adding a new cell; it warns and stops when no free position is left.
	/// </summary>
	void addRandomConnectingRooms(int corridor_index, int connectorsToAdd)
	{
		var altsAvailable = getAvailableAltsInCorridor(corridor_index);
		while (getRoomsInCorridor(corridor_index).Count() < connectorsToAdd)
		{
			if (altsAvailable.Count == 0)
			{
				Debug.LogWarningFormat("not enough alt positions in {0}", corridor_index);
				break;
			}
			var alt = altsAvailable.PopRandom();
			var position = getRoomPosition(corridor_index, alt);
			rooms.Add(position);
		}
	}

	/// <summary>
	/// Copies the occupied positions of the neighbouring corridor into this one.
	/// </summary>
	void addConnectingRooms(int corridor_index, int connecting_corridor)
	{
		var alts = getAltsInCorridor(connecting_corridor);
		foreach (var alt in alts)
		{
			rooms.Add(getRoomPosition(corridor_index, alt));
		}
	}

	/// <summary>
	/// Adds to RoomsNeeded rather than assigning, so it depends on resetMap zeroing it. A random
	/// entry (1), a boss (2), an unlock prefab with the boss (1), loot location None (1) and
	/// non-Easy, non-final enemies of 2 - 1 - 1 = 0 give 5.
	/// </summary>
	void setRoomsNeeded()
	{
		if (Scenario.EntryRoomLocation != RoomLocation.Random && Scenario.EntryRoomLocation != RoomLocation.Entry)
		{
			RoomsNeeded += 2; // create entry room and exit room
		}
		else
		{
			RoomsNeeded += 1; // create entryexit
		}
		if (Scenario.IsBoss)
		{
			RoomsNeeded += 2; // create a boss spawn, create a boss room
		}
		else if (IsFinal || Scenario.EncounterOutcome == MissionEncounter.Outcome.Trap)
		{
			RoomsNeeded += 1; // create a boss spawn
		}
		if (Scenario.GoalPrefab != null)
		{
			RoomsNeeded += 1; // create a goal
		}
		if (Scenario.NodePrefab != null)
		{
			RoomsNeeded += nodeRoomCount;
		}
		if (Scenario.UnlockPrefab != null)
		{
			RoomsNeeded += unlockRoomCount;
		}
		RoomsNeeded += lootRoomCount;
		if (Scenario.EncounterOutcome == MissionEncounter.Outcome.FindSub)
		{
			RoomsNeeded += 1; // create a sub room
		}
		RoomsNeeded += enemyRoomCount;
		Debug.LogFormat("rooms needed {0} node rooms {1} enemy rooms {2} loot {3}", RoomsNeeded, nodeRoomCount, enemyRoomCount, lootRoomCount);
	}

	/// <summary>
	/// Places numMainCorridors main corridors at random indices from 0 to numTotalCorridors - 1 and
	/// marks every remaining index as connecting.
	/// </summary>
	Dictionary<int, CorridorType> getCorridors(int numTotalCorridors, int numMainCorridors)
	{
		var open_positions = Enumerable.Range(0, numTotalCorridors).ToList();
		var corridors = new Dictionary<int, CorridorType>();
		while (corridors.Count < numMainCorridors)
		{
			var position = open_positions.PopRandom();
			corridors.Add(position, CorridorType.Main);
		}
		foreach (var position in open_positions)
		{
			corridors.Add(position, CorridorType.Connecting);
		}
		return corridors;
	}

	/// <summary>
	/// A corridor is the set of cells whose x (vertical) or y (horizontal) equals its index.
	/// </summary>
	IEnumerable<Vector2> getRoomsInCorridor(int position)
	{
		if (orientation == Orientation.Vertical)
		{
			return rooms.Where(r => r.x.Equals((float)position));
		}
		return rooms.Where(r => r.y.Equals((float)position));
	}

	/// <summary>
	/// Positions from 0 to MaxCorridorSize - 1 that the corridor does not use yet.
	/// </summary>
	List<int> getAvailableAltsInCorridor(int position)
	{
		return Enumerable.Range(0, MaxCorridorSize).Except(getAltsInCorridor(position)).ToList();
	}

	/// <summary>
	/// The position along the corridor of each of its cells, as whole numbers.
	/// </summary>
	List<int> getAltsInCorridor(int position)
	{
		if (orientation == Orientation.Vertical)
		{
			return getRoomsInCorridor(position).Select(r => Mathf.RoundToInt(r.y)).ToList();
		}
		return getRoomsInCorridor(position).Select(r => Mathf.RoundToInt(r.x)).ToList();
	}

	/// <summary>
	/// Maps a corridor index and position to a cell: vertical puts the index in x, so corridor 1
	/// position 2 is (1, 2), while horizontal gives (2, 1).
	/// </summary>
	Vector2 getRoomPosition(int position, int alt)
	{
		if (orientation == Orientation.Vertical)
		{
			return new Vector2(position, alt);
		}
		return new Vector2(alt, position);
	}

}
