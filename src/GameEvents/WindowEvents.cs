/*
 * WindowConfigEvent builds a Window from its assets on the first read unless one was set, and
 * returns that same instance afterwards.
 */
using UnityEngine;

namespace GameEvents
{
    public class WindowAnimateEvent : GameEvent {
        public Window Window;
    }

    public class WindowConfigEvent : GameEvent {
        private Window window;
        public Window Window {
            get {
                if (window == null) {
                    window = new Window { WindowAsset = WindowAsset, EffectsAsset = EffectAsset };
                }
                return window;
            }
            set {
                window = value;
            }
        }
        /// <summary>
        /// These getters are private, so only Window reads them. Set both before the first Window
        /// read, or the cached Window misses them.
        /// </summary>
        public WindowAsset WindowAsset { private get; set; }
        public WindowEffectsAsset EffectAsset { private get; set; }
    }
}
