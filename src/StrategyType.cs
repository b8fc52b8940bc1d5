/// <summary>
/// Kinds of strategy; None is the zero value and the enum's default.
/// </summary>
public enum StrategyType
{
	None,
	Positioning,
	Offense,
	Defense
}
