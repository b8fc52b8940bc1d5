/*
 * A projectile view that stretches a trail sprite from its position to the target and drives
 * trail, hit and mask animators through bool flags. Each flag is skipped when its animator is
 * missing or not initialized. Fire scales the texture, raises the fade and mask flags, and then
 * runs the hit sequence, which starts the particle system a quarter of the way in. Disabling the
 * object resets fade and hit and calls the completion callback.
 */
using UnityEngine;
using System.Collections;
using System;

public class ProjectilePath : MonoBehaviour, IProjectile {
    [SerializeField] Animator trailAnim;
    [SerializeField] Animator hitAnim;
    [SerializeField] Animator maskAnim;

    ParticleSystem ps;
    SpriteRenderer sr;
    ScalingTexture scaler;
    float spriteLength;
    Action onComplete;

    bool fade
    {
        set
        {
            if (trailAnim != null && trailAnim.isInitialized)
            {
                trailAnim.SetBool("Fade", value);
            }
        }
    }

    bool hit
    {
        set
        {
            if (hitAnim != null && hitAnim.isInitialized)
            {
                hitAnim.SetBool("Hit", value);
            }
        }
    }

    bool fire
    {
        set
        {
            if (maskAnim != null && maskAnim.isInitialized)
            {
                maskAnim.SetBool("Mask", value);
            }
        }
    }

    void Awake()
    {
        if(trailAnim == null) 
        {
            trailAnim = GetComponentInChildren<Animator>();
        }
        scaler = GetComponent<ScalingTexture>();
        sr = GetComponentInChildren<SpriteRenderer>();
        ps = GetComponentInChildren<ParticleSystem>();
        spriteLength = sr.sprite.rect.xMax / sr.sprite.pixelsPerUnit;
    }

    void OnEnable()
    {
        // Stopping particles on enable means they appear only when showHitAnimation plays them.
        if(ps != null && ps.isPlaying)
        {
            ps.Stop();
        }
    }

    void OnDisable()
    {
        fade = false;
        hit = false;
        if (onComplete != null)
        {
            onComplete();
        }
    }

	public IEnumerator Fire(Vector3 target, float duration)
    {
        float distance = Vector3.Distance(transform.position, target);
        scaler.SetScale(new Vector2(distance/spriteLength, 1));
        fade = true;
        fire = true;
        // Fire ends only when the hit sequence has finished.
        yield return StartCoroutine(showHitAnimation(duration));
	}

    public void SetEntity(IEntity entity)
    {
    }

    public void SetEquipment(IEquipment equipment)
    {    
    }

    IEnumerator showHitAnimation(float duration)
    {
        hit = true;
        
        // The duration is split so the two waits add up to it: a duration of 2 gives 0.5s before
        // the particles and 1.5s after.
        float sparkDuration = duration /4;
        float sparkStop = duration - sparkDuration;
        yield return new WaitForSeconds(sparkDuration);
        if(ps != null)
        {
            ps.Play();
        }
        yield return new WaitForSeconds(sparkStop);
        hit = false;
    }
}
