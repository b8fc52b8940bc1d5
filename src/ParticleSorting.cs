/*
 * On every enable, puts the particle renderer on the Weapons sorting layer at order 0 and turns
 * emission back on.
 */
using UnityEngine;

public class ParticleSorting: MonoBehaviour
{
	Renderer particles;
	ParticleSystem.EmissionModule emitter;

	void Awake()
	{
		ParticleSystem ps = GetComponent<ParticleSystem>();
		particles = ps.GetComponent<Renderer>();
		emitter = ps.emission;
	}

	void OnEnable()
	{
		particles.sortingLayerName = "Weapons";
		particles.sortingOrder = 0;
		emitter.enabled = true;
	}
}
