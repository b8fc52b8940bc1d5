/*
 * Decides whether points are lit by one light in a 2D scene. The constructor caches layer masks,
 * the light position raised to its height in z, and the wall, ceiling or door collider the light
 * stands in. It also caches box volumes for the shadow casters inside a given area. IsLitStatic
 * uses 2D linecasts against the wall and ceiling layers, while IsLitDynamic casts a 3D ray against
 * the cached volumes and reports the casters that block it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Raytrace2D
{
	public class RayTracer
	{
		private const float StandardWallHeight = 3f;

		public int wallMask;
		public int ceilingMask;
		public int doorMask;
		public int environmentMask;
			
		private LightSource lightSource;
		private Vector3 light3DPos;
		private Collider2D lightInObstacle;
		private List<IVolume> volumes = new List<IVolume>();

		/// <summary>
		/// Preallocated buffers for the non-allocating physics queries: one overlap hit is enough
		/// to answer, and two linecast slots are enough to tell a single blocker from several.
		/// </summary>
		private Collider2D[] overlapResults = new Collider2D[1];
		private RaycastHit2D[] linecastResults = new RaycastHit2D[2];

		public RayTracer(LightSource light, Vector3 lightCornerA, Vector3 lightCornerB)
		{
			wallMask = LayerMask.GetMask(new string[] { "WallCollision" });
			ceilingMask = LayerMask.GetMask(new string[] { "CeilingCollision" });
			doorMask = LayerMask.GetMask(new string[] { "DoorCollision" });
			environmentMask = LayerMask.GetMask(new string[] { "Environment" });

			lightSource = light;
			light3DPos = light.ProjectedOnGround.position + new Vector3(0f, 0f, light.Height);
			// Remembers the obstacle the light sits inside, so a later hit on that same collider
			// can still count as lit.
			lightInObstacle = Physics2D.OverlapPoint(light.ProjectedOnGround.position, wallMask | ceilingMask | doorMask);

			var overlapping = Physics2D.OverlapAreaAll(lightCornerA, lightCornerB, environmentMask);
			foreach (Collider2D c in overlapping)
			{
				var box = c as BoxCollider2D;
				var shadowCaster = c.GetComponent<ShadowCaster>();
				if (box != null && shadowCaster != null)
				{
					var volume = new BoxVolume(shadowCaster, box, shadowCaster.Height, shadowCaster.ScaleBase);
					// Volumes that enclose the raised light are dropped, since they would
					// intersect every ray cast from it.
					if (!volume.Contains(light3DPos))
					{
						volumes.Add(volume);
					}
				}
			}
		}

        public bool IsLitStatic(Vector3 worldPos)
        {
			// A point inside a wall, ceiling or door collider counts as lit.
			var overlaps = Physics2D.OverlapPointNonAlloc(worldPos, overlapResults, wallMask | ceilingMask | doorMask);
			if (overlaps > 0) {
				return true;
			}

			bool hitWall = false;
			// With a single wall hit, the point is lit only if that hit is the light's own
			// obstacle. The shared buffer is read here before the ceiling cast overwrites it.
			var wallLinecasts = Physics2D.LinecastNonAlloc(lightSource.ProjectedOnGround.position, worldPos, linecastResults, wallMask);
			if (wallLinecasts == 1)
            {
				hitWall = linecastResults[0].collider == lightInObstacle;
			}

			// The ceiling test repeats the line with both ends shifted by StandardWallHeight along
			// y.
			Vector3 lightPos = lightSource.ProjectedOnGround.position + new Vector3(0, StandardWallHeight, 0);
			Vector3 targetPos = worldPos + new Vector3(0, StandardWallHeight, 0);

			bool hitCeiling = false;
			var ceilingLinecasts = Physics2D.LinecastNonAlloc(lightPos, targetPos, linecastResults, ceilingMask);
			if (ceilingLinecasts == 1)
			{
				hitCeiling = linecastResults[0].collider == lightInObstacle;
			}

			// No hits means lit, and a lone hit defers to the own-obstacle check. Two or more hits
			// in total mean dark, so one wall hit plus one ceiling hit is dark even if both are
			// the light's own obstacle.
			if (wallLinecasts == 1 && ceilingLinecasts == 0)
            {
				return hitWall;
            } else if (wallLinecasts == 0 && ceilingLinecasts == 1)
            {
				return hitCeiling;
            } else if (wallLinecasts + ceilingLinecasts > 1)
            {
				return false;
            }
			return true;
		}

		/// <summary>
		/// Adds the caster of every volume whose bounds are intersected by the ray from the raised
		/// light toward worldPos. The list is appended to and never cleared, so the point reports
		/// lit only if the list is empty on entry and no volume is hit.
		/// </summary>
		public bool IsLitDynamic(Vector3 worldPos, List<ShadowCaster> casters)
		{
			Ray ray = new Ray(light3DPos, worldPos - light3DPos);
			for (int i = 0; i < volumes.Count; i++)
			{
				if (volumes[i].Raycast(ray))
				{
					casters.Add(volumes[i].Caster);
				}
			}
			return casters.Count == 0;
		}
	}
}
