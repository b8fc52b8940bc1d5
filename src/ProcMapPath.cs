/*
 * Builds a graph of map nodes keyed by Int3 position and answers connection counts and shortest
 * routes over it. One SetNodes overload must run before any query, since it replaces the node
 * dictionary that every query reads. The mission overload links nodes only along each mission's
 * listed connections, one direction per listing. The location overload links every pair of nodes
 * one unit apart in the four cardinal directions. GetShortestPath runs a breadth-first Search from
 * the start, then walks the recorded predecessors back from the end.
 */
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;
using System.Linq;

public class ProcMapPath
{
    /// <summary>
    /// Null until the first SetNodes call; each call replaces it with a new dictionary.
    /// </summary>
    private Dictionary<Int3, Node> nodes;

    private class Node
    {
        public Int3 Location;
        /// <summary>
        /// Holds neighbour positions rather than nodes, and stays null until the first connection,
        /// which the readers check for.
        /// </summary>
        public List<Int3> Connections;

        public void AddConnection(Node node)
        {
            if (Connections == null) Connections = new List<Int3>();
            Connections.Add(node.Location);
        }
    }

    private Int3[] _cardinalDirections;

    /// <summary>
    /// Built once on first use with the same Int3 cast as the node locations, so adding one of
    /// these to a node key gives the key of the neighbour one unit away.
    /// </summary>
    private Int3[] cardinalDirections
    {
        get
        {
            if (_cardinalDirections == null)
            {
                _cardinalDirections = new Int3[]
                {
                    (Int3) new Vector3(0, 1),
                    (Int3) new Vector3(0, -1),
                    (Int3) new Vector3(1, 0),
                    (Int3) new Vector3(-1, 0)
                };
            }

            return _cardinalDirections;
        }
    }

    public void SetNodes(IEnumerable<Mission> missions)
    {
        nodes = new Dictionary<Int3, Node>();
        Dictionary<Mission, Node> mappedNodes = new Dictionary<Mission, Node>();
        foreach (Mission mission in missions)
        {
            Int3 location = (Int3) (Vector3) mission.GridLocation;
            Node node = new Node { Location = location };
            // Two missions at the same grid location make Add throw, and so does the same mission
            // appearing twice in the sequence.
            nodes.Add(location, node);
            mappedNodes.Add(mission, node);
        }

        foreach (Mission mission in missions)
        {
            string[] connections = mission.NodeConnections;
            for (int i = 0; i < connections.Length; i++)
            {
                string connection = connections[i];
                // Connection entries are matched against mission IDs; an entry naming no mission
                // in this set is skipped.
                Mission targetMission = missions.FirstOrDefault(m => m.ID == connection);
                if (targetMission != null)
                    mappedNodes[mission].AddConnection(mappedNodes[targetMission]);
            }
        }
    }

    public void SetNodes(IEnumerable<Vector2> locations)
    {
        nodes = new Dictionary<Int3, Node>();
        foreach (Vector3 location in locations)
        {
            Int3 loc = (Int3) location;
            // Duplicate locations make Add throw.
            nodes.Add(loc, new Node { Location = loc });
        }

        // Each node checks all four neighbours itself, so every adjacent pair ends up linked in
        // both directions.
        foreach (KeyValuePair<Int3, Node> kv in nodes)
        {
            foreach (Int3 direction in cardinalDirections)
            {
                Int3 otherLocation = kv.Key + direction;
                if (nodes.ContainsKey(otherLocation))
                    kv.Value.AddConnection(nodes[otherLocation]);
            }
        }
    }

    public int GetConnectionCount(Room room)
    {
        return !room.MapCoordinate.HasValue
            ? 0
            : GetConnectionCount(room.MapCoordinate.Value);
    }

    public int GetConnectionCount(Vector2 location)
    {
        Int3 node = (Int3) (Vector3) location;
        // A position that is not a node and a node without connections both count as zero.
        return nodes.ContainsKey(node) && nodes[node].Connections != null
            ? nodes[node].Connections.Count
            : 0;
    }

    public List<Vector2> GetShortestPath(Vector2 a, Vector2 b)
    {
        Int3 start = (Int3) (Vector3) a;
        Int3 end = (Int3) (Vector3) b;

        Dictionary<Int3, Int3> cameFrom = new Dictionary<Int3, Int3>();
        // Start must be a node, because Search indexes the dictionary with it directly and would
        // throw otherwise.
        Search(start, end, cameFrom);

        List<Int3> path = new List<Int3>();
        // Example on a row (0,0),(1,0),(2,0) from (0,0) to (2,0): cameFrom maps (2,0) to (1,0) and
        // (1,0) to (0,0), so the walk collects (2,0),(1,0), then start is added and the list
        // reversed to (0,0),(1,0),(2,0). An unreached end returns an empty list, and a equal to b
        // returns that single point.
        while (!end.Equals(start))
        {
            path.Add(end);
            if (!cameFrom.TryGetValue(end, out end)) return new List<Vector2>();
        }

        path.Add(start);

        path.Reverse();

        return path.Select(l => (Vector2) (Vector3) l).ToList();
    }

    private void Search(Int3 start, Int3 end, Dictionary<Int3, Int3> cameFrom)
    {
        Queue<Int3> queue = new Queue<Int3>();
        queue.Enqueue(start);
        while (queue.Count > 0)
        {
            Int3 current = queue.Dequeue();

            if (nodes[current].Connections == null) continue;

            foreach (Int3 nextLocation in nodes[current].Connections)
            {
                // The first discovery of a node records its predecessor, so every recorded route
                // back to start has the fewest steps.
                if (!cameFrom.ContainsKey(nextLocation))
                {
                    cameFrom[nextLocation] = current;
                    queue.Enqueue(nextLocation);
                }
            }
        }
    }
}
