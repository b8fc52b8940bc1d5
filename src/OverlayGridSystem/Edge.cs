namespace OverlayGridSystem
{
    /// <summary>
    /// Bits of an overlay cell's neighbour mask: the sides in the low nibble (mask 15),
    /// the corners in the high nibble (mask 240); a corner lies between the two sides it names.
    /// </summary>
    public static class Edge
    {
        public const int E = 1;
        public const int S = 2;
        public const int N = 4;
        public const int W = 8;
        public const int SE = 16;
        public const int SW = 32;
        public const int NE = 64;
        public const int NW = 128;
    }
}
