using Pathfinding;

namespace OverlayGridSystem
{
    /// <summary>
    /// A neighbouring overlay cell: its position and the Edge bit it lies on.
    /// </summary>
    public struct NeighborInfo
    {
        public Int3 Pos;
        public int Edge;
    }
}
