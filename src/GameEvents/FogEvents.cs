/*
 * Fog clipping events: one carries a clipped object, the other a character plus a flag.
 */
using UnityEngine;

namespace GameEvents {
	public class FogToggleClippingEvent : GameEvent {
		public FogSystem.IFogClipped Clipped;
	}

	public class FogCharacterClippingEvent : GameEvent {
		public Character Character;
		public bool Clipped;
	}	
}
