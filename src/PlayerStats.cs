/// <summary>
/// Experience goals per level are 100, 400, 1000 and 2000, then 4000 for any other level.
/// </summary>
public class PlayerStats : GameStats
{
	public override int ExperienceGoal {
		get {
			switch (Level) {

			case 0:
				return 100;

			case 1:
				return 400;

			case 2:
				return 1000;

			case 3:
				return 2000;

			default:
				return 4000;
			}
		}
	}
}
