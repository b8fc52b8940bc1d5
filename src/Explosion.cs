/*
 * Shows an area explosion and then delivers its damage. SetEntity or SetWeapon must supply the
 * weapon first. ShowExplosion instantiates the prefab, plays its particles, sizes the collider and
 * light to the area, and raises focus, impact and shake events. After the given duration it raises
 * the real DamageEvent, then a second later pauses the particles, calls the callback and destroys
 * the instance. Outside arena and test scenes the component removes itself.
 */
using UnityEngine;
using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using System;

public class Explosion : ParticleEffect
{
    [SerializeField]
    public GameObject explosionPrefab;
    private GameObject centerParticles;
    private GameObject middleParticles;
    private GameObject outerParticles;
    private GameObject explosion;
    [SerializeField]
    public int particleMultiplier = 10;

    private Collider2D coll;
    private IWeapon weapon;
    private IEntity entity;

    private LightSource light;
    private Animator lightAnim;

    /// <summary>
    /// Setter-only. It turns the light object on or off and, once the light's animator is
    /// initialized, drives its "Explode" flag.
    /// </summary>
    private bool explode
    {
        set
        {
            if (light != null)
            {
                light.gameObject.SetActive(value);
            }

            if (lightAnim != null && lightAnim.isInitialized)
            {
                lightAnim.SetBool("Explode", value);
            }
        }
    }

    // Use this for initialization
    void Awake()
    {
        if (!GameManager.IsArenaScene && !GameManager.IsTestScene)
        {
            // Destroy(this) removes only this component, not its game object.
            Destroy(this);
            return;
        }
    }

    public void SetWeapon(IWeapon weapon)
    {
        this.weapon = weapon;
    }

    public void SetEquipment(IEquipment equipment)
    {
        if (equipment is IWeapon)
        {
            SetWeapon((IWeapon)equipment);
        }
    }

    public void SetEntity(IEntity entity)
    {
        this.entity = entity;
        // An AreaDamage entity is pointed at this game object.
        if (entity is AreaDamage)
        {
            ((AreaDamage)entity).Object = gameObject;
        }
        // The weapon comes from the entity; for environment objects that is a new ExplosiveCover
        // each time.
        SetWeapon(entity.Weapon);
    }

    public IEnumerator ShowExplosion(Vector3 position, float duration, Action onComplete = null)
    {
        createExplosion();
        // A weapon without attack uses a radius of 1.
        var radius = weapon.Attack > 0 ? weapon.AreaAttackRange : 1;
        if (centerParticles != null)
        {
            playParticles(centerParticles);
        }
        if (middleParticles != null)
        {
            playParticles(middleParticles);

        }
        if (outerParticles != null)
        {
            playParticles(outerParticles);
        }
        if (outerParticles == null && middleParticles == null && centerParticles == null)
        {

            // Fallback for prefabs without named groups: the shape radius becomes the area range,
            // and the particle cap is range times multiplier only when the range is above 1. For
            // example, range 3 with multiplier 10 caps at 30 particles, while range 1 keeps the
            // prefab's own cap.
            setParticleNumbers(explosion, weapon.AreaAttackRange, (int)(weapon.AreaAttackRange > 1 ? weapon.AreaAttackRange * particleMultiplier : 0));
            playParticles(explosion);
        }
        if (coll != null) coll.transform.localScale = new Vector3(radius, radius, 0);


        // The damage event is built here but raised only after the full duration, well after the
        // impact event.
        var damage = new GameEvents.DamageEvent()
        {
            Attacker = entity,
            TargetLocation = position
        };
        // raise focus on event
        if (weapon.Attack > 0 && weapon.WeaponType == WeaponType.Area)
        {
            GameEvents.Events.instance.Raise(new GameEvents.FocusOnEvent()
            {
                Target = transform
            });
        }
        GameEvents.Events.instance.Raise(new GameEvents.DamageImpactEvent()
        {
            DamageEvent = damage
        });
        if (weapon.Attack > 0 && weapon.WeaponType == WeaponType.Area)
        {
            GameEvents.Events.instance.Raise(new GameEvents.FireShakeEvent()
            {
                Weapon = weapon,
                FireDuration = duration
            });
        }
        if (weapon.ExplosionClip != null)
        {
            SoundManager.PlayClip(weapon.ExplosionClip);
        }
        // An animated light plays its Explode animation. A plain light is instead shown, scaled to
        // the radius, for 0.2 seconds.
        if (lightAnim != null)
        {
            explode = true;
        }
        else if (light != null)
        {
            light.gameObject.SetActive(true);
            light.transform.localScale = new Vector3(radius, radius, 0);
        }

        yield return new WaitForSeconds(.2f);
        if (lightAnim == null)
        {
            if (light != null) light.gameObject.SetActive(false);
        }

        // Together with the earlier 0.2-second wait, damage lands once duration has passed since
        // the effect started.
        yield return new WaitForSeconds(duration - .2f);
        GameEvents.Events.instance.Raise(damage);

        // One second after the damage, the light is switched off and any looping particles are
        // paused before cleanup.
        yield return new WaitForSeconds(1f);

        explode = false;

        // disable any looping particle effects
        if (centerParticles != null)
        {
            pauseParticles(centerParticles);

        }
        if (middleParticles != null)
        {
            pauseParticles(middleParticles);
        }
        if (outerParticles != null)
        {
            pauseParticles(outerParticles);
        }
        if (onComplete != null)
        {
            onComplete();
        }
        // Only the instantiated explosion is destroyed; this component stays.
        GameObject.Destroy(explosion);
    }

    /// <summary>
    /// Places a new prefab instance at this object's position and caches its collider, light, light
    /// animator and the named particle groups. The light and groups are switched off or paused so
    /// nothing shows before ShowExplosion starts them. Without a prefab, nothing is created.
    /// </summary>
    private void createExplosion()
    {
        if (explosionPrefab)
        {
            explosion = UIUtils.InstantiatePrefab(explosionPrefab);
            explosion.transform.localPosition = transform.position;
            coll = explosion.GetComponentInChildren<Collider2D>();
            light = explosion.GetComponentInChildren<LightSource>();
            if (light != null)
            {
                lightAnim = light.gameObject.GetComponent<Animator>();
            }
            centerParticles = findParticleTransform(explosion.transform, "center");
            middleParticles = findParticleTransform(explosion.transform, "middle");
            outerParticles = findParticleTransform(explosion.transform, "outer");
            if (light != null)
                light.gameObject.SetActive(false);
            if (centerParticles != null)
            {
                pauseParticles(centerParticles);
            }
            if (middleParticles != null)
            {
                pauseParticles(middleParticles);
            }
            if (outerParticles != null)
            {
                pauseParticles(outerParticles);
            }
        }
    }

}
