/*
 * Draws a player character's movement range as a grid of pooled overlay nodes and rebuilds it in
 * response to game events. Map grid refresh and color-blind events start the redrawGrid coroutine
 * for the current attacker. That coroutine does nothing unless the character, its moves left or
 * the alert level changed or a door opened; otherwise it waits half a second, prunes and creates
 * nodes in refreshReachable, then colors them by move count in markMoves. Move ready, end move and
 * end turn events clear the coloring and forget the shown character, and map exploration adds
 * nodes while a range is shown. The isGridRefreshing flag makes later redraws wait until the
 * running one finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Pathfinding;
using UnityEngine;

public class OverlayGridComponent : MonoBehaviour {
    /// <summary>
    /// Used both as the exploration refresh offset and as the length of the cached wait in
    /// redrawGrid.
    /// </summary>
    const float refreshDelay = .5f;
    [SerializeField]
    GameObject nodePrefab;

    OverlayGridSystem.OverlayGrid grid;
    GameObject gridParent;
    Coroutine buildGridCoroutine;
    /// <summary>
    /// Null means no range is shown, which isChanged always treats as a change.
    /// </summary>
    Character showingMovesFor = null;
    MissionManager mgr;
    /// <summary>
    /// Starts at positive infinity and is set to half a second after each map exploration event.
    /// </summary>
    float queuedRefresh;
    bool reachableDirty;
    /// <summary>
    /// While set, both isChanged and isSame return true; only a redraw that passes its isSame check
    /// clears it.
    /// </summary>
    bool isDoorOpened = false;
    /// <summary>
    /// Nullable so the first redraw counts as a change before any move count has been recorded.
    /// </summary>
    int? lastActionsLeft;
    AlertLevel lastAlertLevel;
    bool isGridRefreshing = false;
    bool isGridRefreshed = false;
    /// <summary>
    /// Created once with room for 500 positions and cleared on each later pass.
    /// </summary>
    List<Int3> toRemove;
    /// <summary>
    /// Only player characters with a scene object that are not following anyone get a range drawn.
    /// </summary>
    bool shouldDraw(Character character) {
        return character != null
            && character.Object != null
            && character.IsPlayerCharacter
            && !character.IsFollowing;
    }
    /// <summary>
    /// Returns true on any difference from the last recorded state. For example, the same character
    /// with 2 moves left at an unchanged alert level returns false, and redrawGrid stops.
    /// </summary>
    bool isChanged(Character character, int actions, AlertLevel alert) {
        if (showingMovesFor == null) { return true; }
        if (isDoorOpened == true) { return true; }
        if (showingMovesFor != character) { return true; }
        if (lastActionsLeft == null || lastActionsLeft.Value != actions) { return true; }
        if (alert != lastAlertLevel) { return true; }
        return false;
    }
    /// <summary>
    /// Checked after the delay to confirm nothing moved on meanwhile; an opened door counts as
    /// unchanged so the redraw still runs.
    /// </summary>
    bool isSame(Character character, int actions, AlertLevel alert) {
        if (isDoorOpened == true) { return true; }
        return character == showingMovesFor && lastActionsLeft != null && actions == lastActionsLeft.Value && alert == lastAlertLevel;
    }
    void Awake() {
        mgr = FindObjectOfType<MissionManager>();
        gridParent = new GameObject("Tiles");
        gridParent.transform.SetParent(transform, true);
        queuedRefresh = float.PositiveInfinity;
        // Factory the grid uses to make nodes: it takes a node from the pool under the Tiles
        // parent, places it at the position and calls Init so neighbor positions exist before use.
        grid = new OverlayGridSystem.OverlayGrid((pos) => {
            var node = PoolManager.Instantiate(nodePrefab, PoolManager.Object.OverlayNode, gridParent.transform, (Vector3)pos).GetComponent<OverlayNode>();
            node.Init(pos);
            return node;
        });
    }
    void OnEnable() {
        GameEvents.Events.instance.AddListener<GameEvents.StartMoveEvent>(onStartMove);
        GameEvents.Events.instance.AddListener<GameEvents.MoveReadyEvent>(onMoveReady);
        GameEvents.Events.instance.AddListener<GameEvents.EndMoveEvent>(onEndMove);
        GameEvents.Events.instance.AddListener<GameEvents.MapExploredEvent>(onMapExplored);
        GameEvents.Events.instance.AddListener<GameEvents.MapGridRefreshEvent>(onMapGridRefresh);
        GameEvents.Events.instance.AddListener<GameEvents.ColorBlindChangedEvent>(onColorBlindChanged);
        GameEvents.Events.instance.AddListener<GameEvents.EndTurnEvent>(onEndTurn);
        GameEvents.Events.instance.AddListener<GameEvents.DoorOpenedEvent>(onDoorOpened);
    }
    void OnDisable() {
        GameEvents.Events.instance.RemoveListener<GameEvents.StartMoveEvent>(onStartMove);
        GameEvents.Events.instance.RemoveListener<GameEvents.MoveReadyEvent>(onMoveReady);
        GameEvents.Events.instance.RemoveListener<GameEvents.EndMoveEvent>(onEndMove);
        GameEvents.Events.instance.RemoveListener<GameEvents.MapExploredEvent>(onMapExplored);
        GameEvents.Events.instance.RemoveListener<GameEvents.MapGridRefreshEvent>(onMapGridRefresh);
        GameEvents.Events.instance.RemoveListener<GameEvents.ColorBlindChangedEvent>(onColorBlindChanged);
        GameEvents.Events.instance.RemoveListener<GameEvents.EndTurnEvent>(onEndTurn);
        GameEvents.Events.instance.RemoveListener<GameEvents.DoorOpenedEvent>(onDoorOpened);
    }
    bool canShowMoves(Character c) {
        return c != null && c.CanMove && CharacterUtils.IsPlayerControlled(c);
    }
    private void onDoorOpened(GameEvents.DoorOpenedEvent e) {
        isDoorOpened = true;
    }
    void onStartMove(GameEvents.StartMoveEvent e) {
    }
    /// <summary>
    /// The node is created only while a range is shown; with nothing shown, the next redraw builds
    /// the grid from scratch.
    /// </summary>
    void onMapExplored(GameEvents.MapExploredEvent e) {
        queuedRefresh = Time.time + refreshDelay;
        if (showingMovesFor != null) {
            addNode(mgr.CurrentMission.Map.GridToWorld(e.Pos));
        }
    }

    void onMapGridRefresh(GameEvents.MapGridRefreshEvent e) {
        // Each event starts its own coroutine; extra ones queue behind the isGridRefreshing loop
        // in redrawGrid.
        StartCoroutine(redrawGrid(BattleManager.CurrentAttacker));
    }
    void onColorBlindChanged(GameEvents.ColorBlindChangedEvent e) {
        StartCoroutine(redrawGrid(BattleManager.CurrentAttacker));
    }

    void onMoveReady(GameEvents.MoveReadyEvent e) {
        hideGrid();
    }

    void onEndMove(GameEvents.EndMoveEvent e) {
        hideGrid();
    }

    void onEndTurn(GameEvents.EndTurnEvent e) {
        hideGrid();
    }

    /// <summary>
    /// Forgetting the character makes the next redraw count as a change even if nothing else
    /// differs.
    /// </summary>
    void hideGrid() {
        hideMoves();
        showingMovesFor = null;
    }

    /// <summary>
    /// Cached so each redraw reuses one wait object.
    /// </summary>
    WaitForSeconds delay = new WaitForSeconds(refreshDelay);
    IEnumerator redrawGrid(Character character) {
        if (shouldDraw(character) == false) {
            yield break;
        }

        // Waits until the running redraw ends, then compares against the state that redraw
        // recorded.
        while (isGridRefreshing == true) {
            yield return null;
        }

        if (isChanged(character, character.MovesLeft, BattleManager.AlertLevel) == false) {
            yield break;
        }
        // Recorded before the delay, so the isSame check after it detects a hideGrid call or a
        // change in moves or alert level.
        showingMovesFor = character;
        lastActionsLeft = character.MovesLeft;
        lastAlertLevel = BattleManager.AlertLevel;

        isGridRefreshing = true;

        hideMoves();

        // If the state changed during this wait, the grid is left reset with no coloring.
        yield return delay;

        if (isSame(character, character.MovesLeft, BattleManager.AlertLevel) == true) {
            isDoorOpened = false;
            refreshReachable(character);

            yield return null;

            // hideGrid may have run during the frame just yielded and cleared the character.
            if (showingMovesFor != null) {
                yield return StartCoroutine(markMoves(showingMovesFor));
            }
        }

        // Reached on every path that set the flag, letting waiting redraws continue.
        isGridRefreshing = false;

    }

    private void hideMoves() {
        if (gridParent != null) { grid.ResetMoves(); }
    }

    /// <summary>
    /// One entry per move count, starting with one move; it is cleared at the start of every
    /// markMoves.
    /// </summary>
    List<IEnumerable<GraphNode>> options = new List<IEnumerable<GraphNode>>(10);
    IEnumerator markMoves(Character character) {
        options.Clear();
        // Each block asks for the nodes reachable with 1, 2 or 3 moves; results arrive through the
        // callback, deduplicated.
        if (character.MovesLeft >= 1) {
            BoardUtility.ComputeReachable(character.Position, Move.MovesToSteps(character, 1),
                (result) => { options.Add(result.Distinct()); }
            );
            yield return null;
        }
        if (character.MovesLeft >= 2) {
            BoardUtility.ComputeReachable(character.Position, Move.MovesToSteps(character, 2),
                (result) => { options.Add(result.Distinct()); }
            );
            yield return null;
        }
        if (character.MovesLeft >= 3) {
            BoardUtility.ComputeReachable(character.Position, Move.MovesToSteps(character, 3),
                (result) => { options.Add(result.Distinct()); }
            );
            yield return null;
        }

        float wait = 0f;
        // Waits frame by frame while any entry is null, giving up after about 2 seconds.
        while (options.Any(o => o == null)) {
            yield return new WaitForEndOfFrame();
            wait += Time.deltaTime;
            if (wait > 2f) {
                break;
            }
        }

        // Example: Moves 3 and MovesLeft 2. Index 1 gives moveNum 2, movesUsed 0, total 3; index 0
        // gives moveNum 1, movesUsed 1, total 2. The loop runs from the farthest option down, so
        // nodes reachable in fewer moves are written last and keep the lower total.
        int moves = character.Moves;
        int movesLeft = character.MovesLeft;
        grid.ResetMoves();
        yield return null;
        for (int actions = options.Count - 1; actions >= 0; actions--) {
            foreach (var node in options[actions]) {
                var moveNum = actions + 1;
                var movesUsed = movesLeft - moveNum;
                var totalMovesUsed = moves - movesUsed;
                // Only nodes that refreshReachable already placed in the grid are colored.
                if (node != null && grid.Exists(node.position)) {
                    grid.SetMoveOverlay(node.position, totalMovesUsed);
                    grid.SetCoverOverlay(node.position, CoverGrouping.New(character, (Vector3)node.position, true));
                }
            }
        }
    }

    private void addNode(Vector3 pos) {
        // Snaps the world position to the nearest pathfinding node and adds it only when that node
        // is walkable.
        var nearest = AstarPath.active.GetNearest(pos);
        if (nearest.node.Walkable) {
            grid.GetOrCreate(nearest.node.position);
        }
    }

    /// <summary>
    /// Does a breadth-first search over explored cells from the character's cell, limited to the
    /// steps for all remaining moves. It deletes grid nodes outside the result, then creates any
    /// reachable node that is missing.
    /// </summary>
    private void refreshReachable(Character character) {
        Vector3 pos = character.Position;
        Map map = mgr.CurrentMission.Map;

        var stepsLeft = Move.MovesToSteps(character, character.MovesLeft);
        // Walls, ceilings, water and doors stop the search.
        var movementBlockers = LayerMask.GetMask("WallCollision", "CeilingCollision", "Water", "DoorCollision");
        HashSet<GridVector> reachable = map.BFSCleared(Map.Layer.Explored, map.WorldToGrid(pos), stepsLeft, movementBlockers);

        if (toRemove == null) { toRemove = new List<Int3>(500); }
        else { toRemove.Clear(); }

        foreach (OverlayNode node in grid.Nodes) {
            var nodeGrid = map.WorldToGrid((Vector3)node.Pos);
            if (!reachable.Contains(nodeGrid)) {
                toRemove.Add(node.Pos);
            }
        }

        foreach (var node in toRemove) {
            grid.Delete(node);
        }

        foreach (var reach in reachable) {
            grid.GetOrCreate((Int3)map.GridToWorld(reach));
        }
    }
}
