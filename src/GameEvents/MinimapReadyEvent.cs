/*
 * Carries the rendered minimap texture and whether it is zoomed.
 */
using UnityEngine;

namespace GameEvents
{
    public class MinimapReadyEvent : GameEvent
    {
        public RenderTexture Minimap;
        public bool IsZoomed;
    }
}
