/*
 * Board helpers for a tile grid: fixed direction sets, hearing and sight tests against the
 * BoardManager singleton, a path tween for UI elements, a nearest-tagged-object lookup, corner
 * peeking points and an A* reachability query. GetCornerVisibleNodes works in three static scratch
 * lists that each call clears, so it hands back a copied array.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core.PathCore;
using DG.Tweening.Plugins.Options;
using P = Pathfinding;

public static class BoardUtility
{
    public static Vector3 North = new Vector3(0f, 1f);
    public static Vector3 South = new Vector3(0f, -1f);
    public static Vector3 East = new Vector3(1f, 0f);
    public static Vector3 West = new Vector3(-1f, 0f);
    public static Vector3[] CardinalDirections = { North, South, East, West };
    public static Vector3[] DiagonalDirections = { new Vector2(1, 1), new Vector2(-1, 1), new Vector2(1, -1), new Vector2(-1, -1) };
    /// <summary>
    /// The Vector2 entries convert to Vector3 with z = 0; the four cardinals come first, then the
    /// diagonals in DiagonalDirections order.
    /// </summary>
    public static Vector3[] AllDirections = { new Vector2(0, 1), new Vector2(0, -1), new Vector2(1, 0), new Vector2(-1, 0), new Vector2(1, 1), new Vector2(-1, 1), new Vector2(1, -1), new Vector2(-1, -1) };

    public static Vector3 SnapToCardinal(Vector3 direction)
    {
        // Keeps the smallest angle to the input, and the strict comparison gives ties to the
        // earlier entry, so (1,1) snaps to North.
        Vector3? best = null;
        foreach(Vector3 d in CardinalDirections)
            if(!best.HasValue || Vector3.Angle(d, direction) < Vector3.Angle(best.Value, direction))
                best = d;
        return best.Value;
    }

    public static bool CanHear(Character character, Vector3 destination) { return CanHear(character.Position, destination, character.AudibleRange); }
    public static bool CanHear(Vector3 origin, Vector3 destination, float? range = null)
    {
        // With no range given, 5 units apply; the test is strict, so a point exactly 5 away is not
        // heard, and nothing is heard while Balancing.EnemiesCanHear is off.
        if(range == null) range = 5f;
        return Balancing.EnemiesCanHear && Vector3.Distance(destination, origin) < range.Value && BoardManager.instance.HasAudibleLineOfSight(origin, destination);
    }

    public static bool CanSee(Character character, Vector3 destination) { return CanSee(character.Position, destination, character.VisibleRange); }
    public static bool CanSee(Vector3 origin, Vector3 destination, float? range = null)
    {
        // Same shape as CanHear, with a 10-unit default, no global switch and the plain
        // line-of-sight test.
        if(range == null) range = 10f;
        return Vector3.Distance(destination, origin) < range.Value && BoardManager.instance.HasLineOfSight(origin, destination);
    }

    public static TweenerCore<Vector3, Path, PathOptions> DOPath(this RectTransform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
    {
        if(resolution < 1) resolution = 1;
        // Moves anchoredPosition, so the path is in the parent's UI coordinates; SetTarget lets
        // the tween be found or killed by its RectTransform.
        TweenerCore<Vector3, Path, PathOptions> t = DOTween.To(PathPlugin.Get(), () => target.anchoredPosition, x => target.anchoredPosition = x, new Path(pathType, path, resolution, gizmoColor), duration).SetTarget(target);
        t.plugOptions.mode = pathMode;
        return t;
    }

    static List<P.Int3> foundNodes = new List<P.Int3>();
    static List<P.Int3> potentialVisibilityNodes = new List<P.Int3>();
    static List<Vector3> visibilityNodes = new List<Vector3>();

    public static GameObject FindClosestTarget(Transform transform, string targetTag)
    {
        // Squared distance gives the same order as distance without a square root; with no tagged
        // object the result is null.
        Vector3 position = transform.position;
        return GameObject.FindGameObjectsWithTag(targetTag)
            .OrderBy(o => (o.transform.position - position).sqrMagnitude)
            .FirstOrDefault();
    }

    public static Vector3[] GetCornerVisibleNodes(Vector3 location, int layer)
    {
        BoardNode node = BoardManager.instance.GetNormalizedNode(location);
        foundNodes.Clear();
        potentialVisibilityNodes.Clear();
        visibilityNodes.Clear();

        // Neighbours holding the layer count as walls, the rest as tiles the view might pass
        // through.
        foreach(BoardNode boardNode in node.SurroundingNodes)
        {
            if(boardNode.DoesContainLayer(layer))
                foundNodes.Add(boardNode.Location);
            else
                potentialVisibilityNodes.Add(boardNode.Location);
        }

        
        if(foundNodes.Count == 0) return new Vector3[0];

        for(int i = 0; i < DiagonalDirections.Length; i++)
        {
            // Int3 coordinates are world units times 1000, so a difference of 1000 below means one
            // tile.
            P.Int3 diagonalNode = (P.Int3)(location + DiagonalDirections[i]);
            if(potentialVisibilityNodes.Contains(diagonalNode))
            {
                bool up = false, right = false;
                for(int j = 0; j < foundNodes.Count; j++)
                {
                    P.Int3 wallNode = foundNodes[j];
                    // up marks a wall in the same column as the free diagonal tile and one tile
                    // from it; right marks one in the same row.
                    if(Mathf.Abs(wallNode.y - diagonalNode.y) == 1000 && wallNode.x - diagonalNode.x == 0)
                    {
                        up = true;
                    }
                    if(Mathf.Abs(wallNode.x - diagonalNode.x) == 1000 && wallNode.y - diagonalNode.y == 0)
                    {
                        right = true;
                    }
                    if(up && right) break;
                }

                // Adds the cardinal neighbour that shares the diagonal's row or column; e.g.
                // location (0,0), free diagonal (1,1) and wall (1,0) set up, so (0,1) is added.
                // When both flags are set, only the vertical point is added.
                if(up && potentialVisibilityNodes.Contains(diagonalNode))
                {
                    visibilityNodes.Add(location + new Vector3(0, Mathf.Sign(DiagonalDirections[i].y)));
                }
                else if(right && potentialVisibilityNodes.Contains(diagonalNode))
                {
                    visibilityNodes.Add(location + new Vector3(Mathf.Sign(DiagonalDirections[i].x), 0));
                }
            }
        }
        return visibilityNodes.ToArray();
    }

    /// <summary>
    /// Logs the values the corner test compares and returns true, so it can join a condition with
    /// &amp;&amp; without changing it.
    /// </summary>
    static bool writeDetails(Vector3 location, Vector3 direction, P.Int3 wall, P.Int3 diagonal)
    {
        Debug.LogFormat("evaluate {0} direction {1} wall {2} diagonal {3} ydiff {4} xdiff {5}", location, direction, (Vector3)wall, (Vector3)diagonal, Mathf.Abs(wall.y - diagonal.y), Mathf.Abs(wall.x - diagonal.x));
        return true;
    }

    public static void ComputeReachable(Vector3 startPos, int numSteps, System.Action<IEnumerable<P.GraphNode>> callback)
    {
        // The ConstantPath gathers every node reachable within a cost of (numSteps + 1) * 1000,
        // e.g. 4000 for three steps, and the callback receives them when the pathfinder completes
        // the path.
        AstarPath.StartPath(P.ConstantPath.Construct(startPos, (numSteps + 1) * 1000, (p) =>
        {
            callback.Invoke(((P.ConstantPath)p).allNodes);
        }), false);
    }
}
