/*
 * Holds a player's running totals and level progress, serializable so Unity can store it. The
 * experience goal for the current level comes from a fixed table. AddExperience raises both the
 * current and lifetime counts, and LevelUp moves to the next level carrying any surplus.
 */
using UnityEngine;

[System.Serializable]
public class GameStats
{
    public int Missions;
    public int Turns;
    public int Wins;
    public int Kills;
    public int Hits;
    public int Damage;

    public int Level;
    public int Experience;

    public virtual int ExperienceGoal
    {
        get { return getExperienceForLevel(Level); }
    }

    public int TotalExperience;
    public int HatTricks;
    public int Money;

    /// <summary>
    /// Goals run 150 at level 0 and 500 at level 1, doubling up to 8000 at level 5, then reach
    /// 100000 at level 10 and at any level outside the table.
    /// </summary>
    private int getExperienceForLevel(int level)
    {
        switch (Level)
        {
            case 0: return 150;
            case 1: return 500;
            case 2: return 1000;
            case 3: return 2000;
            case 4: return 4000;
            case 5: return 8000;
            case 6: return 15000;
            case 7: return 23000;
            case 8: return 32000;
            case 9: return 45000;
            case 10: return 100000;
        }

        return 100000;
    }

    public int LevelUpGoalBase = 300;
    public int LevelUpGoalIncrement = 400;

    /// <summary>
    /// Never negative: once Experience passes the goal it reports 0.
    /// </summary>
    public int ToNextLevelUp
    {
        get { return Mathf.Max(0, ExperienceGoal - Experience); }
    }

    public bool IsLevelUp()
    {
        return Experience >= ExperienceGoal;
    }

    public bool WouldBeLevelUp(int xp)
    {
        return Experience + xp >= ExperienceGoal;
    }

    public void AddExperience(int xp)
    {
        Experience += xp;
        TotalExperience += xp;
    }

    /// <summary>
    /// At level 1 (goal 500) with 650 experience, this ends at level 2 with 150. Each call raises
    /// only one level, so a large surplus can leave IsLevelUp still true. With experience below the
    /// goal, the carried value turns negative.
    /// </summary>
    public void LevelUp()
    {
        int extraExperience = Experience - ExperienceGoal;
        Level += 1;
        Experience = extraExperience;
    }
}
