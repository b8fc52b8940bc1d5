/// <summary>
/// The body a character is drawn with.
/// </summary>
public class CharacterBody
{
	public enum GenderType
	{
		Female,
		Male,
		None,
		Android,
		Turret,
		Null,
	}
}
