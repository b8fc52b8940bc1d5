/*
 * Picks content for building a mission: a room's enemy list, a window effect, a random assignable
 * map area type, a room set for a faction, and the enemy faction. Most pickers narrow
 * AssetFinder's collections by the given criteria and widen to a general fallback when nothing
 * matches. The choice among the remaining candidates is made at random.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class MissionUtils
{
    public static List<CharacterAsset> GetRoomEnemies(Mission.Difficulty difficulty, EnemyGroupingAsset enemies, bool isBoss = false)
    {
        var list = new List<CharacterAsset>();
        list.AddRange(enemies.Pod);
        // The room gets the base pod plus one large pod. Half the time, when a non-empty
        // alternative exists, the alternative replaces the regular large pod.
        if (enemies.LargePodAlt != null && enemies.LargePodAlt.Length > 0 && UnityEngine.Random.Range(0, 2) == 0)
        {
            list.AddRange(enemies.LargePodAlt);
        }
        else
        {
            list.AddRange(enemies.LargePod);
        }
        return list;
    }

    public static WindowEffectsAsset GetWindowEffect(MissionType missionType = MissionType.None, MapAreaType mapAreaType = MapAreaType.None)
    {
        // Narrows from entries matching both mission type and map area, to mission type only, to
        // the generic entries whose MissionType is None.
        var options = AssetFinder.AllWindowEffects.Where(t => t.MapAreaType == mapAreaType && t.MissionType == missionType);
        if (options.Count() == 0)
        {
            options = AssetFinder.AllWindowEffects.Where(t => t.MissionType == missionType);
        }

        if (options.Count() == 0)
        {
            options = AssetFinder.AllWindowEffects.Where(t => t.MissionType == MissionType.None);
        }

        return Utils.GetRandom(options);
    }

    public static MapAreaType GetRandomMapAreaType()
    {
        return Utils.GetRandom(AssetFinder.AllMapAreaTypes.Where(m => m.Assignable).Select(m => m.MapAreaType));
    }

    public static RoomSetAsset GetRoomset(Character.Faction faction)
    {
        var options = AssetFinder.AllRoomSets.Where(r => r.Factions.Contains(faction));
        if (options.Count() == 0)
        {
            options = AssetFinder.AllRoomSets.Where(r => r.Factions == null || r.Factions.Length == 0);
        }
        // With no candidates, Range(0, 0) returns 0 and ElementAtOrDefault returns null.
        return options.ElementAtOrDefault(UnityEngine.Random.Range(0, options.Count()));

    }

    public static Character.Faction GetFaction()
    {
        return Utils.GetRandom(new Character.Faction[] { Character.Faction.Pirates, Character.Faction.Raiders });
    }

    public static Character.Faction GetFaction(MapArea mapArea, Mission.Difficulty difficulty)
    {
        // A missing map area, or one whose faction is None, gets a random choice of Pirates or
        // Raiders.
        if (mapArea == null || mapArea.Faction == Character.Faction.None)
        {
            return GetFaction();
        }
        return mapArea.Faction;
    }
}
