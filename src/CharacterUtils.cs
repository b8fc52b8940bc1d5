/*
 * Static helpers for building characters and choosing gear for them. Every character is made by a
 * CharacterAssembly that one of the GetPlayerCharacter overloads configures. GetMercs and
 * GetRecruits call those overloads in a loop and read the team they are filling to spread levels
 * and genders. For equipment, GetBestItem ranks what an inventory offers a character, while the
 * GetItem overloads pick a random AssetFinder asset by type and tier and turn it into an instance.
 * Voice picking avoids voices already held by the current team or listed in a static set of used
 * IDs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class CharacterUtils
{
    /// <summary>
    /// Returns false when no character class matches the asset's class; otherwise checks whether
    /// that class lists the weapon class.
    /// </summary>
    public static bool AssetHasWeaponClass(CharacterAsset asset, Weapon.ClassType weapon)
    {
        var klass = GetAssetCharacterClass(asset);
        if (klass == null)
        {
            return false;
        }

        return klass.Weapons.Contains(weapon);
    }

    /// <summary>
    /// Takes the first class definition whose Class equals the asset's, and returns null when none
    /// matches, which AssetHasWeaponClass relies on.
    /// </summary>
    public static CharacterClass GetAssetCharacterClass(CharacterAsset asset)
    {
        return AssetFinder.AllCharacterClasses.FirstOrDefault(c => c.Class == asset.Class);
    }

    /// <summary>
    /// Picks the highest-tier item for the slot type from what the inventory offers this character.
    /// Weapons use three filters, each tried only if the one before matched nothing: the
    /// character's weapon classes, then rifles, then anything but heavy or class-less weapons.
    /// Armor takes everything offered. Other slots keep only equippable items and prefer those of
    /// the character's own class. Ties on tier keep the order GetAvailableEquipment returned,
    /// because OrderByDescending is stable, and an empty final pool yields null.
    /// </summary>
    public static IEquipment GetBestItem(EquipmentType type, Character character, Inventory inventory)
    {
        var equipment = inventory.GetAvailableEquipment(type, character);
        IEnumerable<IEquipment> bestItems = null;

        if (type == EquipmentType.Weapon)
        {
            // 1. Find a weapon of the character's class
            bestItems = equipment.Where(i => i.Asset.Class != Weapon.ClassType.None && character.WeaponClasses.Contains(i.Asset.Class));

            // 2. Find an assault rifle
            if (!bestItems.Any())
            {
                bestItems = equipment.Where(i => i.Asset.Class == Weapon.ClassType.Rifle);
            }

            // 3. Get everything but heavy weapons
            if (!bestItems.Any())
            {
                bestItems = equipment.Where(i => i.Asset.Class != Weapon.ClassType.Heavy && i.Asset.Class != Weapon.ClassType.None);
            }
        }
        else if (type == EquipmentType.Armor)
        {
            // Consider all armor
            bestItems = equipment;
        }
        else
        {
            // Find everything this character can equip
            equipment = equipment.Where(i => i.CanEquip(character)).ToList();
            // The equippable list was materialized with ToList, so CanEquip runs once per item,
            // not on each re-enumeration. When no equippable item belongs to the character's
            // class, the whole equippable list is used instead.
            bestItems = equipment.Where(i => i.Asset.CharacterClass == character.Class);

            if (!bestItems.Any())
            {
                bestItems = equipment;
            }
        }

        if (bestItems == null)
        {
            return null;
        }

        // Return the highest tier item
        return bestItems.OrderByDescending(i => i.Tier).FirstOrDefault();
    }

    /// <summary>
    /// Voice IDs that GetCharacterVoice treats as taken when no game team exists; shared by all
    /// callers, created there on first use and only read by this class.
    /// </summary>
    public static List<string> usedVoiceIds;

    /// <summary>
    /// Returns a random item of the type whose tier is at most the given tier, with rules per type.
    /// Usables are chosen by fixed grenade ID, and tier 3 or lower takes the first one. Items are
    /// limited to ones defending against poison at tier 4 and against burning at any other tier.
    /// Armor excludes drop-only and class-bound pieces and admits tier 0 only below tier 3. Other
    /// types take any tier from 1 up.
    /// </summary>
    public static IEquipment GetItem(EquipmentType type, int tier)
    {
        var assets = AssetFinder.AllEquipment;
        EquipmentAsset asset = null;
        if (type == EquipmentType.Usable)
        {
            asset = assets.Where(e => e.ID == (tier <= 3 ? "equipment_grenade_1" : "equipment_grenade_2")).GetRandom();
        }
        else if (type == EquipmentType.Item)
        {
            if (tier == 4)
            {
                asset = assets.Where(e => e.Type == type && e.Tier > 0 && e.Tier <= tier && e.Stats.GetEffectDefense(CharacterStatus.Effect.Poisoned) > 0).GetRandom();
            }
            else
            {
                asset = assets.Where(e => e.Type == type && e.Tier > 0 && e.Tier <= tier && e.Stats.GetEffectDefense(CharacterStatus.Effect.Burning) > 0).GetRandom();
            }
        }
        else if (type == EquipmentType.Armor)
        {
            if (tier < 3)
            {
                asset = assets.Where(e => e.Type == type && e.Tier >= 0 && e.Tier <= tier && !e.DropOnly && e.CharacterClass == Character.ClassType.None).GetRandom();
            }
            else
            {
                asset = assets.Where(e => e.Type == type && e.Tier > 0 && e.Tier <= tier && !e.DropOnly && e.CharacterClass == Character.ClassType.None).GetRandom();
            }
        }
        else
        {
            asset = assets.Where(e => e.Type == type && e.Tier > 0 && e.Tier <= tier).GetRandom();
        }

        // A null pick from the branch above triggers a retry with only the type and the 1-to-tier
        // range, dropping the effect, drop-only and class filters; at tier 0 or below this range
        // is empty too.
        if (asset == null)
        {
            asset = assets.Where(e => e.Type == type && e.Tier > 0 && e.Tier <= tier).GetRandom();
        }
        return Utils.CreateEquipmentInstance(asset, CharacterBody.GenderType.None);
    }

    /// <summary>
    /// Prefers a random asset bound to the class within a window just below tier, whose lower bound
    /// Max(tier - 2, 1) is exclusive: tier 5 allows 4 and 5, tier 2 allows only 2, and tier 1
    /// allows nothing. Without a match it falls back to the class-free GetItem.
    /// </summary>
    public static IEquipment GetItem(Character.ClassType klass, EquipmentType type, int tier)
    {
        var assets = AssetFinder.AllEquipment;
        var characterClass = AssetFinder.AllCharacterClasses.FirstOrDefault(c => c.Class == klass);
        var asset = assets.Where(e => e.Type == type && e.Tier > Mathf.Max(tier - 2, 1) && e.Tier <= tier && e.CharacterClass == klass).GetRandom();

        if (asset != null)
        {
            return Utils.CreateEquipmentInstance(asset, CharacterBody.GenderType.None);
        }

        return GetItem(type, tier);
    }

    /// <summary>
    /// Drops null entries and returns a deferred ordered query, evaluated again on each
    /// enumeration. For a weapon list with a character, the score is twice the tier, plus one for a
    /// weapon of the character's classes and minus one for any other weapon. A matching tier-2
    /// weapon scores 5 and ties a non-matching tier-3 one, so ID decides. Otherwise items sort by
    /// tier descending, then by type, then by ID.
    /// </summary>
    public static IEnumerable<IEquipment> SortInventory(IEnumerable<IEquipment> inventory, EquipmentType type = EquipmentType.None, Character character = null)
    {
        if (type == EquipmentType.Weapon && character != null)
        {
            inventory = inventory.Where(o => o != null).OrderByDescending(o => 2 * o.Tier + (o is Weapon ? (character.WeaponClasses.Contains((o as Weapon).Class) ? 1 : -1) : 0)).ThenBy(o => o.ID);
        }
        else
        {
            inventory = inventory.Where(o => o != null).OrderByDescending(o => o.Tier).ThenBy(o => o.Type).ThenBy(o => o.ID);
        }

        return inventory;
    }

    /// <summary>
    /// True only for characters whose game object has the Player tag and that are not AI-driven.
    /// </summary>
    public static bool IsPlayerControlled(Character character)
    {
        return IsAlly(character) && !character.IsAI;
    }

    public static bool IsAlly(Character character)
    {
        return IsAlly(character.Object);
    }

    /// <summary>
    /// A missing game object counts as not an ally rather than throwing; Unity's overloaded null
    /// check also treats a destroyed object as null here.
    /// </summary>
    static bool IsAlly(GameObject go)
    {
        return go != null && go.CompareTag("Player");
    }

    /// <summary>
    /// Allows assignment only while the character's class is None; the offered class is not
    /// consulted.
    /// </summary>
    public static bool CanAssignClass(CharacterClass characterClass, Character character)
    {
        return character.Class == Character.ClassType.None;
    }

    /// <summary>
    /// Builds a new list on each call, so callers may change it without affecting others.
    /// </summary>
    public static List<EquipmentType> GetEquipmentSlots()
    {
        return new List<EquipmentType>()
        {
            EquipmentType.Weapon,
            EquipmentType.Armor,
            EquipmentType.Usable,
            EquipmentType.Item,
        };
    }

    /// <summary>
    /// The thirteen layer types in fixed order, Floor first and Item last, returned as a fresh
    /// array each call.
    /// </summary>
    public static EquipmentType[] GetCharacterLayerOrder()
    {
        return new EquipmentType[]
        {
            EquipmentType.Floor,
            EquipmentType.Underneath,
            EquipmentType.Body,
            EquipmentType.Left,
            EquipmentType.Extra,
            EquipmentType.Hair,
            EquipmentType.Head,
            EquipmentType.Armor,
            EquipmentType.Feature,
            EquipmentType.Weapon,
            EquipmentType.Usable,
            EquipmentType.Class,
            EquipmentType.Item,
        };
    }

    /// <summary>
    /// Creates a character of the given level, passing the team to the assembly, and marks it as a
    /// merc; unlike GetMercs it neither locks it nor adds it to the team.
    /// </summary>
    public static Character GetMerc(int level, List<Character> team = null)
    {
        var character = GetPlayerCharacter(level, team);
        character.IsMerc = true;
        return character;
    }

    /// <summary>
    /// Fills the team, or a new one when null, with locked mercs until it holds count members,
    /// growing the caller's list in place. It then returns a new list sorted by level, highest
    /// first. Each pass takes the highest level whose points threshold is exceeded and that has
    /// fewer than maxLevel members. Points never drop inside the loop, so the defaults (count 8,
    /// points 999) give two each of levels 5, 4, 3 and 2.
    /// </summary>
    public static List<Character> GetMercs(int count = 8, List<Character> team = null, int points = 999)
    {
        if (team == null)
        {
            team = new List<Character>();
        }

        // One per five mercs, rounded and kept between 1 and 2: count 8 gives 1.6, which rounds to
        // 2; count 3 gives 0.6, which rounds to 1; count 2 gives 0.4, which rounds to 0 and is
        // clamped to 1.
        var maxLevel = Mathf.Clamp(Mathf.RoundToInt(count / 5f), 1, 2);

        while (team.Count < count)
        {
            Character character = null;
            // Members already in a passed-in team count toward these per-level caps.
            if (points > 200 && team.Where(c => c.Level == 5).Count() < maxLevel)
            {
                character = GetPlayerCharacter(5, team);
            }
            else if (points > 100 && team.Where(c => c.Level == 4).Count() < maxLevel)
            {
                character = GetPlayerCharacter(4, team);
            }
            else if (points > 75 && team.Where(c => c.Level == 3).Count() < maxLevel)
            {
                character = GetPlayerCharacter(3, team);
            }
            else if (points > 50 && team.Where(c => c.Level == 2).Count() < maxLevel)
            {
                character = GetPlayerCharacter(2, team);
            }
            else
            {
                character = GetPlayerCharacter(1, team);
            }

            character.IsMerc = true;
            character.IsLocked = true;

            team.Add(character);
        }

        team = team.OrderByDescending(c => c.Level).ToList();

        return team;
    }

    /// <summary>
    /// Builds a recruit of the class whose level follows the difficulty. It then offers armor, an
    /// item and a usable picked with the difficulty's underlying integer as tier.
    /// </summary>
    public static Character GetRecruitWithRandomEquipment(Character.ClassType klass, Mission.Difficulty difficulty)
    {
        var character = GetPlayerCharacter(klass, difficulty);
        int tier = (int)difficulty;

        equipItem(character, GetItem(klass, EquipmentType.Armor, tier));
        equipItem(character, GetItem(klass, EquipmentType.Item, tier));
        equipItem(character, GetItem(klass, EquipmentType.Usable, tier));

        return character;
    }

    /// <summary>
    /// Items the character cannot equip are skipped without notice.
    /// </summary>
    static void equipItem(Character character, IEquipment item)
    {
        if (item.CanEquip(character))
        {
            character.ReplaceItem(item, null);
        }
    }

    /// <summary>
    /// Fills the team, or a new one when null, up to count recruits, growing the caller's list in
    /// place and returning it. At most one recruit each of levels 6, 4, 3 and 2 is added when
    /// points exceed that level's threshold. After that come females until they reach max, then
    /// males likewise, then unconstrained recruits. With the defaults (count 8, points 75) only the
    /// level-2 rule is open, since 75 is not above 75.
    /// </summary>
    public static List<Character> GetRecruits(int count = 8, List<Character> team = null, int points = 75)
    {
        if (team == null)
        {
            team = new List<Character>();
        }

        // Half the target size per gender, rounded: count 8 gives 4. Recruits added by the level
        // rules count toward this cap too.
        var max = Mathf.RoundToInt(count * 0.5f);

        while (team.Count < count)
        {
            Character character = null;

            if (points > 200 && team.Where(c => c.Level == 6).Count() < 1)
            {
                character = GetPlayerCharacter(6, team);
            }
            else if (points > 100 && team.Where(c => c.Level == 4).Count() < 1)
            {
                character = GetPlayerCharacter(4, team);
            }
            else if (points > 75 && team.Where(c => c.Level == 3).Count() < 1)
            {
                character = GetPlayerCharacter(3, team);
            }
            else if (points > 50 && team.Where(c => c.Level == 2).Count() < 1)
            {
                character = GetPlayerCharacter(2, team);
            }
            else if (team.Where(c => c.Gender == CharacterBody.GenderType.Female).Count() < max)
            {
                character = GetPlayerCharacter(CharacterBody.GenderType.Female, team);
            }
            else if (team.Where(c => c.Gender == CharacterBody.GenderType.Male).Count() < max)
            {
                character = GetPlayerCharacter(CharacterBody.GenderType.Male, team);
            }
            else
            {
                character = GetPlayerCharacter(team);
            }


            team.Add(character);
        }

        return team;
    }

    /// <summary>
    /// Draws the recruit's level from the campaign level, using Random.Range's exclusive integer
    /// upper bound. Level 2 yields 0 or 1, levels 3-4 yield 0 to 2, and levels 8-9 yield 0 to 5.
    /// Any other campaign level, or no game state, leaves 0.
    /// </summary>
    public static Character GetDialogRecruit()
    {
        int rank = 0;

        if (GameState.instance != null)
        {
            switch (GameState.instance.Stats.Level)
            {
                case 2:
                    rank = Random.Range(0, 2);
                    break;

                case 3:
                case 4:
                    rank = Random.Range(0, 3);
                    break;

                case 5:
                    rank = Random.Range(0, 4);
                    break;

                case 6:
                case 7:
                    rank = Random.Range(0, 5);
                    break;

                case 8:
                case 9:
                    rank = Random.Range(0, 6);
                    break;

            }
        }

        // Binds to GetPlayerCharacter(int) rather than the overload with an optional team, because
        // C# prefers the candidate that needs no defaulted arguments.
        return GetPlayerCharacter(rank);
    }

    public static Character GetPlayerCharacter(List<Character> team, int level, CharacterAsset asset = null)
    {
        var assembly = new CharacterAssembly()
        {
            Team = team,
            Level = level,
            Asset = asset
        };
        return assembly.GetPlayerCharacter();
    }

    /// <summary>
    /// The overloads differ only in which assembly options they set; the rest keep
    /// CharacterAssembly's defaults.
    /// </summary>
    public static Character GetPlayerCharacter(List<Character> team = null)
    {
        var assembly = new CharacterAssembly()
        {
            Team = team
        };

        return assembly.GetPlayerCharacter();
    }

    /// <summary>
    /// Medium through Insane map to levels 3, 5, 7 and 9; any other difficulty stays at level 1.
    /// </summary>
    public static Character GetPlayerCharacter(Character.ClassType klass, Mission.Difficulty difficulty)
    {
        int level = 1;
        switch (difficulty)
        {
            case Mission.Difficulty.Medium: level = 3; break;
            case Mission.Difficulty.Hard: level = 5; break;
            case Mission.Difficulty.Impossible: level = 7; break;
            case Mission.Difficulty.Insane: level = 9; break;
        }
        var assembly = new CharacterAssembly()
        {
            Klass = klass,
            Level = level,
        };
        return assembly.GetPlayerCharacter();
    }

    public static Character GetPlayerCharacter(int level)
    {
        var assembly = new CharacterAssembly()
        {
            Level = level
        };
        return assembly.GetPlayerCharacter();
    }

    public static Character GetPlayerCharacter(Character.ClassType klass, int level)
    {
        var assembly = new CharacterAssembly()
        {
            Klass = klass,
            Level = level
        };
        return assembly.GetPlayerCharacter();
    }

    public static Character GetPlayerCharacter(int level, List<Character> team = null)
    {
        var assembly = new CharacterAssembly()
        {
            Level = level,
            Team = team
        };
        return assembly.GetPlayerCharacter();
    }

    public static Character GetPlayerCharacter(Character.Faction faction, List<Character> team = null)
    {
        var assembly = new CharacterAssembly()
        {
            Faction = faction,
            Team = team
        };
        return assembly.GetPlayerCharacter();
    }

    public static Character GetPlayerCharacter(CharacterBody.GenderType gender, List<Character> team = null)
    {
        var assembly = new CharacterAssembly()
        {
            Gender = gender,
            Team = team
        };
        return assembly.GetPlayerCharacter();
    }

    public static Character GetPlayerCharacter(CharacterAsset asset, List<Character> team = null)
    {
        var assembly = new CharacterAssembly()
        {
            Asset = asset,
            Team = team
        };
        return assembly.GetPlayerCharacter();
    }

    /// <summary>
    /// Configured like the asset overload of GetPlayerCharacter, but built through the assembly's
    /// enemy path.
    /// </summary>
    public static Character GetEnemyCharacter(CharacterAsset asset, List<Character> team = null)
    {
        var assembly = new CharacterAssembly()
        {
            Asset = asset,
            Team = team
        };
        return assembly.GetEnemyCharacter();
    }

    /// <summary>
    /// Integer Random.Range excludes the maximum, so index 0 or 1 comes out with equal odds.
    /// </summary>
    public static CharacterBody.GenderType GetRandomGender()
    {
        var genders = new CharacterBody.GenderType[] { CharacterBody.GenderType.Male, CharacterBody.GenderType.Female };
        return genders[Random.Range(0, genders.Length)];
    }

    /// <summary>
    /// Removes every entry with the new item's type and appends the item; Except returns distinct
    /// elements, so duplicates among the remaining entries are dropped too.
    /// </summary>
    static EquipmentAsset[] replaceDefaultInventory(EquipmentAsset[] inventory, EquipmentAsset item)
    {
        var withoutType = inventory.Except(inventory.Where(e => e.Type == item.Type)).ToList();
        withoutType.Add(item);
        return withoutType.ToArray();
    }

    public static VoicePack GetCharacterVoice()
    {
        return GetCharacterVoice(GetRandomGender());
    }

    /// <summary>
    /// Prefers a random voice of this gender that is not taken. With a game team, taken means used
    /// by a team member; otherwise it means listed in usedVoiceIds. When every voice is taken it
    /// reuses any voice of the gender, and it returns null if there is none.
    /// </summary>
    public static VoicePack GetCharacterVoice(CharacterBody.GenderType Gender)
    {
        var allVoices = AssetFinder.AllVoices.Where(v => v.Gender == Gender).ToArray();
        var voices = new VoicePack[0];

        if (GameState.instance != null && GameState.Team != null)
        {
            voices = allVoices.Where(v => !GameState.Team.Any(c => c.Voice == v)).ToArray();
        }
        else
        {
            // Created on first need so the filter below never reads a null list.
            if (usedVoiceIds == null)
            {
                usedVoiceIds = new List<string>();
            }
            voices = allVoices.Where(v => !usedVoiceIds.Any(u => u == v.ID)).ToArray();
        }

        if (voices.Length > 0)
        {
            return voices[Random.Range(0, voices.Length)];
        }
        else if (allVoices.Length > 0)
        {
            return allVoices[Random.Range(0, allVoices.Length)];
        }

        return null;
    }
}
public class DialogTags
{
    public const string TeamMaxSize = "max-characters";
}
