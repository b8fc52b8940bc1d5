/*
 * Runs a breakable piece of environment cover. It listens for DamageEvents, steps its sprite
 * through health-based states, and shows debris and explosions. At zero health it hides, darkens
 * its lights, drops collision, and raises CoverDestroyedEvent once. Damage is applied in a
 * coroutine at end of frame. A primary target shows damage messages, while a splash target waits a
 * second, and either then shows the context UI for three seconds. Most collaborators are created
 * or fetched on first access.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameEvents;
using UnityEngine;

public class DestructibleCover : Environment
{
    public enum Phase
    {
        Pristine,
        Damaged,
        Milestone,
        Destroyed
    }

    [SerializeField]
    private SpriteRenderer srSecondary;
    public GameObject ParticlePrefab;

    private IDamageable _damageObj;
    /// <summary>
    /// The entity must implement IDamageable, or this cast throws.
    /// </summary>
    private IDamageable damageObj
    {
        get
        {
            if (_damageObj == null && entity != null)
            {
                _damageObj = (IDamageable)entity;
            }
            return _damageObj;
        }
    }

    private HealthSlider healthSlider;
    private Dictionary<int, Sprite> _spriteStates;
    /// <summary>
    /// Maps health thresholds to sprites and needs at least two states. Example: healthMax 10 with
    /// 4 states gives an interval of 3.33 and the map {10:S0, 7:S1, 4:S2, 0:S3}. When thresholds
    /// collide, as with a small healthMax, later states overwrite earlier ones. Building the map
    /// applies the current state at once; this does not recurse, because the field is already set.
    /// </summary>
    private Dictionary<int, Sprite> spriteStates
    {
        get
        {
            if (_spriteStates == null && Asset != null && Asset.States != null && Asset.States.Length > 1)
            {
                _spriteStates = new Dictionary<int, Sprite>();
                _spriteStates[healthMax] = Asset.States[0];
                _spriteStates[0] = Asset.States[Asset.States.Length - 1];
                var healthInterval = (float)healthMax / (float)(Asset.States.Length - 1);
                for (var index = 1; index < Asset.States.Length - 1; index++)
                {
                    var hpValue = healthMax - Mathf.FloorToInt(healthInterval * index);
                    _spriteStates[hpValue] = Asset.States[index];
                }

                setInitialObjectState();
            }
            return _spriteStates;
        }
    }

    private Animator anim;

    private IContextUI _contextUI;
    private IContextUI contextUI
    {
        get
        {
            if (_contextUI == null)
            {
                _contextUI = GetComponentInChildren<IContextUI>();
            }
            return _contextUI;
        }
    }

    private Explosion _explosion;
    private Explosion explosion
    {
        get
        {
            if (_explosion == null && entity != null)
            {
                _explosion = GetComponent<Explosion>();
                if (_explosion != null)
                {
                    _explosion.SetEntity(entity);
                }
            }
            return _explosion;
        }
    }

    private Debris _debris;
    private Debris debris
    {
        get
        {
            if (_debris == null && ParticlePrefab != null)
            {
                // Created once, parented and centred; the prefab is expected to carry a Debris
                // component.
                var child = UIUtils.InstantiatePrefab(ParticlePrefab, transform);
                _debris = child.GetComponent<Debris>();
                _debris.transform.localPosition = Vector3.zero;
            }
            return _debris;
        }
    }

    private GameObject _particleSystem;
    private GameObject particleSystem
    {
        get
        {
            if (_particleSystem == null && Asset != null && Asset.Particles != null)
            {
                _particleSystem = UIUtils.InstantiatePrefab(Asset.Particles, transform);
            }
            return _particleSystem;
        }
    }

    private Phase phase;
    private bool isDestroyed;
    
    private int? _healthMax;
    /// <summary>
    /// The value is cached only once an entity exists; before that it returns 5 without caching.
    /// </summary>
    private int healthMax
    {
        get
        {
            if (_healthMax == null && entity != null)
            {
                _healthMax = StatCalculator.GetHealthMax(entity);
            }
            if (_healthMax != null)
            {
                return _healthMax.Value;
            }
            return 5;
        }
    }

    protected override void Awake()
    {
        anim = GetComponent<Animator>();
        // The read forces the particle prefab to be created before base.Awake runs.
        var uselessToInstantiateParticleSystem = particleSystem;
        base.Awake();
    }

    private void OnEnable()
    {
        // The handler is subscribed only while enabled, so disabled cover ignores damage.
        Events.instance.AddListener<DamageEvent>(onDamage);
    }

    private void OnDisable()
    {
        Events.instance.RemoveListener<DamageEvent>(onDamage);
    }

    /// <summary>
    /// Events are ignored when this cover is dead, when it is the attacker, or when it is not
    /// damaged; misses start no coroutine.
    /// </summary>
    private void onDamage(DamageEvent e)
    {
        if (entity.Dead == false && e.Attacker != entity && e.IsDamaged(entity))
        {
            var summary = e.GetDamageSummary(entity);
            if (summary.IsHit)
            {
                StartCoroutine(DelayDamage(summary, e.Attacker, e.Target == entity));
            }
        }
    }

    private IEnumerator DelayDamage(DamageEvent.DamageSummary summary, IEntity attacker, bool primary)
    {
        yield return new WaitForEndOfFrame();

        // Damage is handed to the IDamageable before the state update reads Health.
        damageObj.Damage = summary.Damage;
        updateObjectState(summary.Damage, attacker);
        // Cover that dies from this hit skips the messages and the context UI.
        if (entity.Dead)
        {
            yield break;
        }

        if (primary)
        {
            // A critical hit shows "Critical!" first, then the summary message.
            if (summary.Result == AttackResult.Critical)
            {
                Events.instance.Raise(new ShowMessageEvent { ReceivingObj = gameObject, Message = "Critical!", MessageType = ShowMessageEvent.Type.Damage });
            }
            Events.instance.Raise(new ShowMessageEvent { ReceivingObj = gameObject, Message = summary.Message, MessageType = ShowMessageEvent.Type.Damage });
        }
        else
        {
            //wait a bit
            yield return new WaitForSeconds(1.0f);
        }

        if (contextUI != null)
        {
            contextUI.Show();
            StartCoroutine(HideContextUI());
        }
    }

    /// <summary>
    /// Called only while spriteStates is being built.
    /// </summary>
    private void setInitialObjectState()
    {
        var damagable = (IDamageable)entity;
        setObjectState(damagable);
    }

    protected override void setCursor()
    {
        var showCursor = gameObject.AddComponent<ShowCursor>();
        showCursor.Type = CustomCursorAsset.CursorType.Attack;
    }

    /// <summary>
    /// Zero or negative damage changes nothing. Debris plays for the phase that setObjectState has
    /// just set.
    /// </summary>
    private void updateObjectState(int damage, IEntity attacker)
    {
        if (damage > 0)
        {
            var damagable = (IDamageable)entity;
            setObjectState(damagable);
            saveState();

            if (debris != null)
            {
                debris.ShowDebris(phase);
            }

            if (damagable.Health <= 0)
            {
                if (explosion != null)
                {
                    // An exploding environment object with no attack of its own borrows Attack and
                    // Area from the attacker's AreaExplosiveDamage special, if it has one.
                    if (entity is EnvironmentDetails && attacker is Character && entity.Attack == 0)
                    {
                        var character = attacker as Character;
                        var environ = entity as EnvironmentDetails;
                        var special = character.GetSpecial(UsableSpecial.AreaExplosiveDamage);
                        if (special != null)
                        {
                            environ.SetStatValue(PlayerStat.Type.Attack, special.GetStatValue(PlayerStat.Type.Attack));
                            environ.SetStatValue(PlayerStat.Type.Area, special.GetStatValue(PlayerStat.Type.Area));
                        }
                    }

                    StartCoroutine(explosion.ShowExplosion(transform.position, .5f));
                    if (particleSystem != null)
                    {
                        particleSystem.SetActive(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Picks the smallest threshold at or above current health; e.g. health 5 in the map {10, 7, 4,
    /// 0} selects 7. The phase becomes Destroyed at zero or below, Milestone when the sprite
    /// changed, and Damaged otherwise.
    /// </summary>
    private void setObjectState(IDamageable damagable)
    {

        if (spriteStates != null && sr != null)
        {
            var x = spriteStates.Keys.Where(y => y >= damagable.Health).Min();
            var currentSprite = sr.sprite;
            sr.sprite = spriteStates[x];
            if (damagable.Health <= 0)
            {
                phase = Phase.Destroyed;
            }
            else if (sr.sprite != currentSprite)
            {
                phase = Phase.Milestone;
            }
            else
            {
                phase = Phase.Damaged;
            }

            // Lights flicker only for intermediate states, never at full health or at the zero
            // state.
            if (x > spriteStates.Keys.Min() && x < spriteStates.Keys.Max())
            {
                flickerChildLights();
            }
        }

        if (damagable.Health <= 0)
        {
            // Cover with no main sprite hides every child renderer. With one or no sprite states
            // the main renderer is hidden; otherwise the last state stays visible as the wreck.
            if (sr == null || sr.sprite == null)
            {
                var renderers = GetComponentsInChildren<SpriteRenderer>();
                foreach (var r in renderers)
                {
                    r.enabled = false;
                }
            }
            if (sr != null && (spriteStates == null || spriteStates.Count <= 1))
            {
                sr.enabled = false;
            }
            if (anim != null)
            {
                anim.SetBool("destroyed", true);
            }
            switchChildLights(false);
            var caster = GetComponent<ShadowCaster>();
            if (caster != null)
            {
                //HACK: rebake lights
                var lights = GameObject.FindObjectsOfType<LightSource>().Where(l => l.IsInRange(coll)).ToArray();
                StartCoroutine(RebakeLights(lights, caster));
            }

            disableCollision();
            // setObjectState can run again after death, but isDestroyed ensures the event is
            // raised only once.
            if (isDestroyed == false)
            {
                Events.instance.Raise(new GameEvents.CoverDestroyedEvent
                {
                    Cover = gameObject,
                    ColliderSize = coll.size,
                });
            }
            isDestroyed = true;
        }
    }

    /// <summary>
    /// Waits 0.1 s, then notifies one light per frame.
    /// </summary>
    private IEnumerator RebakeLights(LightSource[] lights, ShadowCaster caster)
    {
        yield return new WaitForSeconds(.1f);
        foreach (var l in lights)
        {
            l.OnCasterDestroyed(caster);
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Each damage coroutine schedules its own hide, so earlier timers can hide the UI while a
    /// later hit is still showing it.
    /// </summary>
    private IEnumerator HideContextUI()
    {
        yield return new WaitForSeconds(3.0f);
        if (contextUI != null)
        {
            contextUI.Hide();
        }
    }
}
