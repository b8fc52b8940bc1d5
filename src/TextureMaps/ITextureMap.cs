using UnityEngine;

namespace TextureMaps
{
    /// <summary>
    /// A map kept in a texture, one pixel a grid cell (the fog of war's explored and visible layers).
    /// </summary>
    public interface ITextureMap
    {
        void SetPixel(int x, int y, Color color);
        void SetPixels(Color[] colors);
        Color GetPixel(int x, int y);
    }
}
