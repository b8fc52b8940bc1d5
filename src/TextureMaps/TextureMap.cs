/*
 * Wraps a Unity Texture2D in RGB24 format, with no mipmaps and bilinear filtering, and passes
 * pixel writes, reads, image loading and PNG encoding straight through.
 */
using System;
using UnityEngine;

namespace TextureMaps
{
    public class TextureMap : ITextureMap, IDisposable
    {
        private Texture2D texture;

        public Texture2D Texture => texture;
        public int width => texture.width;
        public int height => texture.height;

        public TextureMap(int width, int height)
        {
            texture = new Texture2D(width, height, TextureFormat.RGB24, false);
            texture.filterMode = FilterMode.Bilinear;
        }

        /// <summary>
        /// Writes change only the CPU-side copy; the GPU sees them after Apply.
        /// </summary>
        public void SetPixel(int x, int y, Color color)
        {
            texture.SetPixel(x, y, color);
        }

        public void SetPixels(Color[] colors)
        {
            texture.SetPixels(colors);
        }

        public Color GetPixel(int x, int y)
        {
            return texture.GetPixel(x, y);
        }

        public void Apply()
        {
            texture.Apply();
        }

        public void LoadImage(byte[] data)
        {
            texture.LoadImage(data);
        }

        public byte[] EncodeToPNG()
        {
            return texture.EncodeToPNG();
        }

        public void Dispose()
        {
            // Destroys the texture at once, so neither this object nor any BufferedMap or
            // ShadowMap built on it may be used afterward.
            UnityEngine.Object.DestroyImmediate(texture);
        }
    }
}
