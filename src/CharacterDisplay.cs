using UnityEngine;

/// <summary>
/// A card showing a character (team grids): keeps the character it shows.
/// </summary>
public class CharacterDisplay : MonoBehaviour, ICharacter
{
	public Character character;

	public void SetCharacter(Character details)
	{
		character = details;
		gameObject.name = details != null ? details.Name : "Character";
	}
}
