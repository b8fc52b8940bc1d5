/// <summary>
/// The kind of rubble a window of a mission's theme shows.
/// </summary>
public enum RubbleType
{
	None,
	Coral,
	Debris
}
