/*
 * Handles a player left with no fuel, along two paths. A beacon button appears when
 * shouldShowBeacon holds; pressing it sets the animator flag, waits three seconds and raises
 * ShowOutOfFuelEncounterEvent, whose handler builds an OutOfFuel mission and raises
 * ShowEncounterEvent. A ShowOutOfFuelEvent instead opens outOfFuelPanel with one option picked at
 * random among those available: buy fuel, trade weapons or armor, or give up characters from
 * PotentialSlaves. Preview and select events set the selection and fuel preview, and confirming
 * raises the resource and removal events. The panel is registered with InputConsolidated while
 * open.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using GameEvents;
using static GameEvents.Events;

public class OutOfFuelUI : MonoBehaviour
{
    enum FuelDisplay { None, Buy, Equipment, Slaves };

    /// <summary>
    /// Fuel gained for the current selection: the absolute cost divided by StatCalculator's fuel
    /// unit cost, rounded up, or 0 with nothing selected. For a cost of -25 and a unit cost of 10,
    /// 2.5 rounds up to 3.
    /// </summary>
    private int fuelReceived
    {
        get
        {
            return (selected == null)
                ? 0
                : Mathf.CeilToInt(Mathf.Abs(selected.Cost) / StatCalculator.GetFuelUnitCost(true));
        }
    }

    [SerializeField] private GameObject outOfFuelPanel = null;
    [SerializeField] private ButtonUI beaconButton = null;
    [SerializeField] private GameObject beaconButtonParent = null;
    [SerializeField] private GameObject inventoryGrid = null;
    [SerializeField] private GameObject optionsGrid = null;
    [SerializeField] private GameObject fuelDisplay = null;
    [SerializeField] private ButtonUI confirmButton = null;
    [SerializeField] private TextMeshProUGUI descDisplay = null;
    [SerializeField] private TextMeshProUGUI fuelValue = null;
    [SerializeField] private GameObject itemDisplay = null;
    [SerializeField] private GameObject characterDisplay = null;
    private UIPanel panel;
    private IPurchaseable selected;
    private Animator beacon;
    /// <summary>
    /// Kept in the beacon animator's "enabled" bool rather than a field; without an animator it
    /// reads false and writes are ignored.
    /// </summary>
    private bool isBeaconEnabled
    {
        get
        {
            return beacon && beacon.GetBool("enabled") == true;
        }
        set
        {
            if (beacon)
                beacon.SetBool("enabled", value);
        }
    }
    /// <summary>
    /// True only with a current mission whose follow-up encounter is absent or whose outcome is
    /// completed, a current objective, and fuel at exactly 0.
    /// </summary>
    private bool shouldShowBeacon
    {
        get
        {
            return GameState.CurrentMission != null
                && (GameState.CurrentMission.EncounterAfter == null || GameState.CurrentMission.OutcomeCompleted)
                && GameState.CurrentObjective != null
                && GameState.instance.Fuel == 0;
        }
    }

    private void Awake()
    {
        // Awake runs once per component, so each handler is attached once; the confirm handler is
        // appended with += while the beacon handler replaces OnClick.
        if (confirmButton != null) confirmButton.OnClick += onClickConfirm;
        if (beaconButton != null)
        {
            beacon = beaconButton.GetComponentInChildren<Animator>();
            beaconButton.OnClick = onEnableBeacon;
        }
        if (outOfFuelPanel) outOfFuelPanel.SetActive(false);
        if (itemDisplay) itemDisplay.SetActive(false);
        if (characterDisplay) characterDisplay.SetActive(false);
    }

    private void OnEnable()
    {
        Events.instance.AddListener<ShowPurchaseableEvent>(onSelectItem);
        Events.instance.AddListener<ResourceChangedEvent>(onResourceChanged);
        Events.instance.AddListener<ShowOutOfFuelEvent>(onShowOutOfFuel);
        Events.instance.AddListener<BuyFuelEvent>(onBuyFuel);
        Events.instance.AddListener<PreviewPurchaseableEvent>(onPreviewItem);
        Events.instance.AddListener<AfterMissionCompletedEvent>(onAfterMissionCompleted);
        Events.instance.AddListener<ShowOutOfFuelEncounterEvent>(onShowOutOfFuelEncounter);
        Events.instance.AddListener<ShowEncounterEvent>(onShowEncounter);
        Events.instance.AddListener<HideEncounterEvent>(onHideEncounter);
        // The beacon starts hidden each time and is only revealed by showBeacon if the fuel
        // condition holds.
        if (beaconButtonParent != null) beaconButtonParent.SetActive(false);
        if (shouldShowBeacon) StartCoroutine(showBeacon());
    }

    private void OnDisable()
    {
        Events.instance.RemoveListener<ShowPurchaseableEvent>(onSelectItem);
        Events.instance.RemoveListener<ResourceChangedEvent>(onResourceChanged);
        Events.instance.RemoveListener<ShowOutOfFuelEvent>(onShowOutOfFuel);
        Events.instance.RemoveListener<BuyFuelEvent>(onBuyFuel);
        Events.instance.RemoveListener<PreviewPurchaseableEvent>(onPreviewItem);
        Events.instance.RemoveListener<AfterMissionCompletedEvent>(onAfterMissionCompleted);
        Events.instance.RemoveListener<ShowOutOfFuelEncounterEvent>(onShowOutOfFuelEncounter);
        Events.instance.RemoveListener<ShowEncounterEvent>(onShowEncounter);
        Events.instance.RemoveListener<HideEncounterEvent>(onHideEncounter);
        if (beaconButtonParent != null) beaconButtonParent.SetActive(false);
    }

    private void Start()
    {
        // panel wraps outOfFuelPanel and is the object InputConsolidated adds and removes as the
        // panel opens and closes.
        panel = outOfFuelPanel.GetOrAddComponent<UIPanel>();
    }

    private void onShowEncounter(ShowEncounterEvent e)
    {
        // The beacon can't be pressed while an encounter is showing; HideEncounterEvent makes it
        // interactable again.
        beaconButton.Interactable = false;
    }

    private void onHideEncounter(HideEncounterEvent e = null)
    {
        beaconButton.Interactable = true;
    }

    private void onShowOutOfFuelEncounter(ShowOutOfFuelEncounterEvent e)
    {
        // Resetting the animator flag lets onEnableBeacon run again later.
        isBeaconEnabled = false;
        beaconButton.Interactable = false;
        // A fresh MissionBuilder with only the mission type set supplies the encounter's mission.
        MissionBuilder builder = new MissionBuilder();
        builder.MissionType = MissionType.OutOfFuel;
        Events.instance.Raise(new ShowEncounterEvent() { Mission = builder.Mission });
    }

    private void onAfterMissionCompleted(AfterMissionCompletedEvent e)
    {
        // The beacon condition is re-checked once a mission completes, since fuel and mission
        // state can have changed.
        StartCoroutine(showBeacon());
    }

    private void onResourceChanged(ResourceChangedEvent e)
    {

    }

    /// <summary>
    /// Waits three frames, then re-checks shouldShowBeacon, so the decision uses GameState as it
    /// stands after those frames rather than at the moment of the triggering event.
    /// </summary>
    private IEnumerator showBeacon()
    {
        yield return null;
        yield return null;
        yield return null;
        if (beaconButton != null && beaconButtonParent != null && shouldShowBeacon)
        {
            beaconButtonParent.SetActive(true);
            beaconButton.Interactable = true;
            // showTooltip runs only after Interactable is set, since it returns early when the
            // button can't be pressed.
            showTooltip();
        }
    }

    private IEnumerator showBeaconAnimation()
    {
        // The three-second delay comes before the encounter event; the beacon button stays
        // non-interactable in the meantime.
        yield return new WaitForSeconds(3f);
        Events.instance.Raise(new ShowOutOfFuelEncounterEvent());
    }

    private void showTooltip()
    {
        if (!beaconButton.Interactable) return;
        // The tutorial key depends on whether the objective starts at Home; both boxes use the
        // same anchor position.
        if (GameState.CurrentObjective != null && GameState.CurrentObjective.Asset.StartPoint == Objective.Start.Home)
            Events.instance.Raise(new ShowTutorialBoxEvent() { Key = "OutOfFuel", Settings = new BoxAutoPosition.Settings() { AnchorPosition = new Vector2(-167f, 116f) } });
        else
            Events.instance.Raise(new ShowTutorialBoxEvent() { Key = "OutOfFuelEnemy", Settings = new BoxAutoPosition.Settings() { AnchorPosition = new Vector2(-167f, 116f) } });
    }

    private void onEnableBeacon()
    {
        // Repeated clicks while the flag is set return here, so only one beacon coroutine starts.
        if (isBeaconEnabled) return;
        isBeaconEnabled = true;
        beaconButton.Interactable = false;
        StartCoroutine(showBeaconAnimation());
    }

    private void onBuyFuel(BuyFuelEvent e)
    {
        // With too few credits nothing happens and the panel stays open. Otherwise the cost is
        // raised as a negative credit change and the fuel as a positive one before the panel
        // closes.
        if (GameState.instance.Credits >= e.Credits)
        {
            Events.instance.Raise(new ResourceChangedEvent() { Resource = Objective.Resource.Credits, Value = -e.Credits });
            Events.instance.Raise(new ResourceChangedEvent() { Resource = Objective.Resource.Fuel, Value = e.Fuel });
            InputConsolidated.RemovePanel(panel);
            outOfFuelPanel.SetActive(false);
        }
    }

    /// <summary>
    /// Collects every option the player can use and picks one at random: Buy needs at least 15
    /// credits, Equipment needs any weapon or armor in inventory, Slaves needs more than 3
    /// PotentialSlaves. With 20 credits, no weapons or armor and 2 potential slaves, only Buy
    /// qualifies; with none qualifying the result is None.
    /// </summary>
    private FuelDisplay getFuelDisplay(ShowOutOfFuelEvent e)
    {
        List<FuelDisplay> types = new List<FuelDisplay>();


        if (GameState.instance != null && GameState.instance.Credits >= 15)
        {
            types.Add(FuelDisplay.Buy);
        }

        if (GameState.instance != null)
        {
            if (GameState.instance.Inventory.Any(i => (i.Type == EquipmentType.Weapon) || (i.Type == EquipmentType.Armor)))
                types.Add(FuelDisplay.Equipment);
                            
        }


        if (GameState.PotentialSlaves.Count() > 3)
        {
            types.Add(FuelDisplay.Slaves);
        }

        if (types.Count == 0)
        {
            return FuelDisplay.None;
        }
        else
        {
            return Utils.GetRandom(types);
        }
    }

    /// <summary>
    /// None shares the buy text, though onShowOutOfFuel closes the panel for that case.
    /// </summary>
    private string getDescription(FuelDisplay display)
    {
        switch (display)
        {
            case FuelDisplay.Buy: return I2.Loc.ScriptLocalization.code_oof_buy;
            case FuelDisplay.Equipment: return I2.Loc.ScriptLocalization.code_oof_trade;
            case FuelDisplay.Slaves: return I2.Loc.ScriptLocalization.code_oof_volunteer;
            default: return I2.Loc.ScriptLocalization.code_oof_buy;
        }
    }

    private void onShowOutOfFuel(ShowOutOfFuelEvent e)
    {
        // The panel opens and the beacon is hidden before the choice is applied; confirm stays
        // non-interactable until a selection arrives through showPurchaseable.
        FuelDisplay display = getFuelDisplay(e);
        outOfFuelPanel.SetActive(true);
        beaconButtonParent.SetActive(false);
        if (confirmButton != null) confirmButton.Interactable = false;
        descDisplay.text = getDescription(display);

        switch (display)
        {
            // Both trade options fill inventoryGrid through SendMessage, the equipment list
            // dropping null entries and anything but weapons and armor.
            case FuelDisplay.Slaves:
                inventoryGrid.SetActive(true);
                optionsGrid.SetActive(false);
                fuelDisplay.SetActive(true);
                confirmButton.gameObject.SetActive(true);
                inventoryGrid.SendMessage("SetPurchaseables", GameState.PotentialSlaves.Cast<IPurchaseable>().ToList());
                InputConsolidated.AddPanel(panel);
                break;
            case FuelDisplay.Equipment:
                inventoryGrid.SetActive(true);
                optionsGrid.SetActive(false);
                fuelDisplay.SetActive(true);
                confirmButton.gameObject.SetActive(true);
                inventoryGrid.SendMessage("SetPurchaseables", GameState.instance.Inventory
                                                                    .Where(i => i != null)
                                                                    .Where(i => (i.Type == EquipmentType.Weapon) || (i.Type == EquipmentType.Armor))
                                                                    .Cast<IPurchaseable>().ToList());
                InputConsolidated.AddPanel(panel);
                break;
            // Unlike the trade options, this path leaves no confirm button to close the panel;
            // onBuyFuel closes it once a purchase succeeds.
            case FuelDisplay.Buy:
                inventoryGrid.SetActive(false);
                optionsGrid.SetActive(true);
                fuelDisplay.SetActive(false);
                confirmButton.gameObject.SetActive(false);
                InputConsolidated.AddPanel(panel);
                break;
            default:
                // With no option available the player gets 2 to 5 fuel, since Random.Range with
                // ints excludes the upper bound of 6, and the panel closes at once.
                Events.instance.Raise(new ResourceChangedEvent() { Resource = Objective.Resource.Fuel, Value = Random.Range(2, 6) });
                outOfFuelPanel.SetActive(false);
                InputConsolidated.RemovePanel(panel);
                return;
        }

        // The fuel readout is hidden again after the switch, so it shows only once
        // showPurchaseable has a selection.
        fuelDisplay.SetActive(false);
    }

    private void onPreviewItem(PreviewPurchaseableEvent e)
    {
        // Preview and select events are ignored unless the panel is open; selecting also moves
        // focus to the confirm button.
        if (outOfFuelPanel && outOfFuelPanel.activeSelf)
            showPurchaseable(e.Purchaseable);
    }

    private void onSelectItem(ShowPurchaseableEvent e)
    {
        if (outOfFuelPanel && outOfFuelPanel.activeSelf)
        {
            showPurchaseable(e.Purchaseable);
            if (confirmButton)
            {
                panel.Select(confirmButton.gameObject);
            }
        }
    }

    private void showPurchaseable(IPurchaseable purchaseable)
    {
        // A null purchaseable clears the selection, hides the fuel readout, shows 0 and disables
        // confirm.
        selected = purchaseable;
        fuelDisplay.SetActive(selected != null);
        fuelValue.text = fuelReceived.ToString();
        confirmButton.Interactable = selected != null;
        if (itemDisplay) itemDisplay.SetActive(false);
        if (characterDisplay) characterDisplay.SetActive(false);

        // Equipment is checked before Character; each display is shown only if its object is
        // assigned.
        if (selected is IEquipment && itemDisplay)
        {
            itemDisplay.SetActive(true);
            itemDisplay.SendMessage("SetEquipment", selected as IEquipment);
        }
        else if (selected is Character && characterDisplay)
        {
            characterDisplay.SetActive(true);
            characterDisplay.SendMessage("SetCharacter", selected as Character);
        }



    }

    private void onClickConfirm()
    {
        // Fuel is granted first from fuelReceived, then a character is removed or equipment is
        // passed on as a BuyPurchaseableEvent; a selection of neither type still grants fuel.
        Events.instance.Raise(new ResourceChangedEvent() { Resource = Objective.Resource.Fuel, Value = fuelReceived });
        if (selected is Character)
        {
            Events.instance.Raise(new RemoveCharacterEvent() { Character = (Character)selected });
        }
        else if (selected is IEquipment)
        {
            Events.instance.Raise(new BuyPurchaseableEvent() { Purchaseable = selected });
        }

        InputConsolidated.RemovePanel(panel);
        outOfFuelPanel.SetActive(false);
    }
}
