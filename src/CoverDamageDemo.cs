/*
 * When the trailer camera reaches the configured point, the first spawned player damages the
 * destructible cover object four times, three seconds apart.
 */
using System.Collections;
using UnityEngine;
using GameEvents;

public class CoverDamageDemo : DemoManager
{
    [SerializeField]
    private GameObject coverObject;
    [SerializeField]
    private TrailerCameraPoint point;

    protected override void initialSetup()
    {
    }

    protected override void onTrailerExecute(TrailerExecuteEvent e)
    {
        if(e.Element == point)
        {
            // demoPlayers is filled in SetupMission before SceneStartEvent, and that event is what
            // starts the trailer camera raising point events.
            StartCoroutine(damageCover(demoPlayers[0]));
        }
    }

    /// <summary>
    /// Raises four DamageEvents against the cover's entity with 3 s waits between them, so the last
    /// one lands 9 s after the first; with no attacker or no cover object nothing is raised.
    /// </summary>
    protected IEnumerator damageCover(Character attacker)
    {
        if(attacker != null && coverObject != null)
        {
            Events.instance.Raise(new DamageEvent()
            {
                Target = coverObject.GetComponent<DestructibleCover>().Entity,
                Attacker = attacker
            });

            yield return new WaitForSeconds(3);

            Events.instance.Raise(new DamageEvent()
            {
                Target = coverObject.GetComponent<DestructibleCover>().Entity,
                Attacker = attacker
            });

            yield return new WaitForSeconds(3);

            Events.instance.Raise(new DamageEvent()
            {
                Target = coverObject.GetComponent<DestructibleCover>().Entity,
                Attacker = attacker
            });

            yield return new WaitForSeconds(3);

            Events.instance.Raise(new DamageEvent()
            {
                Target = coverObject.GetComponent<DestructibleCover>().Entity,
                Attacker = attacker
            });
        }
    }
}
