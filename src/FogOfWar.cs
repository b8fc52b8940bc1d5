/*
 * Fog of war for the player team is cleared by casting lines from each living player character,
 * and from nearby corner nodes, to a circle of edge tiles. Visible-layer cells are cleared along
 * each line until a wall or obstruction stops it. The map is then applied and every registered
 * IFogClipped object is marked clipped or unclipped. A full clear runs on door opens (after 0.1
 * s), on player deaths, on ClearFogEvents, and when a mover reaches a waypoint that onMoveTo
 * picked along a player path. Clears run one at a time, guarded by isClearRunning. The ray work
 * yields at the end of the frame whenever a batch goes over a millisecond budget. Enabling also
 * turns on the FOG_OF_WAR_ON shader keyword.
 */
using FogSystem;
using Pathfinding;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class FogOfWar : MonoBehaviour {

    enum VisibilityState {
        Unknown = 0,
        Obstructed = 1,
        Visible = 2,
    }

    /// <summary>
    /// Sent to shaders as the x and y of _FogBrightness when the component is enabled.
    /// </summary>
    public float Unexplored;
    public float Explored;
    [SerializeField]
    GameObject debugClearPrefab;
    GameObject debugParent;

    Map _map;
    Camera fogCamera;

    Stopwatch batchTimer;
    /// <summary>
    /// Each batch gets 6 ms, or 8 ms when another clear request arrived while one was running.
    /// </summary>
    double maxBatchMs => 6 + (shouldCompleteAsap ? 2 : 0);
    List<BoardNode> linecastHits;

    Collider2D[] overlapPointHits;

    HashSet<IFogClipped> clippedObjects;
    int wallMask;
    int ceilingMask;
    int doorMask;

    /// <summary>
    /// Last recorded position per character, used by hasMoved.
    /// </summary>
    Dictionary<Character, Vector3> lastTargetLocation;
    bool hasDoorOpened;

    LootContainer[] loot;

    bool canDraw;
    HashSet<Vector3> clearFogWaypoints;
    bool isClearRunning;
    bool shouldCompleteAsap;
    bool isClippedUpdating;

    List<IFogClipped> clippedTempObjs;
    bool clippedUpdating;

    /// <summary>
    /// Pulled lazily from the current mission. It returns null while the map is not alive but keeps
    /// the cached reference.
    /// </summary>
    Map map {
        get {
            if(_map == null && GameState.CurrentMission != null) {
                _map = GameState.CurrentMission.Map;
            }
            if(_map != null && _map.IsAlive) {
                return _map;
            }
            return null;
        }
    }

    void Awake () {
        this.fogCamera = this.GetComponent<Camera>();

        this.overlapPointHits = new Collider2D[1];
        this.clippedObjects = new HashSet<IFogClipped>();

        this.circleResult = new HashSet<GridVector>();
        circleResult.SetInitialCapacity(200);

        this.wallMask = LayerMask.GetMask("WallCollision");
        this.ceilingMask = LayerMask.GetMask("CeilingCollision");
        // Door and door-block layers are merged so that the ray walk treats doors like walls.
        this.doorMask = LayerMask.GetMask("DoorCollision") | LayerMask.GetMask("DoorBlockCollision");
    }

    void OnEnable () {
        GameEvents.Events.instance.AddListener<GameEvents.SceneStartEvent>(onSceneStart);
        GameEvents.Events.instance.AddListener<GameEvents.FogToggleClippingEvent>(onRegisterClipped);
        GameEvents.Events.instance.AddListener<GameEvents.ClearFogEvent>(onClearFog);
        GameEvents.Events.instance.AddListener<GameEvents.DoorOpenedEvent>(onDoorOpened);
        GameEvents.Events.instance.AddListener<GameEvents.MoveToEvent>(onMoveTo);
        GameEvents.Events.instance.AddListener<GameEvents.MoveWaypointReachedEvent>(onMoveWaypointReached);
        GameEvents.Events.instance.AddListener<GameEvents.MoveCompletedEvent>(onMoveCompleted);
        GameEvents.Events.instance.AddListener<GameEvents.DeathEvent>(onDeath);

        Shader.EnableKeyword("FOG_OF_WAR_ON");
        Shader.SetGlobalVector("_FogBrightness", new Vector2(this.Unexplored, this.Explored));
    }

    private void OnDisable () {
        GameEvents.Events.instance.RemoveListener<GameEvents.SceneStartEvent>(onSceneStart);
        GameEvents.Events.instance.RemoveListener<GameEvents.FogToggleClippingEvent>(onRegisterClipped);
        GameEvents.Events.instance.RemoveListener<GameEvents.ClearFogEvent>(onClearFog);
        GameEvents.Events.instance.RemoveListener<GameEvents.DoorOpenedEvent>(onDoorOpened);
        GameEvents.Events.instance.RemoveListener<GameEvents.MoveToEvent>(onMoveTo);
        GameEvents.Events.instance.RemoveListener<GameEvents.MoveWaypointReachedEvent>(onMoveWaypointReached);
        GameEvents.Events.instance.RemoveListener<GameEvents.MoveCompletedEvent>(onMoveCompleted);
        GameEvents.Events.instance.RemoveListener<GameEvents.DeathEvent>(onDeath);

        Shader.DisableKeyword("FOG_OF_WAR_ON");
    }

    /// <summary>
    /// Each move resets the reveal waypoints and the accounted-for enemies. Only player moves
    /// during battle pick waypoints: paths of 8 or more points use the critical selection, and
    /// shorter paths use every intermediate point.
    /// </summary>
    void onMoveTo(GameEvents.MoveToEvent e) {
        if (clearFogWaypoints == null) {
            clearFogWaypoints = new HashSet<Vector3>();
            clearFogWaypoints.SetInitialCapacity(50);
        } else {
            clearFogWaypoints.Clear();
        }

        enemiesAccountedFor.Clear();

        if (e.Character.IsPlayerCharacter && BattleManager.InBattle) {
            if (e.Move.Path.vectorPath.Count >= 8) {
                addCriticalPathToClear(e);
            } else {
                addCompletePathToClear(e);
            }
        }
    }
    /// <summary>
    /// Adds every path point except those approximately at the mover's position or the target.
    /// </summary>
    void addCompletePathToClear(GameEvents.MoveToEvent e) {
        foreach (var vector in e.Move.Path.vectorPath) {
            if (!vector.Approximately(e.Move.Mover.Position) && !vector.Approximately(e.Move.Target)) {
                clearFogWaypoints.Add(vector);
            }
        }
    }
    /// <summary>
    /// Walks the interior points of the path. When a point is not yet visible, it adds the last
    /// visible point it passed, or itself if there was none. A visible point is added when it can
    /// see clipped loot or an unseen enemy, or when an enemy can see it. lastAdded only advances on
    /// visible points.
    /// </summary>
    void addCriticalPathToClear(GameEvents.MoveToEvent e) {
        Vector3? lastAdded = null;
        var enemies = ArenaManager.GetEnemies("Player");
        foreach (var checkVector in e.Move.Path.vectorPath) {
            if (!checkVector.Approximately(e.Move.Mover.Position) && !checkVector.Approximately(e.Move.Target)) {
                // Computed for every point but only used by the corner-proximity rule below.
                var hasCorners = BoardUtility.GetCornerVisibleNodes(checkVector, Layers.GetWallLayers()).Any();
                if (!map.IsCleared(Map.Layer.Visible, map.WorldToGrid(checkVector))) {
                    if (lastAdded.HasValue) {
                        clearFogWaypoints.Add(lastAdded.Value);
                    } else {
                        clearFogWaypoints.Add(checkVector);
                    }
                } else {
                    // loot is filled in onSceneStart.
                    foreach (var lootItem in loot) {
                        if (lootItem.Loot != null && lootItem.IsClipped && canPlayerSeeLoot(e.Move.Mover, lootItem, checkVector)) {
                            clearFogWaypoints.Add(checkVector);
                        }
                    }

                    foreach (var enemy in enemies) {
                        // Each enemy triggers at most one point per move. The break stops checking
                        // other enemies at this point once one is accounted for.
                        if (!enemy.IsVisible && !enemy.Dead && !enemiesAccountedFor.Contains(enemy)) {
                            if (canPlayerSeeEnemy(enemy, e.Move.Mover, checkVector)) {
                                if (lastAdded.HasValue) {
                                    clearFogWaypoints.Add(lastAdded.Value);
                                }
                                clearFogWaypoints.Add(checkVector);
                                enemiesAccountedFor.Add(enemy);
                                break;
                            } else if (canEnemySeePlayer(enemy, checkVector)) {
                                if (lastAdded.HasValue) {
                                    clearFogWaypoints.Add(lastAdded.Value);
                                }
                                clearFogWaypoints.Add(checkVector);
                                enemiesAccountedFor.Add(enemy);
                                break;
                            } else if (hasCorners && Vector3.Distance(enemy.Position, checkVector) <= e.Move.Mover.VisibleRange) {
                                clearFogWaypoints.Add(checkVector);
                            }
                        }
                    }

                    lastAdded = checkVector;
                }
            }
        }
        // When nothing was chosen, a point just past the middle is used instead. For example, 9
        // points gives ceil(4.5) = 5, which becomes 6, so vectorPath[6] is added.
        if (clearFogWaypoints.Count == 0) {
            var midpoint = Mathf.CeilToInt(e.Move.Path.vectorPath.Count / 2f);
            if (midpoint > 0 && midpoint < e.Move.Path.vectorPath.Count - 1) {
                if (e.Move.Path.vectorPath.Count > 5) {
                    midpoint += 1;
                } else if (midpoint > 1 && e.Move.Path.vectorPath.Count <= 4) {
                    midpoint -= 1;
                }
                clearFogWaypoints.Add(e.Move.Path.vectorPath[midpoint]);
            }
        }
    }

    /// <summary>
    /// The enemy's own range is used here, while canPlayerSeeEnemy uses the player's range. Both
    /// test line of sight from the enemy's position to the point.
    /// </summary>
    bool canEnemySeePlayer(Character enemy, Vector3 point) {
        return Vector3.Distance(enemy.Position, point) <= enemy.VisibleRange && BoardManager.instance.HasLineOfSight(enemy.Position, point);
    }
    bool canPlayerSeeEnemy(Character enemy, Character player, Vector3 point) {
        return Vector3.Distance(enemy.Position, point) <= player.VisibleRange && BoardManager.instance.HasLineOfSight(enemy.Position, point);
    }
    bool canPlayerSeeLoot(Character player, LootContainer lootItem, Vector3 point) {
        return Vector3.Distance(lootItem.transform.position, point) <= player.VisibleRange && BoardManager.instance.HasLineOfSight(lootItem.transform.position, point);
    }


    /// <summary>
    /// Reaching a chosen waypoint triggers a full clear. Waypoints reached by enemies only refresh
    /// clipping.
    /// </summary>
    void onMoveWaypointReached(GameEvents.MoveWaypointReachedEvent e) {
        if(clearFogWaypoints != null && clearFogWaypoints.Any(w => w.Approximately(e.Waypoint))) {
            clearFog();
        } else if (e.Character.IsEnemyCharacter) {
            updateClipped();
        }
    }

    void onMoveCompleted(GameEvents.MoveCompletedEvent e) {
    }

    void onDeath(GameEvents.DeathEvent e) {
        if(e.Character.IsPlayerCharacter) {
            clearFog();
        }
    }

    void onClearFog(GameEvents.ClearFogEvent e) {
        clearFog(e.OnComplete, e.Force);
    }

    void onSceneStart(GameEvents.SceneStartEvent e) {
        loot = UnityEngine.Object.FindObjectsOfType<LootContainer>();
    }

    void onDoorOpened(GameEvents.DoorOpenedEvent e) {
        this.clearFog(null, false, 0.1f);
    }

    List<Character> enemiesAccountedFor = new List<Character>(50);
    List<Character> enemiesCache = new List<Character>(50);

    /// <summary>
    /// Every call queues its own explore coroutine. If a clear is already running, the larger batch
    /// budget is requested so the queue drains faster.
    /// </summary>
    void clearFog (Action onComplete = null, bool force = false, float delay = 0f) {
        if (isClearRunning) {
            shouldCompleteAsap = true;
        }
        StartCoroutine(explore(onComplete, delay));
    }

    IEnumerator explore(Action onComplete, float delay) {
        if(delay > 0) {
            yield return new WaitForSeconds(delay);
        }

        // Waiting coroutines poll each frame, so only one clear works on the map at a time.
        while (isClearRunning) {
            yield return null;
        }

        isClearRunning = true;

        var clearTargets = BattleManager.GetTeamInBattle("Player").ToList();

        // With no mission, or once the tactical part is complete, the flag is released so queued
        // clears can proceed and exit too.
        if(GameState.CurrentMission == null || GameState.CurrentMission.TacticalCompleted) {
            Debug.LogWarning("no current mission so can't clear fog");
            isClearRunning = false;
            yield break;
        } 

        if(!clearTargets.Any(c => c.Object != null)) {
            yield return new WaitForEndOfFrame();
            batchTimer = Stopwatch.StartNew();
        }

        batchTimer = Stopwatch.StartNew();
        shouldCompleteAsap = false;

        // The Visible layer is reset first, so a cell stays cleared only if some current team
        // member sees it in this pass.
        map.ResetMap(Map.Layer.Visible);

        foreach (var target in clearTargets) {
            if (target.Object != null && !target.Dead) {
                // Rays start from the nearest pathfinding node's position rather than the raw
                // character position.
                var location = (Vector3)AstarData.active.GetNearest(target.Position).node.position;
                yield return StartCoroutine(computeVisibility(location, target.VisibleRange));

                // Corner nodes near the character act as extra origins, which lets vision reach
                // around wall corners.
                var corners = BoardUtility.GetCornerVisibleNodes(location, Layers.GetWallLayers());
                foreach (var corner in corners) {
                    yield return StartCoroutine(computeVisibility(corner, target.VisibleRange));
                }
            }
        } 

        // The map is applied once after all casts, and then clipping is refreshed against the new
        // Visible layer.
        map.Apply();
        updateClipped();
        onComplete?.Invoke();

        canDraw = true;
        isClearRunning = false;
    }

    IEnumerator computeVisibility(Vector3 location, float visibleRange) {

        GridVector originGV = map.WorldToGrid(location);
        Vector3 worldOrigin = map.GridToWorld(originGV);

        var outerEdgeTiles = getOuterEdgeTiles(location, visibleRange);
        foreach (GridVector gv in outerEdgeTiles) {
            Vector3 endLoc = map.GridToWorld(gv);

            linecastHits = BoardManager.instance.LineCast(worldOrigin, endLoc);
            // Only the sign of the y component of this direction is used below.
            Vector3 direction = linecastHits.Last().Position - location;
            Debug.DrawRay(location, direction, Color.red, 20f);

            bool hitWall = false;
            bool isCasting = direction.y < 0;
            foreach (var node in linecastHits) {
                // After the first wall or door node, rays going down in y stop at the next node.
                // Other rays keep clearing consecutive wall or door nodes and stop at the first
                // node that is neither, which reveals wall faces. A non-wall obstruction is
                // cleared and then ends the ray.
                if (hitWall && (isCasting || !node.DoesContainLayer(wallMask | doorMask))) {
                    break;
                }

                clearNode(node);

                if (node.DoesContainLayer(wallMask | doorMask)) {
                    hitWall = true;
                } else if (node.IsObstruction) {
                    break;
                }
            }

            // The budget is checked after each complete ray, so a single ray is never split across
            // frames.
            if (batchTimer.Elapsed.TotalMilliseconds > maxBatchMs) {
                yield return new WaitForEndOfFrame();
                batchTimer = Stopwatch.StartNew();
            }
        }
    }

    void clearNode(BoardNode node) {
        GridVector ng = map.WorldToGrid(node.Position);
        map.Clear(ng);
    }

    /// <summary>
    /// Acts as a toggle: an event for an object that is already registered unregisters it.
    /// </summary>
    void onRegisterClipped(GameEvents.FogToggleClippingEvent e) {
        if (clippedObjects.Contains(e.Clipped)) {
            clippedObjects.Remove(e.Clipped);
            return;
        }
        clippedObjects.Add(e.Clipped);
    }

    /// <summary>
    /// Any running update is stopped by name and then restarted.
    /// </summary>
    void updateClipped() {
        if(clippedUpdating) {
            StopCoroutine("updateClippedItems");
            clippedUpdating = false;
        }
        StartCoroutine("updateClippedItems");
    }

    IEnumerator updateClippedItems() {
        if (map != null) {
            foreach (var clipped in clippedObjects) {
                updateClippedItem(clipped);
            }
        }
        // The pause happens after all items are updated, so it only delays the end of the
        // coroutine.
        yield return new WaitForSeconds(0.0375f);
    }

    void updateClippedItem(IFogClipped clipped) {
        try {
            GridVector gv = map.WorldToGrid(clipped.Center);
            // An item is clipped when this component is enabled and its center cell is not
            // cleared. With the component disabled, every updated item is unclipped.
            clipped.IsClipped = this.enabled && !map.IsCleared(Map.Layer.Visible, gv);
        } catch {
            Debug.LogWarning("error on clipped item");
        }
    }

    /// <summary>
    /// Returns true the first time a character is seen and records its position. Later it returns
    /// true, and updates the record, only when the position is not LessApproximately the stored
    /// one.
    /// </summary>
    bool hasMoved(Character character) {
        if (lastTargetLocation == null) {
            lastTargetLocation = new Dictionary<Character, Vector3>();
        }

        bool movedSinceLastClear = true;

        if (lastTargetLocation.ContainsKey(character)) {
            movedSinceLastClear = !character.Position.LessApproximately(lastTargetLocation[character]);
            if (movedSinceLastClear) { 
                lastTargetLocation[character] = character.Position;
            }
        } else {
            lastTargetLocation.Add(character, character.Position);
        }

        return movedSinceLastClear;
    }

    /// <summary>
    /// Plots one octant point into all eight symmetric positions around pos. Duplicates on the axes
    /// and diagonals collapse in the set.
    /// </summary>
    void drawCircle(GridVector pos, int x, int y, HashSet<GridVector> result) {

        result.Add(new GridVector(pos.X + x, pos.Y + y));
        result.Add(new GridVector(pos.X - x, pos.Y + y));
        result.Add(new GridVector(pos.X + x, pos.Y - y));
        result.Add(new GridVector(pos.X - x, pos.Y - y));

        result.Add(new GridVector(pos.X + y, pos.Y + x));
        result.Add(new GridVector(pos.X - y, pos.Y + x));
        result.Add(new GridVector(pos.X + y, pos.Y - x));
        result.Add(new GridVector(pos.X - y, pos.Y - x));
    }

    HashSet<GridVector> circleResult;
    /// <summary>
    /// A midpoint circle with radius RoundToInt(1 + range). For range 5, r = 6 and d starts at -9,
    /// giving the points (0,6), (1,6), (2,5), (3,5), (4,4) and (5,3); the last one mirrors (3,5).
    /// The same set is cleared and reused on each call.
    /// </summary>
    IEnumerable<GridVector> getOuterEdgeTiles(Vector3 location, float visibleRange) {
        circleResult.Clear();
        GridVector originGV = map.WorldToGrid(location);

        int r = Mathf.RoundToInt(1 + visibleRange);
        int x = 0, y = r;
        int d = 3 - 2 * r;

        drawCircle(originGV, x, y, circleResult);

        while (y >= x) {
            x++;
            if (d > 0) {
                y--;
                d = d + 4 * (x - y) + 10;
            } else {
                d = d + 4 * x + 6;
            }
            drawCircle(originGV, x, y, circleResult);
        }

        return circleResult;
    }

}
