/*
 * Abstract button base that keeps the character it edits for its subclasses.
 */
using UnityEngine;

public abstract class CharacterEditButton : ButtonUI, ICharacter
{
	protected Character character;

	public virtual void SetCharacter(Character details)
	{
		character = details;
	}
}
