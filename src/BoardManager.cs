/*
 * Builds and keeps a grid of BoardNode cells that mirrors the A* grid graph, each cell holding the
 * collision layers and cover found under it by a physics raycast. BoardManager is a singleton
 * driven by the game event bus. Setup scans pathfinding, fills Nodes over several frames, then
 * links each node to its eight neighbours. Later events clear destroyed cover, open doors and
 * trigger rescans or grid refreshes. Queries then answer cover, nearest-node and line-of-sight
 * questions by walking the grid cell by cell. Many lookups write shared scratch fields and the
 * shared lineCastResults list, so each result is only valid until the next query.
 */
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;
using System.Diagnostics;
using System.Linq;
using Debug = UnityEngine.Debug;


public class BoardManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; any later BoardManager destroys its own GameObject.
    /// </summary>
    public static BoardManager instance;

    /// <summary>
    /// Setup measures its work against this budget and yields to the next frame once 14 ms have
    /// passed, so building a large board does not stall one frame.
    /// </summary>
    private Stopwatch watchFrame = new Stopwatch();
    private float timePerFrameMs = 14f;
    /// <summary>
    /// Keyed by the A* grid node's Int3 position; null until Setup runs, and only partly filled
    /// while Setup is still yielding.
    /// </summary>
    public Dictionary<Int3, BoardNode> Nodes;
    private bool canDraw = false;
    private bool isSceneStarted = false;

    /// <summary>
    /// Counts cover destroyed since the last StartMove; a non-zero count makes the next move
    /// trigger a full pathfinding rescan instead of a plain grid refresh.
    /// </summary>
    private int coverDestroyed = 0;
    /// <summary>
    /// Scratch list refilled on each destroyed-cover event; it holds at most two cell positions.
    /// </summary>
    List<Int3> coverCheckPositions = new List<Int3>(2);


    Vector3 offset = new Vector3(0.5f, 0.5f);
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Every listener added here is removed in OnDisable with the same handler, including the
    /// static AstarPath.OnPostScan, so a disabled manager gets no callbacks.
    /// </summary>
    private void OnEnable()
    {
        GameEvents.Events.instance.AddListener<GameEvents.SceneStartEvent>(onSceneStart);
        GameEvents.Events.instance.AddListener<GameEvents.CoverDestroyedEvent>(onCoverDestroyed);
        GameEvents.Events.instance.AddListener<GameEvents.DoorOpenedEvent>(onDoorOpened);
        GameEvents.Events.instance.AddListener<GameEvents.ScanPathfindingEvent>(onScanPathfinding);
        GameEvents.Events.instance.AddListener<GameEvents.StartMoveEvent>(onStartMove);
        GameEvents.Events.instance.AddListener<GameEvents.EndMoveEvent>(onEndMove);
        AstarPath.OnPostScan += onPostScan;
    }
    private void OnDisable()
    {
        GameEvents.Events.instance.RemoveListener<GameEvents.SceneStartEvent>(onSceneStart);
        GameEvents.Events.instance.RemoveListener<GameEvents.CoverDestroyedEvent>(onCoverDestroyed);
        GameEvents.Events.instance.RemoveListener<GameEvents.DoorOpenedEvent>(onDoorOpened);
        GameEvents.Events.instance.RemoveListener<GameEvents.ScanPathfindingEvent>(onScanPathfinding);
        GameEvents.Events.instance.RemoveListener<GameEvents.StartMoveEvent>(onStartMove);
        GameEvents.Events.instance.RemoveListener<GameEvents.EndMoveEvent>(onEndMove);
        AstarPath.OnPostScan -= onPostScan;
    }
    /// <summary>
    /// Until this flag is set, onPostScan raises no MapGridRefreshEvent, so the scan started by
    /// Setup does not refresh the map early.
    /// </summary>
    private void onSceneStart(GameEvents.SceneStartEvent e)
    {
        isSceneStarted = true;
    }

    /// <summary>
    /// Scans every node for one whose recorded door collider is the opened block; OpenDoor checks
    /// the collider again before clearing the door layers.
    /// </summary>
    private void onDoorOpened(GameEvents.DoorOpenedEvent e)
    {
        foreach (var node in Nodes.Values.Where(n => n.DoorCollider == e.DoorBlock))
        {
            node.OpenDoor(e.DoorBlock);
        }

    }

    /// <summary>
    /// A collider two units wide or tall lies across two cells, so half-unit offsets land in each
    /// one; e.g. a horizontal cover at (3,5) clears cells at (2.5,5) and (3.5,5). Any other size
    /// clears only the cell under its centre.
    /// </summary>
    private void onCoverDestroyed(GameEvents.CoverDestroyedEvent e)
    {
        coverCheckPositions.Clear();
        if (Utils.Approximately(e.ColliderSize.x, 2))
        {
            // cover is flat along the left/right azis, need to clear cover entries left and right
            coverCheckPositions.Add((Int3)(e.Cover.transform.position + new Vector3(-0.5f, 0)));
            coverCheckPositions.Add((Int3)(e.Cover.transform.position + new Vector3(0.5f, 0)));
        }
        else if (Utils.Approximately(e.ColliderSize.y, 2))
        {
            // cover is flat along the up/down azis, need to clear cover entries up and down
            coverCheckPositions.Add((Int3)(e.Cover.transform.position + new Vector3(0,  -0.5f)));
            coverCheckPositions.Add((Int3)(e.Cover.transform.position + new Vector3(0,  0.5f)));
        }
        else
        {
            coverCheckPositions.Add((Int3)e.Cover.transform.position);
        }

        //clear cover
        foreach(Int3 location in coverCheckPositions)
        {
            // Keys must match node positions exactly, so an offset that misses a node is skipped
            // rather than throwing.
            if (Nodes.ContainsKey(location))
            {
                Nodes[location].Cover = null;
            }
        }

        coverDestroyed++;
    }
    /// <summary>
    /// Either branch leads to a MapGridRefreshEvent. The rescan path raises it from onPostScan once
    /// the scan finishes, provided the scene has started.
    /// </summary>
    private void onStartMove(GameEvents.StartMoveEvent e)
    {
        //we need to rescan the pathfinding and map state in games where cover can be destroyed
        if (coverDestroyed > 0)
        { 
            GameEvents.Events.instance.Raise(new GameEvents.ScanPathfindingEvent());
            // Reset only when a rescan is requested, so several cover losses within one move cause
            // a single rescan.
            coverDestroyed = 0;
        }
        else
        {
            GameEvents.Events.instance.Raise(new GameEvents.MapGridRefreshEvent());
        }
        
    }
    
    private void onEndMove(GameEvents.EndMoveEvent e)
    {
    }

    /// <summary>
    /// Ignores the request when no active pathfinding data exists, so a scan requested too early is
    /// dropped.
    /// </summary>
    private void onScanPathfinding(GameEvents.ScanPathfindingEvent e)
    {
        if (AstarData.active != null)
        {
            AstarData.active.Scan();
        }
    }
    private void onPostScan(AstarPath astar)
    {
        if (isSceneStarted)
        {
            GameEvents.Events.instance.Raise(new GameEvents.MapGridRefreshEvent());
        }
    }
    /// <summary>
    /// Must finish before callers rely on Nodes. Raising ScanPathfindingEvent reaches
    /// onScanPathfinding through the bus, and three frames are then allowed for the scan before the
    /// grid graph is read. The stopwatch also runs during that wait, so the first budget check
    /// usually yields once straight away.
    /// </summary>
    public IEnumerator Setup()
    {

        watchFrame.Start();
        GameEvents.Events.instance.Raise(new GameEvents.ScanPathfindingEvent());
        //wait a few frames for pathfinding to complete
        yield return null;

        yield return null;
        yield return null;

        // A fresh dictionary is assigned before filling, so queries made between frames see only
        // the nodes added so far.
        Nodes = new Dictionary<Int3, BoardNode>();
        foreach (GridNode node in AstarData.active.astarData.gridGraph.nodes)
        {
            if (watchFrame.ElapsedMilliseconds >= timePerFrameMs)
            {
                yield return null;
                watchFrame.Restart();
            }

            // When two graph nodes share a position, the first is kept and the second is only
            // logged.
            if (!Nodes.ContainsKey(node.position))
            {
                var newNode = new BoardNode { Node = node };
                // Cover and layers are read before insertion so that the neighbour pass below sees
                // complete nodes.
                setCoverState(newNode);
                Nodes.Add(node.position, newNode);
            }
            else
                Debug.LogErrorFormat("tried to duplicate node at {0}", node.position.ToString());
        }

        //find 8-way surrounding nodes
        foreach (var node in Nodes.Values)
        {
            if (watchFrame.ElapsedMilliseconds >= timePerFrameMs)
            {
                yield return null;
                watchFrame.Restart();
            }

            // Linking has to wait until every node is in Nodes, because neighbours are found by
            // dictionary lookup. PopulateSurroundingNodes then reads the links just set.
            setSurroundingNodes(node);

            node.PopulateSurroundingNodes();
        }

        canDraw = true;
    }
    /// <summary>
    /// The cast to Int3 is not snapped to the grid, so the location must already be a node centre
    /// for a match.
    /// </summary>
    public bool DoesLocationHaveCover(Vector3 location)
    {
        Int3 position = (Int3)location;
        return DoesLocationHaveCover(position);
    }
    /// <summary>
    /// True only when a node sits at that exact key and at least one of its four cardinal
    /// neighbours holds cover. The diagonals are not counted.
    /// </summary>
    public bool DoesLocationHaveCover(Int3 position)
    {
        return (Nodes.TryGetValue(position, out temp) && temp.HasCover());
    }
    /// <summary>
    /// The location is snapped to a cell centre first. The result is a new list of copied Cover
    /// entries, each with its Direction set. When no node exists, a warning is logged and null is
    /// returned.
    /// </summary>
    public List<Cover> GetSurroundingCover(Vector3 location)
    {
        tempNode = getNodeAt(location);
        if (tempNode != null)
        {
            return tempNode.SurroundingCover;
        }

        Debug.LogWarningFormat("BoardManager no node at {0} ({1}) normalized to {2}", location, (Int3)location, normalizeToGrid(location));
        return null;
    }

    /// <summary>
    /// The list returned is the node's single reused DiagonalCover list, which is cleared and
    /// refilled on each access.
    /// </summary>
    public List<Cover> GetDiagonalCover(Vector3 location)
    {
        tempNode = getNodeAt(location);
        if (tempNode != null)
        {
            return tempNode.DiagonalCover;
        }
        return null;
    }

    List<BoardNode> tempNodes = new List<BoardNode>();
    private List<BoardNode> getNodesInArea(Bounds area)
    {
        return getNodesInArea(area.center, area.min, area.max);
    }
    private List<BoardNode> getNodesInArea(Vector3 location, Vector3 min, Vector3 max)
    {
        return getNodesInArea((Int3)location, min, max);
    }

    private List<BoardNode> getNodesInArea(Int3 position, Vector3 min, Vector3 max)
    {
        tempNodes.Clear();
        foreach (var item in Nodes)
        {
            var node = item.Value;

            if (node.x > min.x && node.x < max.x && node.y > min.y && node.y < max.y)
            {
                tempNodes.Add(node);
            }
        }

        return tempNodes;
    }
    /// <summary>
    /// The filter is lazy and runs only when enumerated, so it reflects Nodes at that time. Bounds
    /// are strict, so a node lying exactly on an edge is left out.
    /// </summary>
    public IEnumerable<BoardNode> GetNodesInBounds(Bounds bounds)
    {
        var location = (Int3)bounds.center;

        float boundsMinX = bounds.min.x;
        float boundsMinY = bounds.min.y;
        float boundsMaxX = bounds.max.x;
        float boundsMaxY = bounds.max.y;
        return Nodes.Values.Where(n => n.x > boundsMinX && n.x < boundsMaxX && n.y > boundsMinY && n.y < boundsMaxY);
    }
    
    /// <summary>
    /// Returns the centre of the nearest node, or the input unchanged with an error log when no
    /// node can be found.
    /// </summary>
    public Vector3 GetNormalizedLocation(Vector3 location)
    {
        temp = GetNormalizedNode(location);
        if (temp == null)
        {
            Debug.LogErrorFormat("BoardManager: requested node at {0} does not exist", location);
            return location;
        }
        return temp.Position;
    }

    /// <summary>
    /// Scratch fields shared by the lookup methods; any nested or later lookup overwrites them.
    /// </summary>
    private BoardNode tempNode;
    private Int3 returnPositionTemp;
    private Int3 requestPosition;
    private BoardNode requestNode;
    private BoardNode temp;
    private BoardNode nodeResult;
    /// <summary>
    /// Tries three stages. First an exact key from the unsnapped location. Then the closest node by
    /// squared distance inside the open square of two units either way, e.g. (3.2,5.1) searches x
    /// 1.2 to 5.2 and y 3.1 to 7.1. Last, the position of A*'s nearest node. The last stage still
    /// returns null if that node is not in Nodes.
    /// </summary>
    public BoardNode GetNormalizedNode(Vector3 location)
    {
        returnPositionTemp = (Int3)location;
        nodeResult = getNodeAt(returnPositionTemp);
        if (nodeResult == null && Nodes!= null && Nodes.Count > 0)
        {
            // Assigning to Vector2 drops z, so only x and y bound the search.
            Vector2 min = location - new Vector3(2, 2);
            Vector2 max = location + new Vector3(2, 2);
            nodeResult = Nodes.Values
                    .Where(n => n.x > min.x && n.x < max.x && n.y > min.y && n.y < max.y)
                    .OrderBy(n => (n.Position - location).sqrMagnitude)
                    .FirstOrDefault();
        }
        if (nodeResult == null)
        {
            var newNode = AstarData.active.GetNearest(location);

            returnPositionTemp = newNode.node.position;
            nodeResult = getNodeAt(returnPositionTemp);
            Debug.LogWarningFormat("BoardManager: node not found {0} but astar had {1}", location, returnPositionTemp);
        }
        return nodeResult;
    }

    private float snapTo(float a, float snap)
    {
        return Mathf.Round(a / snap) * snap;
    }

    /// <summary>
    /// A single list shared by every cast; each cast clears and refills it, so callers get the same
    /// instance back each time.
    /// </summary>
    public List<BoardNode> lineCastResults;
    private bool isEarlyOut = false;
    private int earlyOutLayer = 0;

    /// <summary>
    /// Layer 0 collects every visited node and never stops early.
    /// </summary>
    public List<BoardNode> LineCast(Vector3 origin, Vector3 destination)
    {
        return LineCast(origin, destination, 0);
    }
    /// <summary>
    /// Only the origin is snapped to a node centre; the destination is used as given.
    /// </summary>
    public List<BoardNode> LineCast(Vector3 origin, Vector3 destination, int layer, bool earlyOut = false)
    {
        isEarlyOut = earlyOut;
        earlyOutLayer = layer;

        var snapped = GetNormalizedLocation(origin);

        lineCast(snapped, destination);

        return lineCastResults;
    }

    /// <summary>
    /// Records the layer of each hit in order until the first cover-layer hit, which ends the loop.
    /// Hits after it add no layers. An Environment with a CoverType above None becomes that cover.
    /// A wall or ceiling with no Environment becomes Heavy cover at this node. Any other
    /// cover-layer hit stops the loop without setting cover.
    /// </summary>
    private void setCoverState(BoardNode node)
    {
        var hits = Physics2D.RaycastAll(node.Position, Vector3.forward);
        foreach (RaycastHit2D hit in hits)
        {

            if (hit.collider != null)
            {
                node.SetLayer(hit.collider);

                if (Layers.IsCover(hit.collider.gameObject.layer))
                {
                    var cover = hit.collider.gameObject.GetComponent<Environment>();
                    //is a cover node, dont check any extra layers
                    if (cover != null && cover.CoverType > CoverType.None)
                    {
                        node.Cover = new Cover
                        {
                            Entity = cover.Entity,
                            Object = hit.collider.gameObject,
                            Type = cover.CoverType
                        };
                        break;
                    }
                    else if (cover == null && (hit.collider.gameObject.layer == Layers.WallCollision || hit.collider.gameObject.layer == Layers.CeilingCollision))
                    {//colliding against wall that isnt a cover object, should be a heavy cover
                        
                        node.Cover = new Cover
                        {
                            Object = null,
                            Type = CoverType.Heavy,
                            Location = node.Position
                        };
                        break;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }
    }


    /// <summary>
    /// Neighbours lie one world unit away and are snapped by getNodeAt; a neighbour off the grid
    /// stays null.
    /// </summary>
    private void setSurroundingNodes(BoardNode node)
    {
        node.NorthNode = getNodeAt(node.Position, new Vector3(0, 1));
        node.SouthNode = getNodeAt(node.Position, new Vector3(0, -1));
        node.EastNode = getNodeAt(node.Position, new Vector3(1, 0));
        node.WestNode = getNodeAt(node.Position, new Vector3(-1, 0));

        node.NorthEastNode = getNodeAt(node.Position, new Vector3(1, 1));
        node.NorthWestNode = getNodeAt(node.Position, new Vector3(-1, 1));
        node.SouthEastNode = getNodeAt(node.Position, new Vector3(1, -1));
        node.SouthWestNode = getNodeAt(node.Position, new Vector3(-1, -1));
    }

    private BoardNode getNodeAt(Vector3 location, Vector3 direction)
    {
        return getNodeAt(location + direction);
    }
    private BoardNode getNodeAt(float x, float y)
    {
        requestNode = getNodeAt(new Vector3(x, y));
        return requestNode;
    }
    
    /// <summary>
    /// Floors to an even number and adds one: 6.8 gives 2*3+1 = 7, and 5 gives 5.
    /// </summary>
    private float roundToOdd(float x)
    {
        return 2f * Mathf.Floor(x / 2f) + 1f;
    }
    /// <summary>
    /// Maps a point to the centre of the unit cell holding it: 3.2 becomes 6.4, then 7, then 3.5;
    /// 4.0 becomes 8, then 9, then 4.5; -0.3 gives -0.5. The result has z set to 0.
    /// </summary>
    private Vector3 normalizeToGrid(Vector3 location)
    {
        float x = roundToOdd(location.x * 2) / 2;
        float y = roundToOdd(location.y * 2) / 2;

        return new Vector3(x, y);
    }
    private BoardNode getNodeAt(Vector3 location)
    {
        requestPosition = (Int3)normalizeToGrid(location);
        requestNode = getNodeAt(requestPosition);
        return requestNode;
    }

    /// <summary>
    /// Returns null both before Setup has created Nodes and when no node has this key.
    /// </summary>
    private BoardNode getNodeAt(Int3 position)
    {
        if (Nodes != null && Nodes.TryGetValue(position, out temp))
        {
            return temp;
        }

        return null;
    }
    
    private void updateCover(Int3 position, BoardNode node)
    {
        Vector3 pos = (Vector3)position;
        foreach (var dir in BoardUtility.CardinalDirections)
        {
            Vector3 key = (pos = pos + dir);
            if (Nodes.ContainsKey((Int3)key))
            {
                var cardinalNode = Nodes[(Int3)key];
            }
        }
    }
    
    /// <summary>
    /// Snaps to a cell centre and does an exact lookup, with no nearest-node fallback.
    /// </summary>
    public BoardNode GetNode(Vector3 location)
    {
        return getNodeAt(location);
    }

    /// <summary>
    /// Casts with early out on obstruction layers, so lineCastResults holds at most the first
    /// matching node. The sight line is blocked if that node is a door, wall or ceiling. A red or
    /// green debug ray is drawn for ten seconds.
    /// </summary>
    public bool HasLineOfSight(Vector3 origin, Vector3 destination)
    {
        isEarlyOut = true;
        earlyOutLayer = Layers.GetObstructionLayers();
        lineCast(origin, destination);

        foreach (var node in lineCastResults)
        {
            if (node.IsObstruction)
            {
                Debug.DrawRay(origin, destination - origin, Color.red, 10);
                return false;
            }
        }
        Debug.DrawRay(origin, destination - origin, Color.green, 10);
        return true;
    }

    /// <summary>
    /// Starts from the given node without snapping, and draws no debug ray.
    /// </summary>
    public bool HasLineOfSight(BoardNode origin, BoardNode destination)
    {
        isEarlyOut = true;
        earlyOutLayer = Layers.GetObstructionLayers();

        lineCast(origin, destination.Position);

        foreach (var node in lineCastResults)
        {
            if (node.IsObstruction)
            {
                return false;
            }
        }

        return true;
    }
    /// <summary>
    /// Only ceilings block sound; IsObstructionAudible ignores walls and doors.
    /// </summary>
    public bool HasAudibleLineOfSight(Vector3 origin, Vector3 destination)
    {
        isEarlyOut = true;
        earlyOutLayer = Layers.GetAudibleObstructionLayers();
        lineCast(origin, destination);

        foreach (var node in lineCastResults)
        {
            if (node.IsObstructionAudible)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// When no origin node is found, a warning is logged and the null node makes the inner cast
    /// return at once.
    /// </summary>
    private void lineCast(Vector3 origin, Vector3 destination)
    {
        var node = GetNormalizedNode(origin);
        if (node == null)
        {
            UnityEngine.Debug.LogWarningFormat("unable to find start node at {0}, {1}", origin.x, origin.y);
        }

        lineCast(node, destination);
    }

    /// <summary>
    /// Walks the grid one unit at a time, stepping either x or y but never both. It visits up to
    /// 1+dx+dy cells, and the error term picks the axis. E.g. (0.5,0.5) to (2.5,1.5) has dx=2,
    /// dy=1, error=1 and visits (0.5,0.5), (1.5,0.5), (1.5,1.5), (2.5,1.5).
    /// </summary>
    private void lineCast(BoardNode origin, Vector3 destination)
    {
        if (origin == null)
            return;

        if (lineCastResults == null)
        {
            lineCastResults = new List<BoardNode>(100);
        }
        else
        {
            lineCastResults.Clear();
        }


        float x0 = origin.x;
        float y0 = origin.y;
        float x1 = destination.x;
        float y1 = destination.y;
        var dx = Mathf.Abs(x1 - x0);
        var dy = Mathf.Abs(y1 - y0);
        var x = x0;
        var y = y0;
        var n = 1 + dx + dy;
        var x_inc = (x1 > x0) ? 1 : -1;
        var y_inc = (y1 > y0) ? 1 : -1;
        var error = dx - dy;
        dx *= 2;
        dy *= 2;

        
        // The walk stops when a step leaves the grid, when an early-out layer is hit, when it
        // reaches the destination, or when the cell count runs out.
        for (; n > 0; --n)
        {
            var node = getNodeAt(x, y);
            if (node == null)
            {
                break;
            }

            // A non-zero mask keeps only nodes that contain one of its layers, while a zero mask
            // keeps every visited node. A node that ends the walk early is added before the break.
            if (earlyOutLayer != 0 && node != null && node.DoesContainLayer(earlyOutLayer))
            {
                lineCastResults.Add(node);
            }
            else if (earlyOutLayer == 0 && node != null)
            {
                lineCastResults.Add(node);
            }

            if (node != null && isEarlyOut && node.DoesContainLayer(earlyOutLayer))
            {
                break;
            }

            // An approximate match ends the walk; a destination off the cell centres instead ends
            // when the step count runs out.
            if (Utils.Approximately(destination.x, x) && Utils.Approximately(destination.y, y))
                break;
            
            // A positive error steps x and lowers error by twice dy; otherwise y is stepped and
            // error rises by twice dx. Ties step y.
            if (error > 0)
            {
                x += x_inc;
                error -= dy;
            }
            else
            {
                y += y_inc;
                error += dx;
            }
        }
    }



}
/// <summary>
/// One board cell wrapping an A* GridNode. It holds its neighbour links, collision layers and
/// cover, and BoardManager fills these in during Setup.
/// </summary>
public class BoardNode
{
    public BoardNode NorthNode;
    public BoardNode SouthNode;
    public BoardNode EastNode;
    public BoardNode WestNode;
    public BoardNode NorthEastNode;
    public BoardNode NorthWestNode;
    public BoardNode SouthEastNode;
    public BoardNode SouthWestNode;

    /// <summary>
    /// Filled by PopulateSurroundingNodes from the four cardinal neighbours only.
    /// </summary>
    public List<Vector3> SurroundingNodesWall;
    public List<Vector3> SurroundingNodesFree;

    /// <summary>
    /// The first collider on a door layer seen by SetLayer; OpenDoor matches the opened block
    /// against it.
    /// </summary>
    public Collider2D DoorCollider;

    /// <summary>
    /// Layer indices rather than masks, in hit order. Null until the first SetLayer call.
    /// </summary>
    List<int> layers;
    public Cover Cover;
    private Vector3? _position;
    public GridNode Node;
    /// <summary>
    /// Needs the neighbour links to be set first. Each existing cardinal neighbour goes into
    /// exactly one list, sorted by the wall layer mask. Both lists are replaced on each call.
    /// </summary>
    public void PopulateSurroundingNodes()
    {
        SurroundingNodesWall = new List<Vector3>();
        SurroundingNodesFree = new List<Vector3>();

        if (NorthNode != null)
        {
            if (NorthNode.DoesContainLayer(Layers.GetWallLayers()))
            {
                SurroundingNodesWall.Add(NorthNode.Position);
            }
            else
            {
                SurroundingNodesFree.Add(NorthNode.Position);
            }
        }

        if (SouthNode != null)
        {
            if (SouthNode.DoesContainLayer(Layers.GetWallLayers()))
            {
                SurroundingNodesWall.Add(SouthNode.Position);
            }
            else
            {
                SurroundingNodesFree.Add(SouthNode.Position);
            }
        }

        if (EastNode != null)
        {
            if (EastNode.DoesContainLayer(Layers.GetWallLayers()))
            {
                SurroundingNodesWall.Add(EastNode.Position);
            }
            else
            {
                SurroundingNodesFree.Add(EastNode.Position);
            }
        }

        if (WestNode != null)
        {
            if (WestNode.DoesContainLayer(Layers.GetWallLayers()))
            {
                SurroundingNodesWall.Add(WestNode.Position);
            }
            else
            {
                SurroundingNodesFree.Add(WestNode.Position);
            }
        }
    }


    public bool IsDoor
    {
        // The shift binds tighter than the OR, so this builds a mask with both door layer bits
        // set.
        get { return DoesContainLayer(1 << Layers.DoorCollision | 1 << Layers.DoorBlockCollision); }
    }
    public bool IsWall
    {
        get { return DoesContainLayer(1 << Layers.WallCollision); }
    }
    public bool IsCeiling
    {
        get { return DoesContainLayer(1 << Layers.CeilingCollision); }
    }
    public bool IsObstruction
    {
        get { return IsDoor || IsWall || IsCeiling; }
    }

    public bool IsObstructionAudible
    {
        get { return IsCeiling; }
    }

    /// <summary>
    /// Converted from the grid node's Int3 on first read and cached after that. Returns
    /// Vector3.zero when there is no GridNode.
    /// </summary>
    public Vector3 Position
    {
        get
        {
            if (Node != null && !_position.HasValue)
            {
                _position = (Vector3)Node.position;
            }
            return (_position.HasValue ? _position.GetValueOrDefault() : Vector3.zero);
        }
    }

    public Int3 Location
    {
        get { return Node.position; }
    }

    public float x
    {
        get { return Position.x; }
    }
    public float y
    {
        get { return Position.y; }
    }

    /// <summary>
    /// Matches when a stored layer's bit is already in the mask. For example, mask 0b1010 with
    /// layer 3 (bit 0b1000) matches, while layer 2 (0b0100) does not. A zero mask never matches.
    /// </summary>
    public bool DoesContainLayer(int layermask)
    {
        if (layers != null)
        {
            for (int i = 0; i < layers.Count; i++)
            {
                if (layermask == (layermask | (1 << layers[i])))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// The layer is added before IsDoor is checked, so this collider's own layer counts; only the
    /// first door collider is kept.
    /// </summary>
    public void SetLayer(Collider2D coll)
    {
        SetLayer(coll.gameObject.layer);

        if (IsDoor && DoorCollider == null)
        {
            DoorCollider = coll;
        }
    }
    public void SetLayer(int layer)
    {
        if (layers == null)
        {
            layers = new List<int>();
        }
        layers.Add(layer);
    }
    
    /// <summary>
    /// Acts only for its own door collider. List.Remove drops one occurrence of each door layer.
    /// The A* node is marked walkable here without any rescan.
    /// </summary>
    public void OpenDoor(Collider2D block)
    {
        if(block == DoorCollider)
        {
            
            layers.Remove(Layers.DoorCollision);
            layers.Remove(Layers.DoorBlockCollision);
            DoorCollider = null;
            Node.Walkable = true;
        }
    }

    /// <summary>
    /// Builds the whole cardinal cover list on each call.
    /// </summary>
    public bool HasCover()
    {
        return SurroundingCover.Count > 0;
    }

    List<BoardNode> _surroundingNodes;
    /// <summary>
    /// Built once, in the order N, S, E, W, NW, NE, SW, SE. Missing neighbours appear as null
    /// entries, and later link changes are not reflected.
    /// </summary>
    public List<BoardNode> SurroundingNodes
    {
        get
        {
            if (_surroundingNodes == null)
            {
                _surroundingNodes = new List<BoardNode>();
                _surroundingNodes.Add(NorthNode);
                _surroundingNodes.Add(SouthNode);
                _surroundingNodes.Add(EastNode);
                _surroundingNodes.Add(WestNode);
                _surroundingNodes.Add(NorthWestNode);
                _surroundingNodes.Add(NorthEastNode);
                _surroundingNodes.Add(SouthWestNode);
                _surroundingNodes.Add(SouthEastNode);
            }
            return _surroundingNodes;
        }
    }


    List<Cover> _surroundingCover;
    /// <summary>
    /// A new list on each access, with copies of the four cardinal neighbours' cover. Each copy's
    /// Direction points from this node toward the cover.
    /// </summary>
    public List<Cover> SurroundingCover
    {
        get
        {
            _surroundingCover = new List<Cover>(10);

            if (NorthNode != null)
            {
                if (NorthNode.Cover != null)
                {
                    _surroundingCover.Add(new Cover(NorthNode.Cover)
                    {
                        Direction = new Vector3(0, 1, 0)
                    });
                }
            }
            if (SouthNode != null)
            {
                if (SouthNode.Cover != null)
                {
                    _surroundingCover.Add(new Cover(SouthNode.Cover)
                    {
                        Direction = new Vector3(0, -1, 0)
                    });
                }
            }
            if (EastNode != null)
            {
                if (EastNode.Cover != null)
                {
                    _surroundingCover.Add(new Cover(EastNode.Cover)
                    {
                        Direction = new Vector3(1, 0, 0)
                    });
                }
            }
            if (WestNode != null)
            {
                if (WestNode.Cover != null)
                {
                    _surroundingCover.Add(new Cover(WestNode.Cover)
                    {
                        Direction = new Vector3(-1, 0, 0)
                    });
                }
            }


            return _surroundingCover;
        }
    }

    List<Cover> _diagonalCover;
    /// <summary>
    /// One list, reused and cleared on each access, filled from the four diagonal neighbours.
    /// </summary>
    public List<Cover> DiagonalCover
    {
        get
        {
            if (_diagonalCover == null)
            {
                _diagonalCover = new List<Cover>(10);
            }
            else
            {
                _diagonalCover.Clear();
            }

            if (NorthEastNode != null)
            {
                if (NorthEastNode.Cover != null)
                {
                    _diagonalCover.Add(new Cover(NorthEastNode.Cover)
                    {
                        Direction = new Vector3(1, 1, 0)
                    });
                }
            }
            if (NorthWestNode != null)
            {
                if (NorthWestNode.Cover != null)
                {
                    _diagonalCover.Add(new Cover(NorthWestNode.Cover)
                    {
                        Direction = new Vector3(-1, 1, 0)
                    });
                }
            }
            if (SouthEastNode != null)
            {
                if (SouthEastNode.Cover != null)

                {
                    _diagonalCover.Add(new Cover(SouthEastNode.Cover)
                    {
                        Direction = new Vector3(1, -1, 0)
                    });
                }
            }
            if (SouthWestNode != null)
            {
                if (SouthWestNode.Cover != null)
                {
                    _diagonalCover.Add(new Cover(SouthWestNode.Cover)
                    {
                        Direction = new Vector3(-1, -1, 0)
                    });
                }
            }

            return _diagonalCover;
        }
    }

    /// <summary>
    /// Labels follow a set priority: door, then ceiling, then wall, then the cover type, and an
    /// empty string otherwise.
    /// </summary>
    public override string ToString()
    {
        if (IsDoor)
        {
            return "Door";
        }
        else if (IsCeiling)
        {
            return "Ceiling";
        }
        else if (IsWall)
        {
            return "Wall";
        }
        else if (Cover != null)
        {
            return Cover.Type.ToString();
        }
        return "";
    }
}
