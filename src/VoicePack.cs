/*
 * Holds a character voice's audio clips, one array per phrase, class and skill. Each lookup finds
 * the public field whose name matches an enum value's name by reflection, then picks a random clip
 * from that array. A value with no same-named field, such as Phrase.None, or an empty or
 * unassigned array yields null.
 */
using UnityEngine;
using System.Reflection;
using System;

public class VoicePack : ScriptableObject
{
    public enum Phrase
    {
        None,
        Select,
        StartTurn,
        Move,
        Defend,
        Overwatch,
        FiredOn,
        Dodge,
        IsHit,
		Death,
        HitTarget,
        CriticalHit,
        Kill,
        Reload,
        HealthLow,
        AmmoLow,
        AddToTeam,
        EnemySighted,
        Taunt,
        Throw,
        CompanionVisible,
        LootFound,
        Damaged
    }
    public CharacterBody.GenderType Gender;
    [UniqueIdentifier]
    public string ID;
    public string Name;
    public AudioClip[] Select;
    public AudioClip[] StartTurn;
    public AudioClip[] Move;
    public AudioClip[] Defend;
    public AudioClip[] Overwatch;
    public AudioClip[] FiredOn;
    public AudioClip[] Dodge;
    public AudioClip[] IsHit;
    public AudioClip[] Damaged;
    public AudioClip[] Death;
    public AudioClip[] HitTarget;
    public AudioClip[] CriticalHit;
    public AudioClip[] Kill;
    public AudioClip[] Reload;
    public AudioClip[] HealthLow;
    public AudioClip[] AmmoLow;
    public AudioClip[] AddToTeam;

    public AudioClip[] EnemySighted;
    public AudioClip[] Throw;
    public AudioClip[] Taunt;
    public AudioClip[] CompanionVisible;
    public AudioClip[] LootFound;

    public AudioClip[] Deadeye;
    public AudioClip[] Assault;
    public AudioClip[] Wildcat;
    public AudioClip[] Warden;
    public AudioClip[] Wrecker;
    public AudioClip[] Soldier;
    public AudioClip[] Annihilator;
    public AudioClip[] Butcher;
    public AudioClip[] Swashbuckler;
    public AudioClip[] Scourge;
    public AudioClip[] Cutter;

    public AudioClip[] WarCry;
    public AudioClip[] Enrage;
    public AudioClip[] Distract;

    public AudioClip GetRandomClip()
    {
        // Picks uniformly over all Phrase values, None included, and None always yields null. On a
        // miss it checks whether any phrase has a clip and, if so, retries recursively; otherwise
        // it returns null.
        var clip = GetClip((Phrase)UnityEngine.Random.Range(0, Enum.GetValues(typeof(Phrase)).Length));
        if (clip != null) return clip;
        else
        {
            foreach (Phrase p in Enum.GetValues(typeof(Phrase)))
            {
                if (GetClip(p) != null) return GetRandomClip();
            }
            return null;
        }
    }

    public AudioClip GetWeaponAssignClip(Character.ClassType c)
    {
        // The class name must match a field name exactly; for example, a value named Soldier reads
        // the Soldier array, and a name with no field returns null.
        var field = GetType().GetField(c.ToString());
        if (field != null)
        {
            var clipList = field.GetValue(this);
            // Non-array fields such as Gender, ID and Name fail this test, and so does a null
            // array, so both return null.
            if (clipList is AudioClip[])
            {
                var clipArray = clipList as AudioClip[];
                if (clipArray != null)
                {
                    return getRandomClip(clipArray);
                }
            }
        }

        return null;
    }

    public AudioClip GetClip(Phrase phrase)
    {
        var field = GetType().GetField(phrase.ToString());
        if (field != null)
        {
            var clipList = field.GetValue(this);
            if (clipList is AudioClip[])
            {
                var clipArray = clipList as AudioClip[];
                if (clipArray != null)
                {
                    return getRandomClip(clipArray);
                }
            }
        }

        return null;
    }

    public AudioClip GetSkillClip(UsableSpecial special)
    {
        // Whatever ToString returns for the special must equal a field name such as WarCry or
        // Enrage.
        var field = GetType().GetField(special.ToString());
        if (field != null)
        {
            var clipList = field.GetValue(this);
            if (clipList is AudioClip[])
            {
                var clipArray = clipList as AudioClip[];
                if (clipArray != null)
                {
                    return getRandomClip(clipArray);
                }
            }
        }

        return null;
    }

    private AudioClip getRandomClip(AudioClip[] clipArray)
    {
        // The int overload of Range excludes the maximum, so the index stays within 0 to Length-1;
        // an empty array returns null.
        if(clipArray.Length > 0)
        {
            return clipArray[UnityEngine.Random.Range(0, clipArray.Length)];
        }
        return null;
    }
}
