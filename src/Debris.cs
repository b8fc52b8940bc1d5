/*
 * Plays one of three child particle effects for a piece of cover, chosen by the damage phase
 * passed in. Awake finds the "damaged", "destroyed" and "hit" particle objects through helpers
 * inherited from ParticleEffect and pauses each, so nothing plays until ShowDebris picks one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Debris : ParticleEffect
{
    private GameObject damagedParticles;
    private GameObject destroyedParticles;
    private GameObject hitParticles;

    private void Awake()
    {
        damagedParticles = findParticleTransform(transform, "damaged");
        pauseParticles(damagedParticles);
        destroyedParticles = findParticleTransform(transform, "destroyed");
        pauseParticles(destroyedParticles);
        hitParticles = findParticleTransform(transform, "hit");
        pauseParticles(hitParticles);
    }

    public void ShowDebris(DestructibleCover.Phase phase)
    {
        StartCoroutine(showDebris(phase));
    }

    private IEnumerator showDebris(DestructibleCover.Phase phase)
    {
        if (phase == DestructibleCover.Phase.Destroyed)
        {
            playParticles(destroyedParticles);
        }
        else if (phase == DestructibleCover.Phase.Milestone)
        {
            playParticles(damagedParticles);
        }
        else
        {
            // Any phase other than Destroyed or Milestone falls back to the hit effect.
            playParticles(hitParticles);
        }

        yield return new WaitForSeconds(1f);
    }
}
