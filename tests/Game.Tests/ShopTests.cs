/*
 * Each test starts a new easy game on slot 0 with a chosen sum of base credits, then drives the
 * merchant or the out-of-fuel panel. Both screens are built by hand as inactive GameObject trees,
 * their serialized fields set through Wire, then activated and worked with pointer clicks and
 * raised events. Every grid gets one prefab holding a ShowPurchaseableButton. listed reads the
 * purchaseable behind each shown button and button finds the one showing a given purchaseable, so
 * clicks and asserts address entries by what they hold. Between clicks the basket is read from
 * PurchaseableScreen's static Buying and Credits, and listeners go through listen so they come off
 * the hub when the test ends.
 */
using System.IO;
using System.Collections.Generic;
using System.Linq;
using GameEvents;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// The merchant (buy, sell, recruit) and the out-of-fuel choices, as the base's and the map's screens run them.
public class ShopTests : SaveScene
{

	/// <summary>
	/// First throws when no equipment asset has the id, and the cast throws if the instance made is
	/// not an Equipment.
	/// </summary>
	static Equipment item(string id) => (Equipment)Utils.CreateEquipmentInstance(AssetFinder.AllEquipment.First(a => a.ID == id));

	static GameObject child(GameObject parent, string name)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform);
		return go;
	}

	// a list of the merchant's: its items are ShowPurchaseableButtons made from one prefab (equipment and crew alike)
	static PurchaseableGrid grid(GameObject parent, string name)
	{
		var prefab = new GameObject(name + "Item");
		// The template stays inactive, so its own ShowPurchaseableButton never wakes.
		prefab.SetActive(false);
		prefab.AddComponent<ShowPurchaseableButton>();
		var list = child(parent, name).AddComponent<PurchaseableGrid>();
		// One prefab serves both fields, so crew and equipment entries alike are
		// ShowPurchaseableButtons that listed and button can find.
		Wire(list, "gridItemPrefab", prefab);
		Wire(list, "equipmentButtonPrefab", prefab);
		return list;
	}

	/// <summary>
	/// This reads the private selected field declared on PurchaseableButton from each shown button,
	/// in hierarchy order, giving what each entry shows.
	/// </summary>
	static IPurchaseable[] listed(PurchaseableGrid list) =>
		list.GetComponentsInChildren<ShowPurchaseableButton>().Select(b => (IPurchaseable)typeof(PurchaseableButton)
			.GetField("selected", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(b)).ToArray();

	/// <summary>
	/// IndexOf gives -1 for a purchaseable not shown, and indexing with it throws
	/// IndexOutOfRangeException; both lookups must see the children in the same order.
	/// </summary>
	static ShowPurchaseableButton button(PurchaseableGrid list, IPurchaseable purchaseable) =>
		list.GetComponentsInChildren<ShowPurchaseableButton>()[System.Array.IndexOf(listed(list), purchaseable)];

	GameState newGame(int credits)
	{
		var state = Make<GameState>();
		EngineLoop.Step();
		Events.instance.Raise(new StartGameEvent { Type = GameManager.GameType.New, SaveSlot = 0 });
		Events.instance.Raise(new SetGameModeEvent { GameMode = GameMode.Easy });
		// This is set after the start events, so it replaces whatever credits the new game began
		// with.
		GameState.BaseInventory.Credits = credits;
		return state;
	}

	// the merchant's modal as the base holds it: MerchantDisplayMgr over a window with the PurchaseableScreen
	(PurchaseableScreen screen, PurchaseableGrid available, PurchaseableGrid sellable, ButtonUI add, ButtonUI finish) merchant()
	{
		var root = new GameObject("Merchant");
		// The root is kept inactive while the fields are wired, so no component wakes before its
		// references are set; it is activated once wiring is done.
		root.SetActive(false);
		var window = child(root, "Window");
		var screen = window.AddComponent<PurchaseableScreen>();
		var available = grid(window, "Available");
		var sellable = grid(window, "Sellable");
		var chosen = grid(window, "Chosen");
		var add = child(window, "Add").AddComponent<ButtonUI>();
		var finish = child(window, "Finish").AddComponent<ButtonUI>();
		Wire(screen, "availableGrid", available.gameObject);
		Wire(screen, "sellableGrid", sellable.gameObject);
		Wire(screen, "chosenGrid", chosen.gameObject);
		Wire(screen, "selectedGo", child(window, "Selected"));
		Wire(screen, "addButton", add);
		Wire(screen, "finishButton", finish);
		Wire(screen, "closeButton", child(window, "Close").AddComponent<ButtonUI>());
		Wire(screen, "creditsLeftDisplay", child(window, "Credits").AddComponent<TextMeshProUGUI>());
		root.AddComponent<MerchantDisplayMgr>();
		root.SetActive(true);
		EngineLoop.Step();
		return (screen, available, sellable, add, finish);
	}

	static Mission merchantMission(params IPurchaseable[] wares)
	{
		var mission = Mission.New();
		mission.EncounterOutcome = new MissionEncounter.ScriptOutcome { Outcome = MissionEncounter.Outcome.ShowMerchant };
		// The wares keep the order given, which the listed asserts compare against.
		mission.ItemsToBuy = wares.ToList();
		return mission;
	}

	// every confirm is answered yes, as the player would click it
	void answerYes() => listen<OpenConfirmEvent>(e => e.Action(true));

	[Fact]
	public void AtAMerchantTheChosenWaresAreBoughtTheOwnedItemSoldAndTheListsUpdated()
	{
		var state = newGame(1000);
		var owned = item("equipment_grenade_2");
		GameState.BaseInventory.Equipment.Add(owned);
		var grenade = new MissionReward { Equipment = item("equipment_grenade_1") };
		var recruit = new MissionReward { Character = CharacterUtils.GetPlayerCharacter(1) };
		var mission = merchantMission(grenade, recruit);
		var (screen, available, sellable, add, finish) = merchant();
		// This listens before any click, so the confirm that finish opens is accepted at once.
		answerYes();

		Events.instance.Raise(new ShowMerchantEvent { Mission = mission });
		EngineLoop.Step();
		Assert.True(screen.gameObject.activeInHierarchy);
		Assert.Equal(new IPurchaseable[] { grenade, recruit }, listed(available));
		Assert.Contains(owned, listed(sellable));
		Assert.False(finish.Interactable);

		// choose the grenade (a click selects, the add button puts it in the basket) and the owned grenade (a second click adds)
		click(button(available, grenade));
		Assert.True(add.Interactable);
		click(add);
		click(button(sellable, owned));
		click(button(sellable, owned));
		Assert.Equal(new IPurchaseable[] { grenade, owned }, PurchaseableScreen.Buying);
		// One formula covers both kinds, each Cost taken with its own sign: if grenade.Cost were
		// 200 and owned.Cost -80, 880 would remain.
		Assert.Equal(1000 - grenade.Cost - owned.Cost, PurchaseableScreen.Credits);
		Assert.True(finish.Interactable);

		click(finish);
		// Ten steps let the purchase go through before the game's state is read.
		EngineLoop.Step(10);
		Assert.Equal(1000 - grenade.Cost - owned.Cost, state.Credits);
		Assert.Contains(grenade.Equipment, GameState.BaseInventory.Equipment);
		Assert.DoesNotContain(owned, GameState.BaseInventory.Equipment);
		// The bought ware leaves the mission's list and the available grid shows the same, with
		// the unbought recruit left.
		Assert.Equal(new IPurchaseable[] { recruit }, mission.ItemsToBuy);
		Assert.Equal(new IPurchaseable[] { recruit }, listed(available));
		Assert.Empty(PurchaseableScreen.Buying);
		Assert.True(state.RecruitsAdded);

		// Find takes the name given in merchant(), so renaming that child would make this null.
		click(screen.transform.Find("Close").GetComponent<ButtonUI>());
		Assert.False(screen.gameObject.activeInHierarchy);
	}

	[Fact]
	public void TheBasketTakesNoMoreThanTheCreditsAndACrewMemberOnlyWithRoomInTheTeam()
	{
		var state = newGame(0);
		var recruit = new MissionReward { Character = CharacterUtils.GetPlayerCharacter(1) };
		// Credits equal exactly the recruit's cost, so adding the recruit leaves zero.
		GameState.BaseInventory.Credits = recruit.Cost;
		var grenade = new MissionReward { Equipment = item("equipment_grenade_1") };
		var (screen, available, _, add, _) = merchant();
		var alerts = new List<string>();
		listen<OpenAlertEvent>(e => alerts.Add(e.Message));

		Events.instance.Raise(new ShowMerchantEvent { Mission = merchantMission(recruit, grenade) });
		click(button(available, recruit));
		click(button(available, recruit));
		Assert.Equal(new IPurchaseable[] { recruit }, PurchaseableScreen.Buying);
		Assert.Equal(0, PurchaseableScreen.Credits);
		click(button(available, grenade));
		// Nothing is left for the grenade, so add stays disabled and the second click only raises
		// one alert.
		Assert.False(add.Interactable);
		click(button(available, grenade));
		Assert.Single(alerts);
		Assert.Equal(new IPurchaseable[] { recruit }, PurchaseableScreen.Buying);

		// a click on a chosen item takes it out again and gives its credits back
		click(button(available, recruit));
		click(button(available, recruit));
		Assert.Empty(PurchaseableScreen.Buying);
		Assert.Equal(recruit.Cost, PurchaseableScreen.Credits);

		// a full team takes no one more
		while (GameState.Team.Count < state.MaxTeamSize)
		{
			GameState.Team.Add(CharacterUtils.GetPlayerCharacter(1));
		}
		click(button(available, recruit));
		Assert.Empty(PurchaseableScreen.Buying);
	}

	// the out-of-fuel panel as the map screen holds it
	(OutOfFuelUI ui, GameObject panel, PurchaseableGrid inventory, GameObject options, ButtonUI confirm, TextMeshProUGUI fuel) outOfFuel()
	{
		var root = new GameObject("OutOfFuel");
		// The root stays inactive while wired, as with the merchant.
		root.SetActive(false);
		var ui = root.AddComponent<OutOfFuelUI>();
		var panel = child(root, "Panel");
		var inventory = grid(panel, "Inventory");
		var options = child(panel, "Options");
		var confirm = child(panel, "Confirm").AddComponent<ButtonUI>();
		var fuelDisplay = child(panel, "FuelDisplay");
		var fuel = child(fuelDisplay, "Fuel").AddComponent<TextMeshProUGUI>();
		Wire(ui, "outOfFuelPanel", panel);
		// The beacon and its parent sit under the root, outside the panel, where the stranded test
		// finds them by name.
		Wire(ui, "beaconButton", child(root, "Beacon").AddComponent<ButtonUI>());
		Wire(ui, "beaconButtonParent", child(root, "BeaconParent"));
		Wire(ui, "inventoryGrid", inventory.gameObject);
		Wire(ui, "optionsGrid", options);
		Wire(ui, "fuelDisplay", fuelDisplay);
		Wire(ui, "confirmButton", confirm);
		Wire(ui, "descDisplay", child(panel, "Description").AddComponent<TextMeshProUGUI>());
		Wire(ui, "fuelValue", fuel);
		root.SetActive(true);
		EngineLoop.Step();
		return (ui, panel, inventory, options, confirm, fuel);
	}

	// on an objective, out in the zone
	static Objective launch()
	{
		var objective = GameState.Objectives.First();
		// The objective gets a fresh, reset sub from the first sub asset, which the stranded test
		// drains with Fuel = 0.
		objective.Inventory.Sub = new Sub { Asset = AssetFinder.AllSubs.First() };
		objective.Inventory.Sub.Reset();
		GameState.BaseInventory.Team.ToList().ForEach(objective.Inventory.AddTeamMember);
		Events.instance.Raise(new LaunchObjectiveEvent { Objective = objective });
		return objective;
	}

	[Fact]
	public void OutOfFuelAWeaponIsTradedForTheFuelItsWorth()
	{
		var state = newGame(0);
		var objective = launch();
		// With no credits, the panel offers the inventory grid rather than the options.
		objective.Inventory.Credits = 0;
		var weapon = item("weapon_rifle_2");
		objective.Inventory.AddEquipment(weapon);
		var (ui, panel, inventory, options, confirm, fuelValue) = outOfFuel();
		var fuel = state.Fuel;

		Events.instance.Raise(new ShowOutOfFuelEvent());
		Assert.True(panel.activeSelf);
		Assert.True(inventory.gameObject.activeSelf);
		Assert.False(options.activeSelf);
		Assert.False(confirm.Interactable);
		// Only weapons are offered, in inventory order.
		Assert.Equal(state.Inventory.Where(i => i.Type == EquipmentType.Weapon).Cast<IPurchaseable>(), listed(inventory));

		click(button(inventory, weapon));
		Assert.True(confirm.Interactable);
		// This is the fuel a weapon fetches: for a Cost of 250 at a unit cost of 20, 250 / 20 =
		// 12.5, rounded up to 13.
		int worth = Mathf.CeilToInt(Mathf.Abs(((IPurchaseable)weapon).Cost) / StatCalculator.GetFuelUnitCost(true));
		Assert.True(worth > 0);
		Assert.Equal(worth.ToString(), fuelValue.text);
		click(confirm);
		Assert.False(panel.activeSelf);
		// Fuel rises by exactly that worth and the weapon is gone.
		Assert.Equal(fuel + worth, state.Fuel);
		Assert.DoesNotContain(weapon, state.Inventory);
	}

	[Fact]
	public void OutOfFuelWithCreditsFuelIsBoughtAndWithNothingToGiveSomeIsFound()
	{
		var state = newGame(0);
		var objective = launch();
		// Everything is sold off, so only credits are left to trade.
		state.Inventory.ForEach(i => objective.Inventory.SellEquipment((Equipment)i));
		objective.Inventory.Credits = 100;
		var (ui, panel, inventory, options, confirm, _) = outOfFuel();
		var fuel = state.Fuel;

		Events.instance.Raise(new ShowOutOfFuelEvent());
		Assert.True(panel.activeSelf);
		Assert.True(options.activeSelf);
		Assert.False(inventory.gameObject.activeSelf);
		// an offer of the options grid: more than the credits is refused, the rest paid
		Events.instance.Raise(new BuyFuelEvent { Credits = 150, Fuel = 10 });
		Assert.True(panel.activeSelf);
		// 60 is paid: 100 - 60 leaves 40, and four fuel is added.
		Events.instance.Raise(new BuyFuelEvent { Credits = 60, Fuel = 4 });
		Assert.False(panel.activeSelf);
		Assert.Equal(40, state.Credits);
		Assert.Equal(fuel + 4, state.Fuel);

		objective.Inventory.Credits = 0;
		// With no credits and nothing to give, the panel does not open and between 2 and 5 fuel is
		// found, both ends included.
		Events.instance.Raise(new ShowOutOfFuelEvent());
		Assert.False(panel.activeSelf);
		Assert.InRange(state.Fuel, fuel + 4 + 2, fuel + 4 + 5);
	}

	[Fact]
	public void OutOfFuelWithMoreThanThreeAboardAVolunteerStaysBehindForFuel()
	{
		var state = newGame(0);
		var objective = launch();
		state.Inventory.ForEach(i => objective.Inventory.SellEquipment((Equipment)i));
		objective.Inventory.Credits = 0;
		// This adds copies of the first player character until PotentialSlaves holds at least
		// four.
		while (GameState.PotentialSlaves.Count() < 4)
		{
			objective.Inventory.AddTeamMember(CharacterUtils.GetPlayerCharacter(1));
		}
		var (ui, panel, inventory, _, confirm, _) = outOfFuel();
		var fuel = state.Fuel;

		Events.instance.Raise(new ShowOutOfFuelEvent());
		Assert.Equal(GameState.PotentialSlaves.Cast<IPurchaseable>(), listed(inventory));
		var volunteer = GameState.Team.Last();
		click(button(inventory, volunteer));
		click(confirm);
		Assert.False(panel.activeSelf);
		Assert.DoesNotContain(volunteer, GameState.Team);
		Assert.True(state.Fuel > fuel);
	}

	[Fact]
	public void StrandedWithNoFuelTheBeaconCallsForHelpWhichComesAsAnEncounter()
	{
		var state = newGame(0);
		var objective = launch();
		objective.Inventory.Sub.Fuel = 0;
		// This is set on the static GameState and cleared at the end, so later tests don't start
		// with it.
		GameState.CurrentMission = Mission.New();
		var (ui, _, _, _, _, _) = outOfFuel();
		var beacon = ui.transform.Find("Beacon").GetComponent<ButtonUI>();
		var encounters = new List<Mission>();
		listen<ShowEncounterEvent>(e => encounters.Add(e.Mission));

		// Three steps let the beacon show once the sub has no fuel.
		EngineLoop.Step(3);
		Assert.True(ui.transform.Find("BeaconParent").gameObject.activeSelf);
		Assert.True(beacon.Interactable);
		click(beacon);
		// The beacon is disabled once clicked.
		Assert.False(beacon.Interactable);
		// No encounter comes within 170 steps and exactly one out-of-fuel encounter by 190, so
		// help arrives in between.
		EngineLoop.Step(170);
		Assert.Empty(encounters);
		EngineLoop.Step(20);
		Assert.Equal(MissionType.OutOfFuel, encounters.Single().MissionType);
		GameState.CurrentMission = null;
	}
}
