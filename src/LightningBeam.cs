/*
 * A projectile view that stretches a beam sprite from its own position to a target and flickers it
 * with a looping DOTween sequence. While it fires, it also sets "Hit" on each initialized hit
 * animator for the firing duration. Awake caches the sprite's length in world units, and Fire uses
 * that length to scale the texture. Disabling the object kills its tweens and calls the completion
 * callback.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using System;

public class LightningBeam : MonoBehaviour, IProjectile
{
    [SerializeField] Animator[] hitAnims;

    Action onComplete;
    ScalingTexture scaler;
    Sequence sequence;
    SpriteRenderer sr;
    float spriteLength;

    bool hit
    {
        set
        {
            foreach(var hitAnim in hitAnims)
            {
                if (hitAnim != null && hitAnim.isInitialized)
                {
                    hitAnim.SetBool("Hit", value);
                }
            }
        }
    }

    void Awake()
    {
        scaler = GetComponent<ScalingTexture>();
        sr = GetComponentInChildren<SpriteRenderer>();
        // This is the sprite's world length at scale 1: a rect ending at x=256 with 100 pixels per
        // unit gives 2.56 units.
        spriteLength = sr.sprite.rect.xMax / sr.sprite.pixelsPerUnit;
    }

    void OnEnable()
    {
    }

    void OnDisable()
    {
        DOTween.Kill(this);
        if (onComplete != null)
        {
            onComplete();
        }
    }

    void Start()
    {

    }

    public IEnumerator Fire(Vector3 target, float duration)
    {
        float distance = Vector3.Distance(transform.position, target);
        // The x scale makes the sprite span the distance, so 5.12 units over a 2.56-unit sprite
        // gives a scale of 2.
        scaler.SetScale(new Vector2(distance/spriteLength, 1));

        sequence = DOTween.Sequence();
        // Using this object as the id lets DOTween.Kill(this) in OnDisable find the sequence.
        sequence.SetId(this);
        sequence.Append(sr.transform.DOScale(new Vector3(sr.transform.localScale.x, -1, sr.transform.localScale.z), 0));
        sequence.AppendInterval(.1f);
        sequence.Append(sr.transform.DOScale(new Vector3(sr.transform.localScale.x, 1, sr.transform.localScale.z), 0));
        // A loop count of -1 repeats forever, so the flicker keeps running after Fire returns
        // until OnDisable kills it.
        sequence.SetLoops(-1, LoopType.Yoyo);
        sequence.Insert(0,sr.DOFade(1, 0));
        sequence.Insert(.05f,sr.DOFade(.5f, 0));
        sequence.Insert(.1f,sr.DOFade(1, 0));
        sequence.Play();

        hit = true;
        yield return new WaitForSeconds(duration);
        hit = false;
    }

    public void SetEntity(IEntity entity)
    {
    }

    public void SetEquipment(IEquipment equipment)
    {
    }

    public void SetOnComplete(Action onComplete)
    {
        this.onComplete = onComplete;
    }
}
