using UnityEngine;

/// <summary>
/// Blood left on the floor by a wounded character: a splatter when hit, a pool when dead.
/// </summary>
public class BloodDrops : MonoBehaviour, ICharacter
{
	public enum Type
	{
		Splatter,
		Pools,
	}

	public Type DropType;
	private Character character;

	/// <summary>
	/// Shows the child named after the type of drop (Splatter or Pools) and hides the other.
	/// </summary>
	public void SetType(Type type)
	{
		DropType = type;
		foreach (Type t in System.Enum.GetValues(typeof(Type)))
		{
			var child = transform.Find(t.ToString());
			if (child != null)
			{
				child.gameObject.SetActive(t == type);
			}
		}
	}

	public void SetCharacter(Character details)
	{
		character = details;
		// androids leak no blood
		gameObject.SetActive(character == null || character.Gender != CharacterBody.GenderType.Android);
	}
}
