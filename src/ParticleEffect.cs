/*
 * Base class with helpers that act on every ParticleSystem under a given object: play, pause,
 * resize and cap them, and find named child groups. The pause and play helpers return early on a
 * null object, and setParticleNumbers skips a missing one.
 */
using UnityEngine;

public abstract class ParticleEffect : MonoBehaviour
{
    protected void setParticleNumbers(GameObject particleGo, float radius, int max)
    {

        if (particleGo)
        {

            var systems = particleGo.GetComponentsInChildren<ParticleSystem>();
            foreach (var particleSystem in systems)
            {
                // A max of zero or less leaves each system's own particle cap unchanged.
                if (max > 0)
                {
                    particleSystem.maxParticles = max;
                }
                // The shape module is a struct handle that forwards to its system, so setting
                // radius on this local copy still takes effect.
                var shape = particleSystem.shape;
                shape.radius = radius;
            }
        }
    }
    protected void pauseParticles(GameObject particleGo)
    {

        if (particleGo == null) return;
        var systems = particleGo.GetComponentsInChildren<ParticleSystem>();
        foreach (var particleSystem in systems)
        {
            // Only running systems are paused, so stopped ones stay stopped.
            if (particleSystem.isPlaying)
            {
                particleSystem.Pause();
            }
        }
    }

    protected void playParticles(GameObject particleGo)
    {
        if (particleGo == null) return;
        var systems = particleGo.GetComponentsInChildren<ParticleSystem>();
        foreach (var particleSystem in systems)
        {
            particleSystem.Play();
        }
    }

    protected GameObject findParticleTransform(Transform parent, string name)
    {
        // Returns null when no transform with that name is found under parent.
        var particles = Utils.FindTransform(parent, name);
        if (particles != null)
        {
            return particles.gameObject;
        }
        return null;
    }
}
