using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Tuning of the rules: what enemies may do and how hard missions get, by the campaign's game mode.
public static class Balancing
{
	const int levelsPerDifficulty = 3;

	static bool isEasy
	{
		get { return GameState.GameMode == GameMode.Easy || GameState.GameMode == GameMode.Explore; }
	}

	#region enemies

	public static bool EnemiesCanHear
	{
		get { return true; }
	}

	public static bool EnemiesCanDisperse
	{
		get { return true; }
	}

	// in hard core dispersing pods also leave someone on overwatch
	public static bool EnemiesCanDisperseAndOverwatch
	{
		get { return !isEasy; }
	}

	public static bool CanEnemyDodge
	{
		get { return !isEasy; }
	}

	public static bool CanEnemyCritical
	{
		get { return !isEasy; }
	}

	#endregion

	#region missions

	public static bool MissionsHaveTurrets
	{
		get { return !isEasy; }
	}

	public static bool MissionsHaveTurretsInHighAlert
	{
		get { return true; }
	}

	public static bool MissionsTurretsHaveFullPod
	{
		get { return !isEasy; }
	}

	public static Mission.Difficulty MissionTurretLevel
	{
		get { return isEasy ? Mission.Difficulty.Easy : Mission.Difficulty.Medium; }
	}

	public static bool OutcomesIncludeHigh
	{
		get { return !isEasy; }
	}

	public static bool OutcomesIncludeTrap
	{
		get { return true; }
	}

	public static int PlayerHealthBonus
	{
		get { return isEasy ? 2 : 0; }
	}

	public static int BossHealthBonus
	{
		get { return isEasy ? 5 : 10; }
	}

	public static int BaseSubReviveCount
	{
		get { return isEasy ? 2 : 1; }
	}

	// the zone's range of difficulty, climbing with the team's average level
	public static Mission.Difficulty GetMissionDifficulty(Zone zone, List<Character> team)
	{
		if (zone == null)
		{
			return Mission.Difficulty.Easy;
		}

		var min = (int)zone.MinDifficulty;
		var max = (int)zone.MaxDifficulty;
		var level = team != null && team.Count > 0 ? (float)team.Average(c => c.Level) : 1f;
		var difficulty = min + Mathf.FloorToInt((level - 1f) / levelsPerDifficulty);
		return (Mission.Difficulty)Mathf.Clamp(difficulty, min, Mathf.Max(min, max));
	}

	public static Mission.Difficulty GetMissionDifficulty(Objective objective)
	{
		if (objective.Difficulty != Mission.Difficulty.None)
		{
			return objective.Difficulty;
		}
		return GetMissionDifficulty(objective.Zone, objective.Inventory.Team);
	}

	// a mission is as hard as its objective, one step more when the encounter put the enemy on high alert
	public static Mission.Difficulty GetMissionDifficulty(Mission mission)
	{
		var difficulty = mission.Objective != null
			? GetMissionDifficulty(mission.Objective)
			: GetMissionDifficulty(GameState.CurrentZone, GameState.Team);

		if (mission.EncounterOutcome != null && mission.EncounterOutcome.Alert == MissionEncounter.Alert.High && difficulty < Mission.Difficulty.Insane)
		{
			difficulty++;
		}
		return difficulty;
	}

	#endregion
}
