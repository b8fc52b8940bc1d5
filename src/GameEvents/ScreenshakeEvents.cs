/*
 * Payloads for camera shake and rumble on firing and kicks, plus enemy-hidden and revive notices.
 * Shake values are clamped when read and, when unset, are derived from the weapon or the fire
 * duration.
 */
using DG.Tweening;
using UnityEngine;

namespace GameEvents
{
	public class FireShakeEvent : GameEvent 
	{
		public float FireDuration = 0.5f;

		private float shakeStrength = 0.35f;
		/// <summary>
		/// Default is 0.35, max is 0.65, min is 0.1
		/// </summary>
		public float ShakeStrength
        {
			get
            {
				// A weapon overrides any assigned strength, using Attack × 0.05 clamped to
				// 0.1–0.65. For example, Attack 10 gives 0.5, Attack 20 gives 1.0 clamped to 0.65,
				// and Attack 1 gives 0.05 raised to 0.1.
				if (Weapon != null)
				{
					return Mathf.Clamp(Weapon.Attack * 0.05f, 0.1f, 0.65f);
				}
				return Mathf.Clamp(shakeStrength, 0.1f, 0.65f);
            }
			set
            {
				shakeStrength = value;
            }
        }

		public IWeapon Weapon;

		private float? shakeDuration;
		/// <summary>
		/// An assigned duration is clamped to 0.1–0.75; otherwise the value is FireDuration minus
		/// 0.1, so the default 0.5 gives 0.4 and a FireDuration of 2 gives 0.75.
		/// </summary>
		public float ShakeDuration
        {
            get
            {
				if (shakeDuration != null)
                {
					return Mathf.Clamp(shakeDuration.Value, 0.1f, 0.75f);
				}
				return Mathf.Clamp(FireDuration - 0.1f, 0.1f, 0.75f);
            }
            set
            {
				shakeDuration = value;
            }
        }
	}

	public class FireRumbleEvent : GameEvent 
	{ 
		public float RumbleStrength = 0.5f;
		public float RumbleDuration = 0.5f;
	}

	public class KickShakeEvent : FireShakeEvent
    {
		public Vector3 Facing;
    }

	public class EnemyHiddenEvent : GameEvent 
	{
		public Character Character;
	}

	public class ReviveEvent : GameEvent 
	{
		public Character Character;
	}
}
