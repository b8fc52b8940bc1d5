using UnityEngine;

/// <summary>
/// The player plays this character: its moves come from the battle UI (actions, targets, cursor)
/// rather than from a commander (EnemyCommander, FollowCommander).
/// </summary>
public class PlayerInput : MonoBehaviour, IUserInput, ICharacter
{
	private Character character;

	public void SetCharacter(Character details)
	{
		character = details;
		character.IsAI = false;
	}

	/// <summary>
	/// The character's turn: bring the camera to it so the player can pick a move
	/// </summary>
	public void GetBattleInput()
	{
		if (character != null && character.Object != null)
		{
			GameEvents.Events.instance.Raise(new GameEvents.FocusOnEvent()
			{
				Character = character,
			});
		}
	}

	/// <summary>
	/// Out of battle the player moves the character with the cursor; keep it out of the AI's hands
	/// </summary>
	public void GetWorldMoveInput()
	{
		if (character != null)
		{
			character.IsAI = false;
		}
	}
}
