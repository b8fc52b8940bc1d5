using GameEvents;
using UnityEngine;

/// <summary>
/// On a character's board object: uses the usable item the character holds on a target location.
/// </summary>
public class UsableController : MonoBehaviour, ICharacter
{
	private Character character;

	public void SetCharacter(Character details)
	{
		character = details;
	}

	/// <summary>
	/// Use the item of the character's current equipment type at the target location.
	/// </summary>
	public void UseItem(Vector3 target)
	{
		IUsable item = character.GetEquipment(character.WeaponType) as IUsable;
		if (item != null && item.CanUse())
		{
			Events.instance.Raise(new UseItemEvent
			{
				Character = character,
				Item = item,
				TargetLocation = target
			});
		}
	}
}
