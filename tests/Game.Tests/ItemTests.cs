/*
 * Tests items, skills, offers and loot through the objects and events that use them, with each
 * equipment instance built from an AssetFinder asset by the item helper. The medkit and skill
 * tests work on plain objects. The deal and loot tests make GameState or ArenaManager, step once,
 * raise events and then read the state those events changed.
 */
using System.Collections.Generic;
using System.Linq;
using GameEvents;
using UnityEngine;
using Xunit;

public class ItemTests : SaveScene
{
	static Equipment item(string id) => (Equipment)Utils.CreateEquipmentInstance(AssetFinder.AllEquipment.First(a => a.ID == id));

	[Fact]
	public void AMedkitIsUsedUntilItRunsOutAndIsFullAgainForTheNextMission()
	{
		var medic = CharacterUtils.GetPlayerCharacter(1);
		var kit = (UsableItem)item("usable_medkit_1");
		medic.ReplaceItem(kit);
		medic.Initialize();
		// Health is pushed near empty so the medkit has something to heal; one use is expected to
		// bring it to 4, or to HealthMax if that is lower.
		medic.Damage = medic.Health - 1;

		Assert.True(medic.CanUseItem(kit));
		medic.UseItem(kit);
		Assert.Equal(Mathf.Min(4, medic.HealthMax), medic.Health);
		medic.IncrementTurn();
		medic.UseItem(kit);
		medic.IncrementTurn();
		// The kit has two uses; once both are spent, CanUseItem is false until Initialize refills
		// it to 2.
		Assert.Equal(0, kit.UsesLeft);
		Assert.False(medic.CanUseItem(kit));

		medic.Initialize();
		Assert.Equal(2, kit.UsesLeft);
		Assert.True(medic.CanUseItem(kit));
	}

	[Fact]
	public void ASkillWaitsOutItsCooldownAndHasNoLimitOfUses()
	{
		var mend = new UsableSkill { Asset = AssetFinder.AllSkills.First(s => s.Special == UsableSpecial.Mend) };
		for (int use = 0; use < 3; use++)
		{
			Assert.True(mend.CanUse());
			mend.Use();
			// After each use, CanUse stays false for Cooldown increments and is true again after
			// them; three rounds show there is no cap on uses.
			for (int turn = 0; turn < mend.Cooldown; turn++)
			{
				Assert.False(mend.CanUse());
				mend.Increment();
			}
		}
		mend.Use();
		// Reset ends a running cooldown at once.
		mend.Reset();
		Assert.True(mend.CanUse());
	}

	[Fact]
	public void BuyingNeedsTheCreditsAndForACrewMemberARoomInTheTeam()
	{
		var offer = new MissionReward { Equipment = item("equipment_grenade_1") };
		Assert.True(offer.Cost > 0);
		Assert.False(offer.CanBuy(offer.Cost - 1, 1, 4));
		Assert.True(offer.CanBuy(offer.Cost, 1, 4));

		var recruit = new MissionReward { Character = CharacterUtils.GetPlayerCharacter(1) };
		Assert.False(recruit.CanBuy(recruit.Cost - 1, 1, 4));
		Assert.True(recruit.CanBuy(recruit.Cost, 1, 4));
		// The credits are enough, but 4 against 4 in the last two arguments refuses a crew member.
		Assert.False(recruit.CanBuy(recruit.Cost, 4, 4));
	}

	[Fact]
	public void ADealAtTheBaseIsPaidAndTheItemsChangeHands()
	{
		var state = Make<GameState>();
		EngineLoop.Step();
		Events.instance.Raise(new SetGameModeEvent { GameMode = GameMode.Easy });
		GameState.BaseInventory.Credits = 1000;
		var owned = item("equipment_grenade_2");
		GameState.BaseInventory.Equipment.Add(owned);
		var bought = new MissionReward { Equipment = item("equipment_grenade_1") };

		Events.instance.Raise(new CompleteTransactionEvent { Purchases = new List<IPurchaseable> { bought, owned } });
		Assert.Contains(bought.Equipment, GameState.BaseInventory.Equipment);
		Assert.DoesNotContain(owned, GameState.BaseInventory.Equipment);
		// Both costs come off the 1000 credits; with costs of 100 and 150, the state would hold
		// 750.
		Assert.Equal(1000 - bought.Cost - owned.Cost, state.Credits);
	}

	[Fact]
	public void ALootContainerIsCollectedOnceIntoTheMissionsLoot()
	{
		UnityEngine.SceneManagement.SceneManager.SetActiveSceneByName("Arena");
		Make<ArenaManager>();
		var mission = Mission.New();
		GameState.CurrentMission = mission;
		var drop = Make<LootDrop>();
		EngineLoop.Step();
		var fuel = new MissionReward { Fuel = 3 };
		var loot = new Loot { Rewards = new List<MissionReward> { fuel, new MissionReward { Credits = 20 } } };
		drop.SetLoot(loot);
		Events.instance.Raise(new DropLootEvent { Loot = loot });
		Assert.False(ArenaManager.IsLootCollected);

		Events.instance.Raise(new CollectContainerEvent { Container = drop });
		// The second collect adds nothing because the drop's Loot is null after the first, so
		// LootPickedUp holds the two rewards once: fuel 3 and 0, and 20 credits.
		Events.instance.Raise(new CollectContainerEvent { Container = drop });
		Assert.Equal(new[] { 3, 0 }, mission.LootPickedUp.Select(l => l.Fuel));
		Assert.Equal(20, mission.LootPickedUp.Sum(l => l.Credits));
		Assert.Null(drop.Loot);
		Assert.True(ArenaManager.IsLootCollected);
		Assert.False(drop.gameObject.activeSelf);
		// Cleared so that later tests don't start with this mission.
		GameState.CurrentMission = null;
	}
}
