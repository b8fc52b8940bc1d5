/*
 * Builds a procedural map on a button click and draws it as a grid of room prefabs. Start clears
 * both containers and adds one button wired to loadScenarioMap. That method reseeds Random from
 * the clock, fills in defaults for an unset difficulty or mission type, builds a Scenario and
 * Mission and initialises the map, then adds one cell per grid position. getPrefab finds a child
 * of mapPrefabParent named after each room type and caches it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ProceduralMapTest : MonoBehaviour {

    [SerializeField]
    int seed;
    [SerializeField]
    Transform buttonParent;
    [SerializeField]
    GridLayoutGroup mapGrid;
    [SerializeField]
    GameObject buttonPrefab;

    [SerializeField]
    Transform mapPrefabParent;

    [SerializeField]
    Mission.Difficulty difficulty;

    [SerializeField]
    MissionType missionType;

    [SerializeField]
    MissionEncounter.Outcome outcome;

    [SerializeField]
    MissionAsset missionAsset;

    [SerializeField]
    bool isTrapped;

    Dictionary<Room.Type, GameObject> mapPrefabs;

    void Start() {

        mapGrid.transform.ClearChildren();
        buttonParent.ClearChildren();

        var buttonGO = UIUtils.InstantiatePrefab(buttonPrefab, buttonParent);
        var button = buttonGO.GetComponent<ButtonUI>();

        button.OnClick = loadScenarioMap;
    }

    void loadScenarioMap() {

        mapGrid.transform.ClearChildren();

        // Ticks is a 64-bit count cast to int, keeping only its low 32 bits. The inspector seed is
        // overwritten on each click, so each run gets a new layout.
        seed = (int)System.DateTime.UtcNow.Ticks;
        UnityEngine.Random.InitState(seed);

        // The defaults are written back into the inspector fields, so they persist for later
        // clicks.
        if (difficulty == Mission.Difficulty.None) {
            difficulty = Mission.Difficulty.Hard;
        }

        if (missionType == MissionType.None) {
            missionType = MissionType.ArmorLoot;
        }


        var scenario = new Scenario {
            EncounterOutcome = outcome,
            Difficulty = difficulty,
            MissionType = missionType,
            HasTurrets = isTrapped
        };

        var m = new MissionBuilder {
            Difficulty = difficulty,
            MissionType = missionType,
            Asset = missionAsset,
        }.Mission;

        m.Scenario = scenario;

        var nextMap = ProceduralMap.New(m);
        nextMap.IsFinal = missionType == MissionType.Final;

        nextMap.Initialize();

        var rows = Mathf.RoundToInt(nextMap.RoomGridSize.x);
        var cols = Mathf.RoundToInt(nextMap.RoomGridSize.y);

        int colIndex = 0;
        int rowIndex = 0;

        Debug.LogFormat("loadScenarioMap for {0} size ({1}, {2})", outcome, rows, cols);

        // RoomGridSize.x sets both the constraint count and the inner loop length, so each pass of
        // the outer loop adds one line of x cells; for example, a 3 by 2 map adds two passes of
        // three cells.
        mapGrid.constraintCount = rows;
        for (rowIndex = 0; rowIndex < cols; rowIndex++) {
            for (colIndex = 0; colIndex < rows; colIndex++) {
                var room = nextMap.GetRoom(new Vector2(colIndex, rowIndex));

                // An empty grid position becomes Room.Type.None, so a child named None is needed
                // to draw it.
                var roomType = room != null ? room.RoomType : Room.Type.None;

                var mapCell = UIUtils.InstantiatePrefab(getPrefab(roomType), mapGrid.transform);
            }
        }

    }

    GameObject getPrefab(Room.Type room) {

        // The cache is created on first use. A missing prefab is logged and null is returned
        // without caching, so the lookup is tried again on the next call.
        if (mapPrefabs == null) {
            mapPrefabs = new Dictionary<Room.Type, GameObject>();
        }

        if (!mapPrefabs.ContainsKey(room)) {
            var roomTransform = mapPrefabParent.FindRectTransform(room.ToString());

            if (roomTransform != null) {
                mapPrefabs.Add(room, roomTransform.gameObject);
            } else {
                Debug.LogErrorFormat("Unable to find prefab for {0}", room);
                return null;
            }
        }

        return mapPrefabs[room];
    }
}
