/*
 * Fires a repeating beam by restarting a ring of trail animators one after another for the firing
 * duration. An optional hit effect is shown at the target during firing, and an optional prefab is
 * spawned there when firing ends. SetEquipment must be given an Equipment before Fire, because
 * Fire reads its MaxHits stat to pace the trails. Awake hides every trail and the hit object, so
 * they appear only while firing.
 */
using UnityEngine;
using System.Collections;

public class MultiProjectileBeam : MonoBehaviour, IProjectile
{
    [SerializeField] Animator[] trailAnims;
    [SerializeField] ParticleSystem hitEffect;
    [SerializeField] GameObject hitEffectGO;
    [SerializeField] GameObject leaveBehind;

    Equipment weapon;

    void Awake()
    {
        if (trailAnims == null)
        {
            trailAnims = GetComponentsInChildren<Animator>();
        }
        foreach (var animator in trailAnims)
        {
            animator.gameObject.SetActive(false);
        }

        // With no separate hit object assigned, the particle system's own GameObject is used.
        if (!hitEffectGO && hitEffect) { hitEffectGO = hitEffect.gameObject; }
        if (hitEffectGO) { hitEffectGO.SetActive(false); }
    }

    public IEnumerator Fire(Vector3 target, float duration)
    {
        if (hitEffectGO)
        {
            hitEffectGO.SetActive(true);
            hitEffectGO.transform.position = target;
        }
        if (hitEffect) { hitEffect.Play(); }
        float distance = Vector3.Distance(transform.position, target);

        float timer = 0;
        // This is the gap between trail restarts: half the duration per hit, capped at 0.15s. For
        // example, a duration of 1 with MaxHits 5 gives min(0.15, 1 / 10) = 0.1.
        float trailDelay = Mathf.Min(.15f, duration / (weapon.GetStatValue(PlayerStat.Type.MaxHits) * 2f));
        // Starting at the full delay makes the first trail start on the first pass of the loop.
        float trailTimer = trailDelay;
        int trailIndex = 0;

        Debug.LogFormat("MultiProjectileBeam fire at {0} for {1}s with each shot {2}s max hits {3}", target, duration, trailDelay, weapon.GetStatValue(PlayerStat.Type.MaxHits));

        // calculate trail scaling for each trail
        foreach(var trail in trailAnims)
        {
            var g = trail.gameObject;
            // The trail is briefly activated so its sprite can be measured and its scale set. It
            // is then hidden again until the loop starts it.
            g.SetActive(true);
            var scaler = g.gameObject.GetComponent<ScalingTexture>();
            var sr = g.gameObject.GetComponent<SpriteRenderer>();
            // A missing sprite falls back to a length of 2 units.
            float length = sr.sprite != null ? sr.sprite.rect.xMax / sr.sprite.pixelsPerUnit: 2;
            scaler.SetScale(new Vector2(distance / length, 1));
            g.gameObject.SetActive(false);
        }

        while(timer < duration)
        {
            yield return null;
            if (trailAnims.Length > 0 && trailTimer >= trailDelay)
            {
                // kill the trail that we'd start anyway to make sure it starts from beginning
                if (trailAnims[trailIndex] != null)
                {
                    if (trailAnims[trailIndex].gameObject.activeInHierarchy)
                    {
                        trailAnims[trailIndex].SetBool("Fade",false);
                        trailAnims[trailIndex].gameObject.SetActive(false);
                    }
                    // The frame spent between deactivation and reactivation is not added to either
                    // timer.
                    yield return null;
                    trailAnims[trailIndex].gameObject.SetActive(true);
                    trailAnims[trailIndex].SetBool("Fade", true);
                }
                // Wraps back to the first trail after the last one, so trails cycle in order.
                if (++trailIndex >= trailAnims.Length) { trailIndex = 0; }
                trailTimer = 0;
            }
            timer += Time.deltaTime;
            trailTimer += Time.deltaTime;
        }

        if (leaveBehind)
        {
           // The leave-behind prefab is spawned at the target only after the full duration has
           // elapsed.
           UIUtils.InstantiatePrefab(leaveBehind,null, target);
        }
        if (hitEffect) { hitEffect.Stop(); }
        if (hitEffectGO) { hitEffectGO.SetActive(false); }
    }

    public void SetEntity(IEntity entity)
    {
    }

    public void SetEquipment(IEquipment equipment)
    {
        weapon = equipment as Equipment;
    }
}
