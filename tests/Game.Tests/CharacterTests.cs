/*
 * Tests that build characters with CharacterAssembly from assets made in memory, then act on them
 * and check the derived numbers. The actions are setting Damage, using items, applying statuses,
 * ticking turns and gaining experience. Three static helpers make an equipment asset, a raider
 * character asset carrying a weapon and armour, and a status around a fresh status asset. Each
 * test builds its own character from these helpers, and the status test removes the listener it
 * adds to the shared Events.instance.
 */
using System.Collections.Generic;
using System.Linq;
using GameEvents;
using UnityEngine;
using Xunit;

// Characters as CharacterAssembly builds them from an asset, and the rules of their health, status effects and levels.
public class CharacterTests : Scene
{
	/// <summary>
	/// Only the type, stats and special are set; every other field of the asset keeps its default.
	/// </summary>
	static EquipmentAsset Item(EquipmentType type, Stats stats, UsableSpecial special = UsableSpecial.None)
	{
		var item = ScriptableObject.CreateInstance<EquipmentAsset>();
		item.Type = type;
		item.Stats = stats;
		item.Special = special;
		return item;
	}

	// a level 3 butcher with a rifle and armour
	static CharacterAsset Raider(int level = 3)
	{
		var asset = ScriptableObject.CreateInstance<CharacterAsset>();
		asset.ID = "raider";
		asset.Name = "Raider";
		asset.Faction = Character.Faction.Raiders;
		asset.Class = Character.ClassType.Butcher;
		asset.Level = level;
		asset.Gender = CharacterBody.GenderType.Male;
		// These extra health and armour points add to the armour's, giving the totals checked as
		// HealthMax and Armor.
		asset.Stats = new Stats { HealthAdditional = 2, Armor = 1 };
		// The weapon is first, so a test can reach it as Inventory[0].
		asset.Inventory = new[]
		{
			Item(EquipmentType.Weapon, new Stats { Attack = 3, Critical = 5, Ammo = 2, Range = 6 }),
			Item(EquipmentType.Armor, new Stats { Armor = 2, HealthAdditional = 1 }),
		};
		return asset;
	}

	/// <summary>
	/// Turns is how long the effect lasts and Health its change at each tick, so a negative value
	/// hurts.
	/// </summary>
	static CharacterStatus Status(CharacterStatus.Effect effect, int turns, int health = 0)
	{
		var asset = ScriptableObject.CreateInstance<CharacterStatusAsset>();
		asset.Status = effect;
		asset.Stats = new Stats { Turns = turns, Health = health };
		return new CharacterStatus { Asset = asset };
	}

	[Fact]
	public void AnEnemyBuiltFromItsAssetHasTheStatsOfItsClassLevelAndEquipment()
	{
		var raider = new CharacterAssembly { Asset = Raider() }.GetEnemyCharacter();

		Assert.True(raider.IsEnemyCharacter);
		Assert.Equal(3, raider.Level);
		// A class stat equal to the level, 3 here.
		Assert.Equal(3, raider.GetStatValue(Character.ClassType.Butcher));
		// 5, the asset's and the armour's extra health, and a butcher's point of health a level
		Assert.Equal(5 + 2 + 1 + 3, raider.HealthMax);
		Assert.Equal(raider.HealthMax, raider.Health);
		Assert.Equal(1 + 2, raider.Armor);
		// The display runs from the weapon's Attack 3 to its Critical 5.
		Assert.Equal("3-5", raider.GetTotalStatDisplayValue(PlayerStat.Type.Attack));
		Assert.Equal(6f, raider.Range);
		// The clip starts full at the weapon's Ammo.
		Assert.Equal(2, raider.Weapon.AmmoLeft);
	}

	[Fact]
	public void ReloadingAWeaponOutsideTheClassesWeaponsTakesEveryMoveLeft()
	{
		// soldiers use rifles and heavy weapons (LevelUp/Classes)
		var asset = Raider(1);
		// A soldier holding a rifle keeps the reload at its cost of one move.
		asset.Class = Character.ClassType.Soldier;
		asset.Inventory[0].Class = Weapon.ClassType.Rifle;
		var soldier = new CharacterAssembly { Asset = asset }.GetEnemyCharacter();
		soldier.Initialize();
		var reload = new Move { Mover = soldier, Type = MoveType.Reload };
		Assert.Equal(1, reload.RequiredMoves);

		var shotgun = Item(EquipmentType.Weapon, new Stats { Attack = 4, Ammo = 1 });
		shotgun.Class = Weapon.ClassType.Shotgun;
		// A shotgun is outside a soldier's weapons, so the same reload now costs all the moves
		// left, which are 2.
		soldier.ReplaceItem(Utils.CreateEquipmentInstance(shotgun));

		Assert.Equal(soldier.Moves, reload.RequiredMoves);
		Assert.Equal(2, soldier.Moves);
	}

	[Fact]
	public void AnActiveSkillGivesItsStatsOnlyForTheTurnsAfterItIsUsed()
	{
		// a butcher has Enrage from level 1 (LevelUp/Skills: active, +2 attack for 2 turns)
		var raider = new CharacterAssembly { Asset = Raider(1) }.GetEnemyCharacter();
		// Single throws unless exactly one usable skill belongs to the butcher class.
		var enrage = raider.Usables.OfType<UsableSkill>().Single(s => s.Asset.Class == Character.ClassType.Butcher);
		Assert.Equal(0, raider.DamageBonus);

		raider.UseItem(enrage);
		Assert.Equal(2, raider.DamageBonus);
		// After one turn the +2 still holds; only the second turn ends it.
		raider.IncrementTurn();
		Assert.Equal(2, raider.DamageBonus);
		raider.IncrementTurn();
		Assert.Equal(0, raider.DamageBonus);
	}

	[Fact]
	public void DamageKillsAtZeroTheDeadAreNotHealedAndARevive33ItemBringsBackAThird()
	{
		var raider = new CharacterAssembly { Asset = Raider() }.GetEnemyCharacter();

		// HealthMax is 11, so 4 damage leaves 7.
		raider.Damage = 4;
		Assert.Equal(7, raider.Health);
		// Negative damage heals, but 7 + 10 is capped at HealthMax 11.
		raider.Damage = -10;
		Assert.Equal(11, raider.Health);
		// 20 damage stops at 0 rather than going negative, and the character is dead.
		raider.Damage = 20;
		Assert.Equal(0, raider.Health);
		Assert.True(raider.Dead);
		Assert.False(raider.CanAttack);

		// Healing a dead character leaves it dead; only Revive brings it back.
		raider.Damage = -5;
		Assert.True(raider.Dead);
		var revive = (IUsable)Utils.CreateEquipmentInstance(Item(EquipmentType.Usable, new Stats { Uses = 1 }, UsableSpecial.Revive33));
		Assert.True(raider.Revive(revive));
		// A third of 11 is about 3.67, which comes out here as 4.
		Assert.Equal(4, raider.Health);
	}

	[Fact]
	public void AStatusEffectTicksAtTheStartOfEachOfItsTurnsAndIsThenCleared()
	{
		var raider = new CharacterAssembly { Asset = Raider() }.GetEnemyCharacter();
		var ticks = new List<int>();
		// Records the health change of each tick the status raises.
		Events.EventDelegate<StatusHealthChangeEvent> onTick = e => ticks.Add(e.HealthChange);
		Events.instance.AddListener(onTick);

		// Burning lasts 2 turns at -1 a tick; the stun lasts 1 turn with no health change.
		raider.ApplyStatusEffect(Status(CharacterStatus.Effect.Burning, 2, -1));
		raider.ApplyStatusEffect(Status(CharacterStatus.Effect.Stunned, 1));
		raider.IncrementTurn();
		Assert.True(raider.HasStatusEffect(CharacterStatus.Effect.Stunned));
		raider.IncrementTurn();
		Assert.False(raider.HasStatusEffect(CharacterStatus.Effect.Stunned));
		Assert.True(raider.HasStatusEffect(CharacterStatus.Effect.Burning));
		raider.IncrementTurn();
		// Removed before the asserts, so the listener does not outlive this test on the shared
		// event hub.
		Events.instance.RemoveListener(onTick);

		// burning hurt one a turn for its two turns (the event's value is the damage); the stun lasted one turn
		Assert.Equal(new[] { 1, 1 }, ticks);
		Assert.Empty(raider.CurrenStatusEffects);
	}

	[Fact]
	public void ExperienceToTheGoalGivesALevelUpThatTheLevelUpEventTakesWithItsPoints()
	{
		// Level 0, built as a player character so that it gains experience.
		var recruit = new CharacterAssembly { Asset = Raider(0) }.GetPlayerCharacter();
		int health = recruit.HealthMax;
		// Damage taken first, so the level-up's heal can be seen.
		recruit.Damage = 3;

		recruit.AddExperience(100);
		Assert.False(recruit.IsLevelUp);
		// 160 experience in all reaches the goal; the 10 left after the level-up puts the goal at
		// 150.
		recruit.AddExperience(60);
		Assert.True(recruit.IsLevelUp);
		var points = new CharacterStats { Constitution = 1 };
		points.AddStatValue(Character.ClassType.Butcher, 1);
		// The level-up is applied by raising this event with the points to add, not by a call on
		// the character.
		Events.instance.Raise(new LevelUpEvent { Character = recruit, StatsChange = points });

		Assert.Equal(1, recruit.Level);
		Assert.Equal(10, recruit.GameStats.Experience);
		Assert.False(recruit.IsLevelUp);
		// a point of constitution gives 3 health, a butcher's point 1; the level up heals
		Assert.Equal(health + 3 + 1, recruit.HealthMax);
		Assert.Equal(recruit.HealthMax, recruit.Health);
	}
}
