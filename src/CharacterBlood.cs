/*
 * Plays blood effects for one character. SetCharacter builds two hit particle systems and one
 * death particle system as inactive children. A damage impact that hits this character for more
 * than zero damage briefly shows the hit pair, one aimed toward the attacker and one away, and
 * drops a splatter behind the target. Its death shows the death effect and leaves a blood pool if
 * the character is still dead half a second later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameEvents;

public class CharacterBlood : MonoBehaviour, ICharacter {

    public GameObject BloodDropsPrefab;
    private ParticleSystem deathEffect, forwardHitEffect, backwardHitEffect;
    private Character character;

    #region init / destroy

    void OnEnable() 
	{
		Events.instance.AddListener<DeathEvent>(onDeath);
        Events.instance.AddListener<DamageImpactEvent>(onDamage);
	}	
	void OnDisable() 
	{
		Events.instance.RemoveListener<DeathEvent>(onDeath);
        Events.instance.RemoveListener<DamageImpactEvent>(onDamage);
	}

    public void SetCharacter(Character c)
    {
        character = c;
        forwardHitEffect = Init(c.HitEffectPrefab);
        backwardHitEffect = Init(c.HitEffectPrefab);
        deathEffect = Init(c.DeathEffectPrefab);
    }

    private ParticleSystem Init(GameObject prefab)
    {
        ParticleSystem effect = Instantiate(prefab).GetComponent<ParticleSystem>();
	    // SetParent below passes false, so this world position becomes the local offset, 0.9 units
	    // above the character's origin.
	    effect.transform.position = new Vector3(0, 0.9f, 0);
        effect.transform.SetParent(transform, false);
        effect.gameObject.SetActive(false);
        return effect;
    }

    #endregion

    private void onDamage(DamageImpactEvent e)
    {
        if (character != null && 
			e.DamageEvent.IsDamaged(character) && 
			e.DamageEvent.GetDamageSummary(character) != null && e.DamageEvent.GetDamageSummary(character).IsHit && 
			e.DamageEvent.GetDamageSummary(character).Damage > 0)
        {
	        // Points from target to attacker. An attack from (3,0,0) on a target at (0,0,0) gives
	        // (1,0,0), so the splatter lands one unit behind the target, at (-1,0,0) relative to
	        // it.
	        Vector3 attackDir = (e.DamageEvent.AttackLocation - e.DamageEvent.TargetLocation).normalized;
	        StartCoroutine(showBlood(attackDir));
        }
    }

    private IEnumerator showBlood(Vector3 attackDir)
	{
		Vector3 attackBackDir = -attackDir;

		// show the blood == currently particles
		if (forwardHitEffect)
		{
			forwardHitEffect.gameObject.SetActive(true);
			forwardHitEffect.transform.right = attackDir;
		}

		if (backwardHitEffect)
		{
			backwardHitEffect.gameObject.SetActive(true);
			backwardHitEffect.transform.right = attackBackDir;
		}

		// The whole run takes one second: the splatter appears after 0.25 s, and both hit effects
		// are hidden 0.75 s later.
		yield return new WaitForSeconds(0.25f);

		createBlood(BloodDrops.Type.Splatter, transform.position + attackBackDir);

		yield return new WaitForSeconds(0.75f);

		if (forwardHitEffect)
		{
			forwardHitEffect.gameObject.SetActive(false);
		}

		if (backwardHitEffect)
		{
			backwardHitEffect.gameObject.SetActive(false);
		}
	}

	private void createBlood(BloodDrops.Type type, Vector3 position)
	{
		if (BloodDropsPrefab && character != null)
        {
            GameObject bloodDrops = Instantiate(BloodDropsPrefab);
            bloodDrops.transform.position = position;
            bloodDrops.SendMessage("SetType", type);
            bloodDrops.SendMessage("SetCharacter", character);
        }
	}

    private void onDeath(DeathEvent e)
    {
        if (e.Character == character)
        {
            StartCoroutine(showDeathEffect());
        }
    }

	private IEnumerator showDeathEffect()
	{
		if (deathEffect)
		{
			deathEffect.gameObject.SetActive(true);
		}

		// After this half second the pool is spawned only if the character is still dead, so a
		// revival in between skips it.
		yield return new WaitForSeconds(0.5f);
		// dead - spawn a blood pool
		if (character.Dead)
		{
			createBlood(BloodDrops.Type.Pools, transform.position);
		}
		yield return new WaitForSeconds(0.5f);

		if (deathEffect)
		{
			deathEffect.gameObject.SetActive(false);
		}
	}
}
