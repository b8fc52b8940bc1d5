/*
 * Axis-aligned 3D box built from a 2D collider, used for ray and point tests on behalf of a shadow
 * caster.
 */
using UnityEngine;

namespace Raytrace2D
{
	public class BoxVolume : IVolume
	{
		private Bounds bounds;

		public ShadowCaster Caster { get; private set; }

		/// <summary>
		/// The box keeps the collider's x/y center, scales its footprint by scale, and spans z from
		/// 0 to height, so a height of 3 centers it at z 1.5 with a depth of 3.
		/// </summary>
		public BoxVolume(ShadowCaster caster, Collider2D c, float height, float scale)
		{
			Caster = caster;

			bounds = new Bounds(new Vector3(c.bounds.center.x, c.bounds.center.y, height / 2f),
				new Vector3(c.bounds.size.x * scale, c.bounds.size.y * scale, height));
		}

		public bool Raycast(Ray ray)
		{
			return bounds.IntersectRay(ray);
		}

		public bool Contains(Vector3 point)
		{
			return bounds.Contains(point);
		}
	}
}
