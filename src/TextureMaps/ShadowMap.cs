/*
 * Keeps a black-and-white visibility texture in which each pixel is either fixed as visible or
 * hidden, or coloured by how many shadow casters cover it. Casters are added pixel by pixel and
 * remembered per caster, so RemoveCaster can undo just the pixels that caster touched. Every
 * change goes to a BufferedMap and reaches the texture only on Apply.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;

namespace TextureMaps
{
    public class ShadowMap : IDisposable
    {
        public const int ApproxMaxCastersPerPixel = 10;

        private BufferedMap textureMap;
        private Dictionary<ShadowCaster, List<GridVector>> casters;
        /// <summary>
        /// Per-pixel state: -1 marks a static pixel whose colour casters never change, 0 means no
        /// caster, and a positive value counts the covering casters.
        /// </summary>
        private int[,] pixels;

        public Texture2D Texture => textureMap.Texture;
        public int width => textureMap.width;
        public int height => textureMap.height;

        public ShadowMap(int width, int height)
        {
            textureMap = new BufferedMap(width, height);
            // Caster keys are matched through ShadowCasterComparer rather than default equality.
            casters = new Dictionary<ShadowCaster, List<GridVector>>(new ShadowCasterComparer());
            pixels = new int[width, height];
        }

        public void SetStaticVisibility(int x, int y, bool isVisible)
        {
            pixels[x, y] = -1;
            textureMap.SetPixel(x, y, isVisible ? Color.white : Color.black);
        }

        public void SetNoCasters(int x, int y)
        {
            pixels[x, y] = 0;
            updatePixelState(x, y);
        }

        public void AddCasterAtPixel(int x, int y, ShadowCaster caster)
        {
            if (pixels[x, y] != -1)
            {
                // Adding the same caster twice at one pixel records the position twice and counts
                // 2, and RemoveCaster later subtracts twice, so the count stays balanced.
                safeAddCasterEntry(x, y, caster);
                pixels[x, y] += 1;
                updatePixelState(x, y);
            }
        }

        public void RemoveCaster(ShadowCaster caster)
        {
            if (casters.ContainsKey(caster))
            {
                foreach (var position in casters[caster])
                {
                    if (pixels[position.X, position.Y] != -1)
                    {
                        // With two casters on a pixel the count drops from 2 to 1 and the pixel
                        // stays black; removing the second drops it to 0 and turns it white.
                        pixels[position.X, position.Y] -= 1;
                        updatePixelState(position.X, position.Y);
                    }
                }

                casters.Remove(caster);
            }
        }

        public void Apply()
        {
            textureMap.Apply();
        }

        public void Dispose()
        {
            textureMap.Dispose();
        }

        private void safeAddCasterEntry(int x, int y, ShadowCaster caster)
        {
            if (!casters.ContainsKey(caster))
            {
                casters.Add(caster, new List<GridVector>());
            }

            casters[caster].Add(new GridVector(x, y));
        }

        private void updatePixelState(int x, int y)
        {
            if (pixels[x, y] != -1)
            {
                if (pixels[x, y] > 0)
                {
                    textureMap.SetPixel(x, y, Color.black);
                }
                else
                {
                    textureMap.SetPixel(x, y, Color.white);
                }
            }
        }
    }
}
