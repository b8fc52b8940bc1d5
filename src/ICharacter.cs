/// <summary>
/// A component that shows or drives one character; it is handed the character (also through SendMessage("SetCharacter")).
/// </summary>
public interface ICharacter
{
	void SetCharacter(Character character);
}
