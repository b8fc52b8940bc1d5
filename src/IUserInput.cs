/// <summary>
/// Who decides a character's moves: the player (PlayerInput) or the AI (EnemyCommander, FollowCommander).
/// </summary>
public interface IUserInput
{
	void SetCharacter(Character character);
	void GetBattleInput();
}
