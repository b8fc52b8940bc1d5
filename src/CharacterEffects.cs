/*
 * Shows one visual object per status effect on a character, under an "Effects" child created in
 * Awake. An AddStatusEffectEvent for this character instantiates the effect's prefab unless that
 * effect is already shown. A polling coroutine then keeps the object until the character loses the
 * effect or dies. A second coroutine shifts non-bleeding effects each frame to follow cover and
 * overwatch poses. The fog system hides or shows the whole container through IsClipped, and the
 * same FogToggleClippingEvent is raised at Start and at OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using GameEvents;
using UnityEngine;

public class CharacterEffects : MonoBehaviour, ICharacter, FogSystem.IFogClipped
{
    private Character character;
    private Transform parent;

    private Dictionary<CharacterStatus.Effect, GameObject> effects;

    private void Awake()
    {
        effects = new Dictionary<CharacterStatus.Effect, GameObject>();
        var pr = new GameObject("Effects");
        pr.transform.parent = this.transform;
        pr.transform.localPosition = Vector3.zero;
        parent = pr.transform;
    }

    void OnEnable()
    {
        Events.instance.AddListener<AddStatusEffectEvent>(onAddStatusEffect);
    }

    void OnDisable()
    {
        Events.instance.RemoveListener<AddStatusEffectEvent>(onAddStatusEffect);
    }

    private void Start()
    {
        Events.instance.Raise(new FogToggleClippingEvent() { Clipped = this });
    }

    private void OnDestroy()
    {
        Events.instance.Raise(new FogToggleClippingEvent() { Clipped = this });
    }

    private void onAddStatusEffect(AddStatusEffectEvent e)
    {
        if (e.Character == character)
        {
            addEffect(e.StatusEffect);
        }
    }

    public Vector3 Center
    {
        get { return transform.position; }
    }

    /// <summary>
    /// Reads the container's own active flag. Writes are ignored for Player-tagged objects; for
    /// others, the container shows only while the character is alive and not clipped.
    /// </summary>
    public bool IsClipped
    {
        get { return !parent.gameObject.activeSelf; }
        set
        {
            if (gameObject.tag != "Player")
            {
                parent.gameObject.SetActive(!character.Dead && !value);
            }
        }
    }

    public void SetCharacter(Character details)
    {
        character = details;
    }

    private void addEffect(CharacterStatus statusEffect)
    {
      // Keyed by effect type, so another event for an effect already on show is ignored until
      // watchEffect removes the key. Effects without a prefab are skipped.
      if (effects.ContainsKey(statusEffect.StatusEffect) == false && statusEffect.Asset.Prefab != null)
        {
            Debug.Log("add status " + statusEffect.StatusEffect);

            var pr = Instantiate(statusEffect.Asset.Prefab);
            pr.transform.SetParent(parent);
            // Uses the prefab's own local offset inside the container, replacing the world
            // position that SetParent kept.
            pr.transform.localPosition = statusEffect.Asset.Prefab.transform.localPosition;
            pr.SendMessage("SetCharacter", character, SendMessageOptions.DontRequireReceiver);

            effects.Add(statusEffect.StatusEffect, pr);

            StartCoroutine(watchEffect(statusEffect.StatusEffect, pr));
        }
    }

    private IEnumerator watchEffect(CharacterStatus.Effect effect, GameObject effectObj)
    {
        if (effect != CharacterStatus.Effect.Bleeding)
        {
            StartCoroutine("positionEffect", effectObj);
        }

        // Checks every 0.1 s. Death ends the effect even while the status is still listed.
        while (character.HasStatusEffect(effect) && !character.Dead)
        {
            yield return new WaitForSeconds(0.1f);
        }

        if (effect != CharacterStatus.Effect.Bleeding)
        {
            StopCoroutine("positionEffect");
        }

        if (effects.ContainsKey(effect))
        {
            effects.Remove(effect);
        }

        Destroy(effectObj);
    }

    private enum Position
    {
        None,
        Cover,
        CoverOverwatch
    }

    private IEnumerator positionEffect(GameObject effectObj)
    {
        var originPosition = effectObj.transform.localPosition;
        while (true)
        {
            yield return null;

            if (character.InCover && character.Overwatch && !character.HasStatusEffect(CharacterStatus.Effect.Stunned))
            {
                effectObj.transform.localPosition = originPosition + getAdjustment(character.Facing, Position.CoverOverwatch);
            }
            else if (character.InCover && !character.HasStatusEffect(CharacterStatus.Effect.Stunned))
            {
                effectObj.transform.localPosition = originPosition + getAdjustment(character.Facing, Position.Cover);
            } 
            else if (originPosition != effectObj.transform.position)
            {
                effectObj.transform.localPosition = originPosition;
            }
        }
    }

    /// <summary>
    /// With dir.x = 1, Cover returns (0.4, -0.5, 0) and CoverOverwatch returns (-0.4, -0.5, 0).
    /// When dir.x is 0, or for None, only a 0.45 downward shift is applied.
    /// </summary>
    private Vector3 getAdjustment(Vector3 facing, Position position = Position.None)
    {
        var dir = Utils.GetNormalizedDirection(facing);
        if (position == Position.Cover && Mathf.Abs(dir.x) > 0)
        {
            return new Vector3(dir.x * 0.4f, -0.5f, 0.0f);
        }
        if (position == Position.CoverOverwatch && Mathf.Abs(dir.x) > 0)
        {
            return new Vector3(dir.x * -0.4f, -0.5f, 0.0f);
        }

        return new Vector3(0, -0.45f, 0);
    }
}
