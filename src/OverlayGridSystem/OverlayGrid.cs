/*
 * Keeps a sparse grid of overlay nodes keyed by Int3 position and stores a bitmask in each node's
 * Neighbors field that marks which edges and corners connect. Nodes come from the factory passed
 * to the constructor. GetOrCreate, SetMoveOverlay and Delete each recompute the masks of the
 * affected node's neighbors and of their neighbors. The temp fields are shared scratch slots for
 * dictionary lookups, so nested loops take care not to read temp after an inner lookup replaces
 * it.
 */
using Pathfinding;
using System;
using System.Collections.Generic;
using System.Linq;

namespace OverlayGridSystem
{
    public class OverlayGrid
    {
        private Func<Int3, OverlayNode> nodeFactory;
        private OverlayNode temp;
        private OverlayNode toDelete;
        private OverlayNode deleteTemp;
        private OverlayNode originNode;
        private List<NeighborInfo> edgeNeighbors;

        /// <summary>
        /// Only positions that have been created hold a node; Exists checks membership.
        /// </summary>
        private Dictionary<Int3, OverlayNode> overlayGraph = new Dictionary<Int3, OverlayNode>();
        public OverlayGrid(Func<Int3, OverlayNode> overlayFactory)
        {
            nodeFactory = overlayFactory;
        }

        /// <summary>
        /// Lazy projection of the dictionary values. Enumerating it while nodes are added or
        /// deleted throws InvalidOperationException.
        /// </summary>
        public IEnumerable<OverlayNode> Nodes
        {
            get
            {
                return overlayGraph.Select(kvp => kvp.Value);
            }
        }

        public bool Exists(Int3 pos)
        {
            return overlayGraph.ContainsKey(pos);
        }

        /// <summary>
        /// A new node's mask is computed first, and then its neighbors and their neighbors are
        /// recomputed so their masks take it into account. The inner loop reads overlayGraph[n.Pos]
        /// rather than temp because the inner TryGetValue overwrites temp.
        /// </summary>
        public OverlayNode GetOrCreate(Int3 pos)
        {
            //Code for creating an OverlayNode if one does not exist already
            if (overlayGraph.TryGetValue(pos, out temp) == false)
            {
                OverlayNode overlayNode = nodeFactory(pos);
                overlayGraph.Add(pos, overlayNode);
                RecomputeNeighbors(overlayNode);

                // we need to update any neighboring tiles as their neighbor may have changed
                foreach (NeighborInfo n in overlayGraph[pos].NeighborInfos)
                {
                    if (overlayGraph.TryGetValue(n.Pos, out temp))
                    {
                        RecomputeNeighbors(temp);
                        foreach (NeighborInfo n2 in overlayGraph[n.Pos].NeighborInfos)
                        {
                            if (overlayGraph.TryGetValue(n2.Pos, out temp))
                            {
                                RecomputeNeighbors(temp);
                            }
                        }
                    }     
                }          
            }
            return overlayGraph[pos];
        }

        /// <summary>
        /// Builds the mask: bits 1, 2, 4 and 8 are edges, and bits 16, 32, 64 and 128 are corners,
        /// which start set. Example, with one neighbor per corner bit: edges 1 and 4 set give 245;
        /// pass two then drops corners 128, 32 and 16, leaving 69.
        /// </summary>
        private int FindEdges(OverlayNode node)
        {
            // lower nibble is an edge, high nibble is a corner; all corners start set
            int edges = 240;
            originNode = node;
            int nodeMove = originNode.MoveOverlay;

            if (edgeNeighbors == null)
            {
                edgeNeighbors = new List<NeighborInfo>(5000);
            }
            else
            {
                edgeNeighbors.Clear();
            }
            // first, go through all edges and mark those that are blocked edges
            // this must be done first due to reseting process occuring in next pass
            // first, we check facing tiles in the four cardinal directions
            for(int i= 0; i < originNode.NeighborInfos.Length; i++)    
            {
                // Only a present neighbor whose MoveOverlay is not above this node's counts. Its
                // edge bits are set; if it carries only corner bits, those corners are cleared.
                NeighborInfo n = originNode.NeighborInfos[i];
                if(overlayGraph.TryGetValue(n.Pos, out temp) && overlayGraph.TryGetValue(n.Pos, out temp) && (temp.MoveOverlay <= nodeMove))
                {
                    if ((n.Edge & 15) > 0)
                    {
                        edges |= n.Edge;                        
                    }
                    // if neighbor node does not have an overlay, but only set corner values, we may need to zero out the corners too
                    // an unclaimed node exists in the case where there is no floor tile yet claimed
                    else if ((n.Edge & 240) > 0)
                    {
                        edges &= ~(int)(n.Edge);
                    }
                }
            } 
            // second, we check corners and make sure their walls are connected
            for(int i= 0; i < originNode.NeighborInfos.Length; i++)    
            {
                // Each corner survives only if both of its adjacent edges are set: 128 needs 8 and
                // 4, 64 needs 1 and 4, 32 needs 8 and 2, and 16 needs 1 and 2.
                NeighborInfo n = originNode.NeighborInfos[i];
                if ((n.Edge & 240) > 0)
                {
                    if (((n.Edge & 128) > 0) && ((edges & 8) == 0))
                    {
                        edges &= ~(int)(n.Edge);
                    }
                    if (((n.Edge & 128) > 0) && ((edges & 4) == 0))
                    {
                        edges &= ~(int)(n.Edge);
                    }
                    if (((n.Edge & 64) > 0) && ((edges & 1) == 0))
                    {
                        edges &= ~(int)(n.Edge);
                    }
                    if (((n.Edge & 64) > 0) && ((edges & 4) == 0))
                    {
                        edges &= ~(int)(n.Edge);
                    }
                    if (((n.Edge & 32) > 0) && ((edges & 8) == 0))
                    {
                        edges &= ~(int)(n.Edge);
                    }
                    if (((n.Edge & 32) > 0) && ((edges & 2) == 0))
                    {
                        edges &= ~(int)(n.Edge);
                    }
                    if (((n.Edge & 16) > 0) && ((edges & 1) == 0))
                    {
                        edges &= ~(int)(n.Edge);
                    }
                    if (((n.Edge & 16) > 0) && ((edges & 2) == 0))
                    {
                        edges &= ~(int)(n.Edge);
                    }
                }
            }
            return edges;
        }

        /// <summary>
        /// Unknown positions are ignored. The outer neighbor is held in deleteTemp because the
        /// inner lookups overwrite temp while its NeighborInfos are still being iterated.
        /// </summary>
        public void Delete(Int3 pos)
        {
            if (overlayGraph.TryGetValue(pos, out toDelete) == true)
            {
                // need to update the neighbors
                foreach (NeighborInfo n in toDelete.NeighborInfos)
                {
                    if (overlayGraph.TryGetValue(n.Pos, out deleteTemp) == true)
                    {
                        RecomputeNeighbors(deleteTemp);
                        foreach (NeighborInfo n2 in deleteTemp.NeighborInfos)
                        {
                            if (overlayGraph.TryGetValue(n2.Pos, out temp) == true)
                            {
                                RecomputeNeighbors(temp);
                            }
                        }            
                    }
                }
                // OnDelete runs before removal, so the node can still be found by position while
                // it runs.
                toDelete.OnDelete();
                overlayGraph.Remove(pos);
                toDelete = null;
            }
        }

        private void RecomputeNeighbors(OverlayNode node)
        {
            node.Neighbors = FindEdges(node);
        }

        /// <summary>
        /// GetOrCreate computed the masks with the node's previous move value. After the new value
        /// is set, both rings of neighbors and finally the node itself are recomputed.
        /// </summary>
        public void SetMoveOverlay(Int3 pos, int move)
        {
            GetOrCreate(pos).MoveOverlay = move;
            foreach (NeighborInfo n in overlayGraph[pos].NeighborInfos)
            {
                if (overlayGraph.TryGetValue(n.Pos, out temp))
                {
                    RecomputeNeighbors(temp);
                    foreach (NeighborInfo n2 in overlayGraph[n.Pos].NeighborInfos)
                    {
                        if (overlayGraph.TryGetValue(n2.Pos, out temp))
                        {
                            RecomputeNeighbors(temp);
                        }
                    }
                }     
            }
            if (overlayGraph.TryGetValue(pos, out temp))
            {                
                RecomputeNeighbors(temp);
            }
        }

        public void SetCoverOverlay(Int3 pos, CoverGrouping cover)
        {
            // Creates the node if needed. Cover plays no part in FindEdges, so no masks are
            // recomputed.
            GetOrCreate(pos).Cover = cover;
        }

        /// <summary>
        /// Sets every node's MoveOverlay to 4 and clears its cover without recomputing masks.
        /// Writing node properties during enumeration does not change the dictionary, so the loop
        /// does not throw.
        /// </summary>
        public void ResetMoves()
        {
            foreach (KeyValuePair<Int3, OverlayNode> kvp in overlayGraph)
            {
                overlayGraph[kvp.Value.Pos].MoveOverlay = 4;
                SetCoverOverlay(kvp.Value.Pos, null);
            }
        }
    }
}
