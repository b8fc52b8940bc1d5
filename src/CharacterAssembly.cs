/*
 * Callers set the public fields (team, level, asset, class, faction, gender) and then call
 * GetPlayerCharacter or GetEnemyCharacter. Each call replaces the shared character field, which
 * the private helpers then read and fill in turn. A field that is set wins over the asset, and the
 * asset wins over a random pick. Both builders set identity first, then levels and class points,
 * then equipment, and they end with ResetHealth and Reload once stats and gear are in place.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Builds characters: crew recruits and mercs (GetPlayerCharacter) and enemies (GetEnemyCharacter),
/// from an asset when given, else at random; names and voices are not repeated within the team.
/// </summary>
public class CharacterAssembly
{
	/// <summary>
	/// Levels gain one point a class and a stat up to this
	/// </summary>
	private const int MaxPoints = 5;

	/// <summary>
	/// Stats a crew level can raise; setLevel picks only among those still below MaxPoints.
	/// </summary>
	private static readonly PlayerStat.Type[] levelUpStats = new PlayerStat.Type[]
	{
		PlayerStat.Type.Constitution,
		PlayerStat.Type.Awareness,
		PlayerStat.Type.Reaction,
		PlayerStat.Type.Speed,
		PlayerStat.Type.Grit,
	};

	public List<Character> Team;
	public int Level;
	public CharacterAsset Asset;
	public Character.ClassType Klass = Character.ClassType.None;
	public Character.Faction Faction = Character.Faction.None;
	public CharacterBody.GenderType Gender = CharacterBody.GenderType.Null;

	/// <summary>
	/// The character being built; each Get call replaces it, and every private helper reads or
	/// fills this one.
	/// </summary>
	private Character character;

	public Character GetPlayerCharacter()
	{
		character = new Character();
		if (Asset != null)
		{
			character.Asset = Asset;
		}
		character.Tag = "Player";
		// Set before the name, voice and equipment, because getVoice, setAssetEquipment and
		// setDefaultBody all filter by character.Gender.
		character.Gender = getGender();
		character.Name = Asset != null && !string.IsNullOrEmpty(Asset.Name) ? Asset.Name : getName();
		// The Faction field wins, then the asset's faction, and with neither the character is
		// Human.
		character.FactionAssoc = Faction != Character.Faction.None ? Faction : (Asset != null ? Asset.Faction : Character.Faction.Human);
		character.Voice = Asset != null && Asset.Voice != null ? Asset.Voice : getVoice();

		// A Level of 0 means take the asset's level: Level 0 with an asset of level 3 gives 3,
		// while Level 2 gives 2 whatever the asset says.
		int level = Asset != null && Level == 0 ? Asset.Level : Level;
		var klass = Klass != Character.ClassType.None ? Klass : (Asset != null ? Asset.Class : Character.ClassType.None);
		// A classless character gets a random class only if it has levels to spend, so a level 0
		// recruit stays classless.
		if (klass == Character.ClassType.None && level > 0)
		{
			klass = getRandomClass();
		}
		setLevel(level, klass, true);

		if (Asset != null)
		{
			setAssetEquipment();
		}
		else
		{
			setDefaultBody();
		}
		// Neither the asset nor the default body has to supply a weapon, so one is added when the
		// weapon slot is empty.
		if (character.GetEquipment(EquipmentType.Weapon) == null)
		{
			character.AddDefaultItem(getDefaultWeapon());
		}

		character.ResetHealth();
		character.Reload();
		return character;
	}

	public Character GetEnemyCharacter()
	{
		character = new Character()
		{
			Asset = Asset,
		};
		// Enemies need an Asset here; its faction decides whether this is a turret, and unlike the
		// crew no stat points are rolled.
		bool isTurret = Asset.Faction == Character.Faction.Turrets;
		character.Tag = isTurret ? "Turret" : "Enemy";
		character.IsTurret = isTurret;
		character.Gender = getGender();
		character.Name = !string.IsNullOrEmpty(Asset.Name) ? Asset.Name : getName();
		character.Voice = Asset.Voice;

		setLevel(Asset.Level, Asset.Class, false);
		setAssetEquipment();

		character.ResetHealth();
		character.Reload();
		return character;
	}

	private CharacterBody.GenderType getGender()
	{
		if (Gender != CharacterBody.GenderType.Null)
		{
			return Gender;
		}
		if (Asset != null && Asset.Gender != CharacterBody.GenderType.Null)
		{
			return Asset.Gender;
		}
		return CharacterUtils.GetRandomGender();
	}

	private string getName()
	{
		string name = RandomGenerator.GetCharacterName();
		// Draws again up to 10 times while a teammate already has the name, then keeps the last
		// draw even if it still clashes.
		for (int i = 0; i < 10 && Team != null && Team.Any(c => c.Name == name); i++)
		{
			name = RandomGenerator.GetCharacterName();
		}
		return name;
	}

	private VoicePack getVoice()
	{
		var voices = AssetFinder.AllVoices.Where(v => v.Gender == character.Gender).ToArray();
		var unused = voices.Where(v => Team == null || !Team.Any(c => c.Voice == v)).ToArray();
		// A random voice of this gender that no teammate uses; with no team, or every such voice
		// taken, CharacterUtils picks one instead.
		if (unused.Length > 0 && Team != null)
		{
			return unused[Random.Range(0, unused.Length)];
		}
		return CharacterUtils.GetCharacterVoice(character.Gender);
	}

	private Character.ClassType getRandomClass()
	{
		IEnumerable<Character.ClassType> classes = null;
		// Saved unlocked classes come first; with no save or an empty list, it falls back to every
		// unlocked class asset except None and Rookie.
		if (GameState.instance != null && GameState.instance.SaveData != null && GameState.instance.SaveData.ClassesUnlocked != null)
		{
			classes = GameState.instance.SaveData.ClassesUnlocked;
		}
		if (classes == null || !classes.Any())
		{
			classes = AssetFinder.AllCharacterClasses
				.Where(c => !c.Locked && c.Class != Character.ClassType.None && c.Class != Character.ClassType.Rookie)
				.Select(c => c.Class);
		}
		// Returns None when no class is available at all.
		return classes.Any() ? classes.GetRandom() : Character.ClassType.None;
	}

	/// <summary>
	/// Gives the points of each level: one in the class, and for the crew one in a random stat
	/// </summary>
	private void setLevel(int level, Character.ClassType klass, bool withStats)
	{
		character.SetLevel(level);
		var stats = character.Stats;
		if (klass != Character.ClassType.None)
		{
			// Registers the class with zero points, so it appears in Classes even at level 0.
			stats.AddStatValue(klass, 0);
		}
		// Example: level 7 as Soldier raises Soldier one point per level until it stops at 5,
		// while for the crew each of the 7 levels still adds one point to a random stat below 5.
		for (int i = 0; i < level; i++)
		{
			if (klass != Character.ClassType.None && stats.GetStatValue(klass) < MaxPoints)
			{
				stats.AddStatValue(klass, 1);
			}
			if (withStats)
			{
				var open = levelUpStats.Where(s => stats.GetStatValue(s) < MaxPoints).ToArray();
				if (open.Length > 0)
				{
					stats.AddStatValue(open[Random.Range(0, open.Length)], 1);
				}
			}
		}
		character.clearCache();
	}

	/// <summary>
	/// The asset's equipment and body parts, and one random part of each type it offers
	/// </summary>
	private void setAssetEquipment()
	{
		if (Asset.Inventory != null)
		{
			foreach (var item in Asset.Inventory.Where(e => e != null && e.HasGender(character.Gender)))
			{
				character.AddDefaultItem(Utils.CreateEquipmentInstance(item, character.Gender));
			}
		}
		if (Asset.InventoryRand != null)
		{
			// Grouping by type keeps one random item per type among those that fit the gender.
			foreach (var group in Asset.InventoryRand.Where(e => e != null && e.HasGender(character.Gender)).GroupBy(e => e.Type))
			{
				character.AddDefaultItem(Utils.CreateEquipmentInstance(group.GetRandom(), character.Gender));
			}
		}
	}

	/// <summary>
	/// A random default part of each body type for the character's gender
	/// </summary>
	private void setDefaultBody()
	{
		var slots = CharacterUtils.GetEquipmentSlots();
		// Types used by equipment slots are left out, so only default items of the other types are
		// picked, one of each type.
		var parts = AssetFinder.AllEquipment
			.Where(e => e.Default && !slots.Contains(e.Type) && e.HasGender(character.Gender))
			.GroupBy(e => e.Type);
		foreach (var group in parts)
		{
			character.AddDefaultItem(Utils.CreateEquipmentInstance(group.GetRandom(), character.Gender));
		}
	}

	/// <summary>
	/// The lowest tier weapon of the character's weapon classes (a rifle when it has none)
	/// </summary>
	private IEquipment getDefaultWeapon()
	{
		var weaponClasses = character.WeaponClasses;
		var weapons = AssetFinder.AllEquipment.Where(e => e.Type == EquipmentType.Weapon && !e.DropOnly);
		// Falls back from the character's weapon classes to rifles, then to any weapon, and takes
		// the lowest Tier; the result is null only if no weapon outside the drop-only ones exists.
		var options = weapons.Where(e => weaponClasses.Contains(e.Class));
		if (!options.Any())
		{
			options = weapons.Where(e => e.Class == Weapon.ClassType.Rifle);
		}
		if (!options.Any())
		{
			options = weapons;
		}
		var asset = options.OrderBy(e => e.Tier).FirstOrDefault();
		return asset != null ? Utils.CreateEquipmentInstance(asset, character.Gender) : null;
	}
}
