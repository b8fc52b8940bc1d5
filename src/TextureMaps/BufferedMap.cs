/*
 * Collects pixel writes in a Color array and copies them to a wrapped TextureMap only when Apply
 * is called. GetPixel therefore shows the last applied state, while GetBufferedPixel shows pending
 * writes.
 */
using System;
using System.Collections.Concurrent;
using UnityEngine;

namespace TextureMaps
{
    public class BufferedMap : ITextureMap, IDisposable
    {
        private Color[] buffer;
        private TextureMap textureMap;

        public Texture2D Texture => textureMap.Texture;
        public int width => textureMap.width;
        public int height => textureMap.height;

        public BufferedMap(int width, int height)
        {
            textureMap = new TextureMap(width, height);
            buffer = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color)
        {
            // Indexes row by row from the bottom row, matching Unity's pixel array order: at width
            // 4, pixel (1, 2) is index 9.
            buffer[y * Texture.width + x] = color;
        }

        public void SetPixels(Color[] colors)
        {
            // Clones the array so that later edits by the caller do not reach the buffer.
            buffer = (Color[])colors.Clone();
        }

        public Color GetPixel(int x, int y)
        {
            return textureMap.GetPixel(x, y);
        }

        public Color GetBufferedPixel(int x, int y)
        {
            return buffer[y * Texture.width + x];
        }

        public void Apply()
        {
            textureMap.SetPixels(buffer);
            textureMap.Apply();
        }

        public void LoadImage(byte[] data)
        {
            textureMap.LoadImage(data);
            // LoadImage can resize the texture, so the buffer is refilled from it to keep both
            // sizes and contents in step.
            buffer = textureMap.Texture.GetPixels();
        }

        public byte[] EncodeToPNG()
        {
            return textureMap.EncodeToPNG();
        }

        public void Dispose()
        {
            textureMap.Dispose();
        }
    }
}
