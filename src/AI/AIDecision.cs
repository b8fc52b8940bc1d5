/*
 * Lists the decisions the AI can settle on; None is first, so it is the enum's default value.
 */
namespace AI
{
	public enum AIDecision
	{
		None,
		WarCry,
		FlipTheField,
		Sentry,
		RunAndGun,
		EmptyClip,
		Distraction,
		BoostAim,
		Grenade,
		Heal,
		Cutter
	}
}
