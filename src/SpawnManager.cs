/*
 * Places player characters, enemies, bosses, loot containers and room props into a level, mostly
 * at tagged spawn-point objects found inside a room's map. Character and loot positions go through
 * getNextInstantiationPoint, which rejects a spot if a character in the spawned list already
 * stands there or a short 2D raycast hits a non-spawnable layer, and then searches nearby. Many
 * methods retag a used point "Untagged" so that later spawns skip it. SpawnElements(Mission, Room)
 * first collects the map's walkable pathfinding nodes, fills the tagged points, then scatters
 * random cover, explosives and clutter over those nodes, and clears the list at the end. Awake
 * must run before Start, because Start parents the "Cover" container under the mission manager's
 * level parent.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Pathfinding;
using Tiled2Unity;
using FogSystem;
using GameEvents;

public class SpawnManager : MonoBehaviour {

    /// <summary>
    /// Unit steps tried in order right, down, left, up around a blocked position.
    /// </summary>
    static Vector3[] directions = { new Vector3(1, 0, 0), new Vector3(0, -1, 0), new Vector3(-1, 0, 0), new Vector3(0, 1, 0) };

    [SerializeField] float percentExtraCover = 0.15f;
    /// <summary>
    /// Fraction of walkable nodes that caps the number of scattered explosives, e.g. 200 nodes *
    /// 0.1 gives an upper bound of 20.
    /// </summary>
    [SerializeField] float percentExtraExplosive = 0.1f;
    /// <summary>
    /// Same kind of cap for scattered clutter, e.g. 200 nodes * 0.15 gives 30.
    /// </summary>
    [SerializeField] float percentExtraClutter = 0.15f;

    /// <summary>
    /// Container created in Start; it is the default parent for props, so prop spawns made before
    /// Start get no parent.
    /// </summary>
    Transform coverParent;
    
    bool isSingleUseSpawning;
    /// <summary>
    /// Null until setWalkableNodes fills it; getRandomSpawnPoint removes nodes from it as they are
    /// used.
    /// </summary>
    List<GraphNode> mapWalkableNodes;
    IMission missionManager;
    /// <summary>
    /// Characters this manager has placed; isSpawnPositionOpen checks it so two characters are not
    /// put on exactly the same position.
    /// </summary>
    List<Character> spawned;

    ArenaSpawnPoint playerSpawn;
    ArenaSpawnPoint bossSpawn;
    
    void Awake() {
        // FindGameObjectWithTag returns null when no object has the tag, so a scene without a
        // "Mission Manager" fails here with an exception.
        missionManager = GameObject.FindGameObjectWithTag ("Mission Manager").GetComponent<IMission> ();
        spawned = new List<Character> ();
    }
    
    void Start() {
        // Relies on missionManager, which Awake has already assigned.
        coverParent = new GameObject ().transform;
        coverParent.gameObject.name = "Cover";
        coverParent.SetParent (missionManager.LevelParent.transform);
    }
    
    public void SpawnPlayers (List<Character> charactersToSpawn, Vector3 spawnLocation) {
        foreach (Character character in charactersToSpawn) {
            // spawnLocation is overwritten each pass, so each character's search starts from where
            // the previous one landed; isCover false tests against the character non-spawnable
            // layers.
            spawnLocation = getNextInstantiationPoint (spawnLocation, false, 1f);
            ArenaManager.CreateCharacter (character, spawnLocation, ArenaManager.CharacterType.Player);
            
            spawned.Add (character);
            character.Initialize ();
        }
    }
    
    public void SpawnPlayers (Room room, List<Character> team, string tag = "Enemy Spawn Point") {
        SpawnPlayers (room.Map.gameObject, team, tag);
    }
    
    /// <summary>
    /// Hands out spawn points round-robin without retagging them, e.g. 5 characters and 2 points
    /// use points 0, 1, 0, 1, 0.
    /// </summary>
    public void SpawnPlayers (GameObject roomObject, List<Character> team, string tag = "Enemy Spawn Point") {
        List<GameObject> spawnPoints = roomObject.FindWithTag (tag).ToList ();
        // With no matching points it logs an error and spawns nobody.
        if (spawnPoints.Count == 0) {
            Debug.LogErrorFormat ("SpawnPlayers: no spawn points tagged {0} in {1} ", tag, roomObject.name);
            return;
        }
        
        int offset = 0;

        foreach (Character player in team) {
            Vector3 position = getNextInstantiationPoint (spawnPoints[offset].transform.position, false, 1f);
            ArenaManager.CreateCharacter (player, position, ArenaManager.CharacterType.Player);
            
            spawned.Add (player);
            player.Initialize ();
            
            offset++;
            if (offset >= spawnPoints.Count) {
                offset = 0;
            }
        }
    }

    /// <summary>
    /// Picks one random "Loot Spawn Point" in the room; if the room, its map or any such point is
    /// missing, nothing is spawned.
    /// </summary>
    public void SpawnLoot (Room room, Loot loot, bool onFreeSpace = true) {
        if (room != null && room.Map != null && room.Map.gameObject != null) {
            var spawnPoints = room.Map.gameObject.FindWithTag ("Loot Spawn Point");
            if (spawnPoints != null && spawnPoints.Length != 0) {
                GameObject randomSpawnPoint = spawnPoints.GetRandom ();
                SpawnLoot (loot, randomSpawnPoint);
            }
        }
    }

    public void SpawnLoot (Loot loot, Vector3 spawnLocation, bool onFreeSpace = true) {
        // The log line reads the first reward, so a Loot with no rewards throws here before
        // anything is created.
        Debug.LogFormat ("spawn loot {0} at {1}", loot.Rewards.First ().ToString (), spawnLocation);
        if (onFreeSpace) {
            spawnLocation = getNextInstantiationPoint (spawnLocation, false, 1f);
        }

        GameObject containerPrefab = Instantiate (loot.Prefab, spawnLocation, Quaternion.identity);
        if (containerPrefab != null) {
            // SendMessage hands the Loot to every component on the new container that has a
            // SetLoot method.
            containerPrefab.SendMessage ("SetLoot", loot);
        }
        Events.instance.Raise (new DropLootEvent () { Loot = loot });
    }

    public void SpawnLoot (Loot loot, GameObject spawnPoint, bool onFreeSpace = true) {
        Vector3 spawnLocation = spawnPoint.transform.position;
        SpawnLoot (loot, spawnLocation, onFreeSpace);
        
        // Retagged after spawning so the same point is not chosen for loot again.
        spawnPoint.tag = "Untagged";
    }

    public void SpawnLoot (MissionReward reward, Vector3 spawnLocation, GameObject containerPrefab, bool onFreeSpace = true) {
        Debug.LogFormat ("spawn loot {0} at {1} in {2}", reward.NameDisplay, spawnLocation, containerPrefab.name);
        // Wraps a single reward in a new Loot that uses the given container prefab, then takes the
        // Loot path above.
        Loot loot = new Loot () { 
            Prefab = containerPrefab 
        };
        loot.AddReward (reward);
        SpawnLoot (loot, spawnLocation, onFreeSpace);
    }

    public void SpawnLoot (MissionReward reward, GameObject spawnPoint, GameObject containerPrefab, bool onFreeSpace = true) {
        Vector3 spawnLocation = spawnPoint.transform.position;
        SpawnLoot (reward, spawnLocation, containerPrefab, onFreeSpace);

        spawnPoint.tag = "Untagged";
    }

    /// <summary>
    /// Places the character as a companion rather than a loot container, and does not add it to the
    /// spawned list.
    /// </summary>
    public void SpawnLoot (Character character, Vector3 spawnLocation) {
        ArenaManager.CreateCharacter (character, spawnLocation, ArenaManager.CharacterType.Companion);        
        character.Initialize ();
    }    

    /// <summary>
    /// Groups the enemies into equal stacks over randomly chosen points, e.g. 7 assets and 3 points
    /// give stackSize ceil(7/3) = 3 and stacks of 3, 3 and 1. With no points the loop never runs
    /// and an empty list comes back.
    /// </summary>
    public List<Character> SpawnEnemies (Room room, List<CharacterAsset> enemyAssets, string tag = "Enemy Spawn Point") {
        
        List<GameObject> spawnPoints = room.Map.gameObject.FindWithTag (tag).ToList ();
        var enemies = new List<Character>();

        int skipCount = 0;        
        int stackSize = Mathf.CeilToInt ((float)enemyAssets.Count / (float)spawnPoints.Count);        
        while (enemyAssets.Count > 0 && spawnPoints.Count > 0) {
            var chunk = enemyAssets.PopChunk (stackSize);
            
            // Removes the chosen point from the local list, so no two stacks share a point.
            GameObject point = spawnPoints.Pop (spawnPoints.GetRandom ());
            Vector3 pos = point.transform.position;
            foreach (var asset in chunk) {
                // Each enemy of a stack searches outward from the previous one's position.
                pos = getNextInstantiationPoint (pos, false, 1f);

                Character enemy = SpawnCharacter (asset, pos, ArenaManager.CharacterType.Enemy);
                enemies.Add (enemy);
            }
            point.tag = "Untagged";

            skipCount++;
            // Hard stop after 26 iterations even if assets remain.
            if (skipCount > 25) {
                break;
            }
        }
        
        return enemies;
    }

    /// <summary>
    /// The first enemy is placed exactly at spawnLocation without a check; each later one searches
    /// from the previous position using the cover layers, the default for isCover.
    /// </summary>
    public List<Character> SpawnEnemies (List<CharacterAsset> enemyAssets, Vector3 spawnLocation) {        
        var enemies = new List<Character>();
        
        foreach (var asset in enemyAssets) {
            var enemy = SpawnEnemy (asset, spawnLocation);
            enemies.Add (enemy);
            
            spawnLocation = getNextInstantiationPoint (spawnLocation);
        }
        
        return enemies;     
    }

    public Character SpawnEnemy (CharacterAsset enemyAsset, Vector3 spawnLocation, bool isBoss = false) {
        Character enemy = SpawnCharacter (enemyAsset, spawnLocation, ArenaManager.CharacterType.Enemy);
        enemy.IsBoss = isBoss;
        
        return enemy;
    }
    
    /// <summary>
    /// Takes a random "Enemy Spawn Point", builds the boss from the asset, optionally swaps in the
    /// given item, and sets the boss flags before ResetHealth.
    /// </summary>
    public Character SpawnBoss (CharacterAsset enemyAsset, Room room, EquipmentAsset itemAsset = null, bool boostHealth = false) {
        List<GameObject> spawnPoints = room.Map.gameObject.FindWithTag ("Enemy Spawn Point").ToList ();
        
        GameObject spawnPoint = spawnPoints.Pop (spawnPoints.GetRandom ());
        var boss = CharacterUtils.GetEnemyCharacter (enemyAsset);
        if (itemAsset != null) {
            boss.ReplaceItem (Utils.CreateEquipmentInstance (itemAsset, CharacterBody.GenderType.None));
        }
        
        boss.IsBoss = true;
        if (boostHealth) {
            boss.GetsBossHealthBoost = true;
        }
        boss.ResetHealth ();
        
        var avatar = ArenaManager.CreateCharacter (boss, spawnPoint.transform.position, ArenaManager.CharacterType.Enemy);
        // Marks the boss avatar as fog-clipped when it has an IFogClipped component, as
        // SpawnCharacter does for enemies.
        var fogClipped = avatar.GetComponent<IFogClipped> ();
        if (fogClipped != null) {
            fogClipped.IsClipped = true;
        }
        // Registers the boss as a one-member pod for this room.
        ArenaManager.AddPod (new List<Character> { boss }, room);

        spawnPoint.tag = "Untagged";
        
        // Announces the boss to cutscenes under the Boss team.
        Events.instance.Raise (new RegisterCutsceneCharactersEvent () { Characters = new List<Character> (new Character[] { boss } ), Team = Cutscene.Team.Boss });
        return boss;
    }
    
    public Character SpawnCharacter (CharacterAsset enemyAsset, Vector3 spawnLocation, ArenaManager.CharacterType type) {
        // Every type is built through GetEnemyCharacter, whatever type is passed.
        Character character = CharacterUtils.GetEnemyCharacter (enemyAsset);
        GameObject avatar = ArenaManager.CreateCharacter (character, spawnLocation, type);
        spawned.Add (character);
        
        // Only enemies are set to be clipped by the fog.
        if (type == ArenaManager.CharacterType.Enemy) {
            var fogClipped = avatar.GetComponent<IFogClipped> ();
            if (fogClipped != null) {
                fogClipped.IsClipped = true;
            }
        }
        
        return character;
    }

    public GameObject SpawnElement (GameObject prefab, Vector3 position) {
        GameObject instance = Instantiate (prefab, position, Quaternion.identity);
        // Spawned elements are grouped under the "Cover" container.
        instance.transform.SetParent (coverParent);
        return instance;
    }

    /// <summary>
    /// Collects walkable grid nodes under the map whose position has no 2D collider along +z, as
    /// candidate scatter spots.
    /// </summary>
    void setWalkableNodes (TiledMap map) {
        mapWalkableNodes = new List<GraphNode> ();

        Vector3 walkableBounds = new Vector3 (map.NumTilesWide, map.NumTilesHigh, 0);
        // The map transform sits at the top-left corner, so the centre lies half a width right and
        // half a height down, e.g. a 20x10 map at (0,0) gives centre (10,-5) and bounds x 0..20, y
        // -10..0.
        Vector3 mapOrigin = map.transform.position + new Vector3 (map.NumTilesWide / 2f, -map.NumTilesHigh / 2f, 0);
            
        Bounds availableBounds = new Bounds (mapOrigin, walkableBounds);
        var nodes = AstarPath.active.astarData.gridGraph.GetNodesInArea (availableBounds);
        foreach (GraphNode node in nodes) {
            if (node.Walkable && Physics2D.Raycast ((Vector3)node.position, Vector3.forward).collider == null) {
                mapWalkableNodes.Add (node);
            }
        }
    }
    
    /// <summary>
    /// Spawns one random prefab at every point carrying the tag.
    /// </summary>
    public List<GameObject> SpawnElements (Room room, GameObject[] prefabs, string tag) {
        GameObject[] spawnPoints = room.Map.gameObject.FindWithTag (tag);
        return spawnElements (spawnPoints, prefabs, () => { return true; }).ToList ();
    }
    
    /// <summary>
    /// Order matters: walkable nodes are gathered first, set pieces are placed and their own child
    /// points filled, then the map's tagged points, then the random scatter, which needs the nodes.
    /// </summary>
    public void SpawnElements (Mission mission, Room room) {
        TiledMap map = room.Map;
        IRoomElements elements = mission;
        Room.Type roomType = room.RoomType;
        
        GameObject spawnObj = Utils.FindOrCreate (room.Map.transform, "Spawns");
        
        setWalkableNodes (map);
        
        if (elements != null && elements.GetSetPiecePrefabs (roomType) != null) {
            GameObject[] spawnPoints = map.gameObject.FindWithTag ("Setpiece Spawn");
            GameObject[] prefabs = elements.GetSetPiecePrefabs (roomType);
            // Each spawned set piece is searched for its own tagged points, so props nested in set
            // pieces get filled too.
            foreach (GameObject obj in spawnElements (spawnPoints, prefabs, () => { return true; }, spawnObj.transform)) {
                SpawnElements (elements, roomType, obj, spawnObj.transform);
            }
        }
        
        SpawnElements (elements, roomType, map.gameObject, spawnObj.transform);
        
        // Scatter counts are derived from the walkable node count; cover uses the room's
        // CoverPercent instead of a serialized field.
        if (mapWalkableNodes.Count > 0) {
            if (elements.GetCoverPrefabs (roomType).Length > 0) {
                spawnElements (map, elements.GetCoverPrefabs (roomType), null, getRandomNumberToSpawn (mapWalkableNodes.Count, room.CoverPercent));
            }
            if (elements.GetExplosivePrefabs (roomType).Length > 0) {
                spawnElements (map, elements.GetExplosivePrefabs (roomType), null, getRandomNumberToSpawn (mapWalkableNodes.Count, percentExtraExplosive));       
            }
            if (elements.GetClutterPrefabs (roomType).Length > 0) {
                spawnElements (map, elements.GetClutterPrefabs (roomType), null, getRandomNumberToSpawn (mapWalkableNodes.Count, percentExtraClutter));
            }
        }
        
        // Emptied so nodes from this room are not used for the next one.
        mapWalkableNodes.Clear ();
    }
    
    /// <summary>
    /// Fills each kind of tagged point under obj with a random prefab of the matching kind.
    /// </summary>
    public void SpawnElements (IRoomElements elements, Room.Type roomType, GameObject obj, Transform parent = null) {
        spawnElements (obj.FindWithTag ("Cover Spawn"), elements.GetCoverPrefabs (roomType), () => { return true; }, parent);
        spawnElements (obj.FindWithTag ("Accent Spawn"), elements.GetClutterPrefabs (roomType), () => { return true; }, parent);
        spawnElements (obj.FindWithTag ("Wall Light Spawn Point"), elements.GetWallLightingPrefabs (roomType), () => { return true; }, parent);
        // Ceiling and floor lights appear at each point only when the roll exceeds 0.25, i.e.
        // about three times in four.
        spawnElements (obj.FindWithTag ("Ceiling Light Spawn Point"), elements.GetCeilingLightingPrefabs (roomType), () => { return Random.Range (0f, 1f) > 0.25f; }, parent);
        spawnElements (obj.FindWithTag ("Light Spawn Point"), elements.GetFloorLightingPrefabs (roomType), () => { return Random.Range (0f, 1f) > 0.25f; }, parent);
        spawnElements (obj.FindWithTag ("Window Spawn Point"), elements.GetWindowPrefabs (roomType), () => { return true; }, parent);
        spawnElements (obj.FindWithTag ("Window Large Spawn Point"), elements.GetWindowLargePrefabs (roomType), () => { return true; }, parent);
        spawnElements (obj.FindWithTag ("Door Spawn Point"), elements.GetDoorPrefabs (roomType), () => { return true; }, parent);
        spawnElements (obj.FindWithTag ("Door Vert Spawn Point"), elements.GetDoorVertPrefabs (roomType), () => { return true; }, parent);
        spawnElements (obj.FindWithTag ("Setpiece Large Spawn"), elements.GetElements (RoomElementsAsset.Type.SetPieceLarge, roomType), () => { return true; }, parent);
    }

    /// <summary>
    /// Goes through the TiledMap overload, so the set piece is parented to the "Cover" container.
    /// </summary>
    public void SpawnSetPiece (Room room, GameObject prefab) {
        SpawnSetPiece (room.Map, prefab);
    }
    
    /// <summary>
    /// Same as the map overload but parents the set piece to the given transform.
    /// </summary>
    public void SpawnSetPiece (Room room, GameObject prefab, Transform parent) {
        var setpieces = room.Map.gameObject.FindWithTag ("Setpiece Spawn");
        spawnElements (setpieces, new GameObject[] { prefab }, () => { return true; }, parent);
    }
    
    public void SpawnSetPiece (TiledMap map, GameObject prefab) {
        var setpieces = map.gameObject.FindWithTag ("Setpiece Spawn");
        spawnElements (setpieces, new GameObject[] { prefab }, () => { return true; });
    }

    /// <summary>
    /// Spawns the prefab at this single point and untags it.
    /// </summary>
    public void SpawnSetPiece (GameObject prefab, GameObject spawnPoint) {
        GameObject[] setpiece = {spawnPoint};
        spawnElements (setpiece, new GameObject[] { prefab }, () => { return true; });
    }

    public GameObject SpawnMissionObject (GameObject prefab, Room room, string spawnTag) {
        // Uses one random "Setpiece Spawn" point, not the spawnTag argument.
        var spawnedObjects = spawnElements (new GameObject[] { Utils.GetRandom (room.Map.gameObject.FindWithTag ("Setpiece Spawn")) }, new GameObject[] { prefab }, () => { return true; });
        foreach (var obj in spawnedObjects) {
            var activatable = obj.GetComponent<IActivateable> ();
            // Objects that can be activated are linked to this room.
            if (activatable != null) {
                ArenaManager.AddActivationRoom (activatable, room);
            }
        }

        // Null when nothing was spawned.
        return spawnedObjects.FirstOrDefault ();
    }

    /// <summary>
    /// Picks a count between 75% of the cap and the cap, e.g. 200 nodes at 0.1 give max 20 and
    /// Random.Range(15, 20), so 15..19 since the integer overload excludes the upper bound; it
    /// returns 1 when max is 1.
    /// </summary>
    int getRandomNumberToSpawn (int walkableNodes, float percent) {
        int max = Mathf.CeilToInt (walkableNodes * percent);
        return Random.Range (Mathf.Max (1, Mathf.CeilToInt (max * 0.75f)), max);
    }

    /// <summary>
    /// Evaluates shouldSpawn once per point, places a random prefab exactly at the point's
    /// position, and returns what was created; empty prefabs or points yield an empty array.
    /// </summary>
    GameObject[] spawnElements (GameObject[] spawnPoints, GameObject[] prefabs, System.Func<bool> shouldSpawn, Transform parent = null) {
        if (parent == null) {
            parent = coverParent;
        }
        
        var spawned = new List<GameObject> ();
        if (prefabs.Length > 0 && spawnPoints.Length > 0) {
            foreach (GameObject point in spawnPoints) {
                if (shouldSpawn ()) {
                    GameObject element = Instantiate (prefabs.GetRandom (), getNextInstantiationPoint (point), Quaternion.identity);
                    element.transform.SetParent (parent);
                
                    // setting tag to untagged so we dont spawn characters here
                    point.tag = "Untagged"; 
                    spawned.Add (element);
                }
            }
        }
        
        return spawned.ToArray ();
    }
    
    /// <summary>
    /// Tries to place min props on random walkable nodes; stops once min succeed, the nodes run
    /// out, or after 151 attempts, and each attempt uses up a node even when blocked.
    /// </summary>
    void spawnElements (TiledMap map, GameObject[] prefabs, GameObject[] formations, int min) {

        int count = 0;
        int i = 0;
        while (i < min) {
            Vector3? spawnPoint = getRandomSpawnPoint (map);
            if (!spawnPoint.HasValue) {
                break;
            }

            int prefabIndex = Random.Range (0, prefabs.Length);
            GameObject prefab = prefabs[prefabIndex];
            var instance = instantiate (prefab, spawnPoint.Value);
            if (instance != null) {
                i++;
            }

            count++;
            if (count > 150) {
                break;
            }
        }
    }

    GameObject instantiate (GameObject prefab, Vector3 location) {
        GameObject instance = null;

        float radius = 0.5f;
        // Clearance radius is half the larger side of the prefab's first child BoxCollider2D, else
        // 0.5, e.g. a 2x1 box gives 1.
        BoxCollider2D boxCollider = prefab.GetComponentInChildren<BoxCollider2D> ();
        if (boxCollider != null) {
            radius = Mathf.Max (boxCollider.size.x, boxCollider.size.y) / 2;
        }

        // The check circle is 0.1 smaller than the radius, so props may sit slightly closer than
        // their boxes.
        var collider = Physics2D.OverlapCircle (location, radius - 0.1f, Layers.GetCoverNonSpawnableLayers ());
        if (collider == null) {
            instance = Instantiate (prefab, location, Quaternion.identity);
            instance.transform.SetParent (coverParent);
        } else {
            Debug.Log (string.Format ("could not spawn {0} at {1} with radius {2}", prefab.name, location, radius));
        }

        // Null when the spot was blocked, which the caller counts as a failed attempt.
        return instance;
    }
    
    /// <summary>
    /// Returns the point's position as is, with no occupancy check.
    /// </summary>
    public Vector3 getNextInstantiationPoint (GameObject spawnPoint) {
        return spawnPoint.transform.position;
    }

    /// <summary>
    /// Returns spawnPoint itself if it is open; otherwise tries the four directions at distance,
    /// adding a diagonal shift of (offset, offset) each round, e.g. from (5,5) with offset 1 the
    /// first try is (7,6). Twenty failed tries, i.e. offsets 0 to 4, end the search and the
    /// original point is returned even though blocked.
    /// </summary>
    public Vector3 getNextInstantiationPoint (Vector3 spawnPoint, bool isCover = true, float distance = 1f) {
        if (!isSpawnPositionOpen (spawnPoint, isCover)) {
            Vector3 position = spawnPoint;
            int fail = 0;
            
            int offset = 0;
            while (!isSpawnPositionOpen (position, isCover) && fail < 20) {
                foreach (var dir in directions) {
                    position = spawnPoint + dir * distance + new Vector3 (offset, offset, 0);
                    if (isSpawnPositionOpen (position, isCover)) {
                        return position;
                    } else {
                        fail++;
                    }
                }
                offset++;
            }
        }
        return spawnPoint;
    }

    bool isSpawnPositionOpen (Vector3 spawnPoint, bool isCover = true) {
        // Vector3 equality in Unity tolerates only tiny differences, so only characters at
        // practically the same spot block it.
        if (spawned != null && (spawned.Where (s => s.Position == spawnPoint ).Any ())) {
            return false;
        }
        
        // Casts a ray of length 1 along +z against the cover or the character non-spawnable
        // layers, depending on isCover.
        return Physics2D.Raycast (spawnPoint, Vector3.forward, 1f, isCover ? Layers.GetCoverNonSpawnableLayers () : Layers.GetCharacterNonSpawnableLayers ()).collider == null;
    }

    Vector3? getRandomSpawnPoint (TiledMap map) {
        if (mapWalkableNodes.Count > 0) {
            GraphNode node = mapWalkableNodes.GetRandom ();
            // Removed so the same node is never handed out twice; null once the list is empty.
            mapWalkableNodes.Remove (node);
            return (Vector3)node.position;
        }
        return null;
    }
    
    /// <summary>
    /// Copies the mission manager's spawn bounds into a new Bounds from their min and max.
    /// </summary>
    Bounds getCreationBounds () {
        return new Bounds () {
            min = missionManager.SpawnBounds.min,
            max = missionManager.SpawnBounds.max
        };
    }
    
}
