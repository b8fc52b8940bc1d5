/*
 * Extends the base stat set with team size, fuel and credits as serializable fields. Reads and
 * writes for those three stat types go to the fields, and every other type falls through to the
 * base class, so both overrides must list the same cases to keep reads matching writes.
 */
using UnityEngine;

[System.Serializable]
public class SubStats : Stats
{
    public int TeamSize;
    public int Fuel;
    public int Credits;

    /// <summary>
    /// Copy out the values we want.
    /// </summary>
    public override int GetStatValue(PlayerStat.Type stat)
    {
        switch (stat)
        {
            case PlayerStat.Type.TeamSize:
                return TeamSize;
            case PlayerStat.Type.Fuel:
                return Fuel;
            case PlayerStat.Type.Credits:
                return Credits;
            default:
                return base.GetStatValue(stat);
        }
    }

    /// <summary>
    /// Save the trackable values.
    /// </summary>
    public override void SetStatValue(PlayerStat.Type stat, int value)
    {
        switch (stat)
        {
            case PlayerStat.Type.TeamSize:
                TeamSize = value;
                break;
            case PlayerStat.Type.Fuel:
                Fuel = value;
                break;
            case PlayerStat.Type.Credits:
                Credits = value;
                break;
            default:
                base.SetStatValue(stat, value);
                break;
        }
    }
}
