/// <summary>
/// The kind of a character's move; attacks and item uses are built as Attack and Item.
/// </summary>
public enum MoveType
{
	Walk,
	Attack,
	Overwatch,
	Reload,
	Item,
	Defend,
	PutOutFire
}
