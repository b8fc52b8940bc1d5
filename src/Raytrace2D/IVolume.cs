using UnityEngine;

namespace Raytrace2D
{
	/// <summary>
	/// A volume that blocks light: a ray hits it or not; it knows the shadow caster it stands for.
	/// </summary>
	public interface IVolume
	{
		ShadowCaster Caster { get; }
		bool Raycast(Ray ray);
	}
}
