using GameEvents;
using UnityEngine;

/// <summary>
/// On a character's board object: keeps where the character's weapon is aimed (the selected target; the laser sight
/// draws to it) and fires the weapon from its spawn point.
/// </summary>
public class WeaponController : MonoBehaviour, ICharacter
{
	public WeaponSpawnPoint spawnPoint;

	/// <summary>
	/// Where the weapon is aimed.
	/// </summary>
	public Vector3 targetGridPosition;

	private Character character;

	private void Awake()
	{
		if (spawnPoint == null)
		{
			spawnPoint = GetComponentInChildren<WeaponSpawnPoint>();
		}
	}

	private void OnEnable()
	{
		Events.instance.AddListener<SelectEvent>(onSelect);
		Events.instance.AddListener<ReadyAttackEvent>(onReadyAttack);
		Events.instance.AddListener<AttackEvent>(onAttack);
	}

	private void OnDisable()
	{
		Events.instance.RemoveListener<SelectEvent>(onSelect);
		Events.instance.RemoveListener<ReadyAttackEvent>(onReadyAttack);
		Events.instance.RemoveListener<AttackEvent>(onAttack);
	}

	public void SetCharacter(Character details)
	{
		character = details;
	}

	/// <summary>
	/// Aim at the target and fire the attacker's weapon.
	/// </summary>
	public void FireWeapon(Character attacker, Vector3 target)
	{
		targetGridPosition = target;
		Events.instance.Raise(new AttackEvent
		{
			Attacker = attacker,
			TargetLocation = target
		});
	}

	private void onSelect(SelectEvent e)
	{
		if (character != null && ReferenceEquals(character, e.Selector) && e.Selected != null)
		{
			targetGridPosition = e.Selected.Position;
		}
	}

	private void onReadyAttack(ReadyAttackEvent e)
	{
		if (character != null && ReferenceEquals(character, e.Attacker))
		{
			targetGridPosition = e.TargetLocation;
		}
	}

	/// <summary>
	/// The shot lands where it was aimed: the damage it deals is rolled there (DamageEvent: hit chance, dodge, critical,
	/// cover), and the attack move is done. A usable held as the weapon is thrown instead (CharacterApply).
	/// </summary>
	private void onAttack(AttackEvent e)
	{
		if (character != null && ReferenceEquals(character, e.Attacker) && !(character.Weapon is IUsable))
		{
			targetGridPosition = e.TargetLocation;
			var damage = new DamageEvent
			{
				Attacker = character,
				Target = e.Target,
				TargetLocation = e.TargetLocation
			};
			Events.instance.Raise(new DamageImpactEvent { DamageEvent = damage });
			Events.instance.Raise(damage);
			e.Move.Completed = true;
		}
	}
}
