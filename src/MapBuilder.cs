/*
 * Builds a randomized grid of linked nodes. Reading Map calls getNodeMap, which lays out
 * Dimensions.x by Dimensions.y jittered nodes, links grid neighbours, adds links between nodes
 * whose positions land close together and optional diagonal links, then marks start and end
 * through getLocationNode. Every read of Map rebuilds the grid with fresh random values, so
 * callers should keep the returned list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MapBuilder {
    public Settings MapSettings;
    public List<Node> Map {
        get {
            return getNodeMap();
        }
    }
    /// <summary>
    /// With no settings, the map is a 3 by 3 grid, 100 apart, with a start at the center and no
    /// end. Diagonals keeps its default enum value, Random.
    /// </summary>
    public MapBuilder(Settings settings = null) {
        if (settings == null) {
            settings = new Settings() {
                Dimensions = new Vector2(3, 3),
                Spacing = 100,
                DefineStart = true,
                DefineEnd = false,
                Start = Location.Center
            };
        }
        MapSettings = settings;
    }
    /// <summary>
    /// Matches on whole-number grid Location. LowerLeft has no case and stays at (0, 0). Center
    /// rounds down, so 3 by 3 and 4 by 4 grids both give (1, 1).
    /// </summary>
    private Node getLocationNode(Location location, List<Node> nodes) {
        var locationX = 0f;
        var locationY = 0f;
        switch (location) {
            case Location.Center:
                locationX = Mathf.Floor((MapSettings.Dimensions.x - 1) / 2);
                locationY = Mathf.Floor((MapSettings.Dimensions.y - 1) / 2);
                break;
            case Location.LowerRight:
                locationX = MapSettings.Dimensions.x - 1;
                break;
            case Location.UpperLeft:
                locationY = MapSettings.Dimensions.y - 1;
                break;
            case Location.UpperRight:
                locationX = MapSettings.Dimensions.x - 1;
                locationY = MapSettings.Dimensions.y - 1;
                break;
        }
        return nodes.Where(n => {
            return n.Location.Approximately(new Vector2(locationX, locationY));
        }).GetRandom();
    }
    private List<Node> getNodeMap() {
        var nodes = new List<Node>();
        var x = 0;
        var y = 0;
        // Column 0 sits one Spacing from the origin, column 1 at twice Spacing, and so on.
        var currX = MapSettings.Spacing;
        var currY = MapSettings.Spacing;
        // At Spacing 100 this gives 33. The integer Random.Range excludes its upper bound, so each
        // coordinate shifts by -33 to 32.
        var jitter = Mathf.RoundToInt(MapSettings.Spacing / 3f);
        while (y < MapSettings.Dimensions.y) {
            currX = MapSettings.Spacing;
            x = 0;
            while (x < MapSettings.Dimensions.x) {
                nodes.Add(new Node() {
                    Position = new Vector2(currX + UnityEngine.Random.Range(-jitter, jitter), currY + UnityEngine.Random.Range(-jitter, jitter)), // Adding a little sin to the nodes
                    Location = new Vector2(x, y)
                });
                currX += MapSettings.Spacing;
                x++;
            }
            currY += MapSettings.Spacing;
            y++;
        }
        // First pass links each node to the cells directly above, below, left and right of it.
        // This is symmetric, so both ends list each other.
        foreach (var node in nodes) {
            var possibleConnections = nodes.Where(n => {
                return node.Location.x.Approximately(n.Location.x) && Mathf.Abs(node.Location.y - n.Location.y).Approximately(1) || node.Location.y.Approximately(n.Location.y) && Mathf.Abs(node.Location.x - n.Location.x).Approximately(1);
            });
            node.Connections = possibleConnections.ToArray();
        }
        // Second pass links pairs that are not yet linked, both ways, when their jittered
        // positions are within Spacing. At Spacing 100, diagonal cells are about 141 apart, but
        // jitter can pull them under 100.
        foreach (var node in nodes) {
            foreach (var connection in nodes.Where(n => n != node)
                .Where(n => !n.Connections.Contains(node) && Vector2.Distance(node.Position, n.Position) <= MapSettings.Spacing)) {
                node.Connections = node.Connections.Concat(new List<Node>() { connection }).ToArray();
                connection.Connections = connection.Connections.Concat(new List<Node>() { node }).ToArray();
            }
            // The property is re-rolled for each node, so under Random every node has its own
            // one-in-three chance.
            if (shouldAddDiagonals) {
                var diagonalConnection = nodes.Where(n => Mathf.Abs(node.Location.x - n.Location.x).Approximately(1) && Mathf.Abs(node.Location.y - n.Location.y).Approximately(1)).GetRandom();
                if (diagonalConnection != null) {
                    node.Connections = node.Connections.Concat(new List<Node>() { diagonalConnection }).ToArray();
                    diagonalConnection.Connections = diagonalConnection.Connections.Concat(new List<Node>() { node }).ToArray();
                }
            }
        }
        // Runs after all links exist. An End left unset means Center, the first Location value.
        if (MapSettings.DefineStart) {
            getLocationNode(MapSettings.Start, nodes).IsStart = true;
        }
        if (MapSettings.DefineEnd) {
            getLocationNode(MapSettings.End, nodes).IsEnd = true;
        }
        return nodes;
    }
    private bool shouldAddDiagonals {
        get {
            switch (MapSettings.Diagonals) {
                case Settings.NodeDiagConnections.Random:
                    return UnityEngine.Random.Range(0, 3) == 0;
                case Settings.NodeDiagConnections.All:
                    return true;
            }
            return false;
        }

    }
    /// <summary>
    /// True when the node lies in the first or last row or column.
    /// </summary>
    private bool isEdgeNode(Node node) {
        return node.Location.x.Approximately(0) || node.Location.y.Approximately(0) ||
            node.Location.x.Approximately(MapSettings.Dimensions.x - 1) || node.Location.y.Approximately(MapSettings.Dimensions.y - 1);
    }
    public class Node {
        /// <summary>
        /// Position is the jittered layout point. Location holds the grid coordinates used for
        /// adjacency and start or end lookup.
        /// </summary>
        public Vector2 Position;
        public Vector2 Location;
        public Node[] Connections;
        public bool IsStart;
        public bool IsEnd;
        public Node North;
        public Node South;
        public Node East;
        public Node West;
    }
    public class Settings {
        public Vector2 Dimensions;
        public int Spacing;
        public bool DefineStart;
        public bool DefineEnd;
        public Location Start;
        public Location End;
        public NodeDiagConnections Diagonals;
        public enum NodeDiagConnections {
            Random,
            None,
            All
        }
    }
    public enum Location {
        Center,
        LowerLeft,
        LowerRight,
        UpperLeft,
        UpperRight
    }
}
