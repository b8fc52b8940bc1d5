using UnityEngine;

/// <summary>
/// The player plays this character: its moves come from the battle UI (actions, targets, cursor)
/// rather than from a commander (EnemyCommander, FollowCommander).
/// </summary>
public class PlayerInput : MonoBehaviour, IUserInput, ICharacter
{
	private Character character;

	private void OnEnable()
	{
		GameEvents.Events.instance.AddListener<GameEvents.ChooseAttackEvent>(onChooseAttack);
		GameEvents.Events.instance.AddListener<GameEvents.ChooseUseItemEvent>(onChooseUseItem);
	}

	private void OnDisable()
	{
		GameEvents.Events.instance.RemoveListener<GameEvents.ChooseAttackEvent>(onChooseAttack);
		GameEvents.Events.instance.RemoveListener<GameEvents.ChooseUseItemEvent>(onChooseUseItem);
	}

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
	/// The fire confirm's choice (FireConfirmUI, UsableConfirmUI) becomes this character's attack move
	/// </summary>
	private void onChooseAttack(GameEvents.ChooseAttackEvent e)
	{
		if (character != null && e.Attacker == character)
		{
			GameEvents.Events.instance.Raise(new GameEvents.MoveReadyEvent()
			{
				Character = character,
				Move = new Move { Mover = character, Type = MoveType.Attack, ActionType = Move.Action.Turn, TargetCharacter = e.Target, Target = e.TargetLocation, Weapon = character.Weapon },
			});
		}
	}

	/// <summary>
	/// The usable confirm's choice becomes this character's item move
	/// </summary>
	private void onChooseUseItem(GameEvents.ChooseUseItemEvent e)
	{
		if (character != null && e.Character == character)
		{
			GameEvents.Events.instance.Raise(new GameEvents.MoveReadyEvent()
			{
				Character = character,
				Move = new Move { Mover = character, Type = MoveType.Item, ActionType = Move.Action.Turn, Item = e.Item, TargetCharacter = e.Target, Target = e.TargetLocation },
			});
		}
	}
}
