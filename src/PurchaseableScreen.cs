/*
 * Runs a merchant screen where the player fills a cart from a buy grid and, for merchant missions,
 * from a filterable grid of inventory items to sell, then confirms or abandons it. Grid buttons
 * raise preview, show, add and remove events, and this component listens for them while enabled.
 * It keeps the cart in the static Buying list and a working balance in the static Credits, and
 * pushes changes to the grids with SendMessage. SetMission or Startup fills the grids through
 * init, which resets cart and balance and then runs again only after a close clears initialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Core.Easing;
using DG.Tweening.Plugins.Options;
using I2.Loc;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PurchaseableScreen : MonoBehaviour {
    [SerializeField]
    private TextMeshProUGUI creditsLeftDisplay;

    [SerializeField]
    private TextMeshProUGUI fuelLeftDisplay;

    [SerializeField]
    private TextMeshProUGUI titleDisplay;

    [SerializeField]
    private GameObject titleIconParent;

    [SerializeField]
    private Image titleIcon;


    [SerializeField]
    private ButtonUI addButton;

    [SerializeField]
    private ButtonUI removeButton;

    [SerializeField]
    private ButtonUI finishButton;

    [SerializeField]
    private ButtonUI closeButton;

    [SerializeField]
    private GameObject chosenGrid;

    [SerializeField]
    private GameObject availableGrid;

    [SerializeField]
    private GameObject sellableGrid;

    [SerializeField]
    private GameObject selectedGo;

    [SerializeField]
    private GameObject transactionArea;

    [SerializeField]
    private TMP_Dropdown sellableTypesDD;

    [SerializeField]
    private TMP_Dropdown sellableTiersDD;

    /// <summary>
    /// Dropdown option lists, filled in init from the same lists given to the dropdowns, so a
    /// dropdown index picks the matching entry here.
    /// </summary>
    private List<EquipmentType> types;
    private List<int> tiers;
    /// <summary>
    /// Filters for the sellable grid; a value of 0 (cast to int for the type) means no filtering on
    /// that field.
    /// </summary>
    private EquipmentType currentTypeFilter;
    private int currentTierFilter;
    /// <summary>
    /// Item shown in the transaction area; add, remove and the show toggle act on it.
    /// </summary>
    private IPurchaseable selected;
    private bool initialized;
    /// <summary>
    /// Working balance for the open session: copied from GameState in init, lowered by Cost on add
    /// and raised by Cost on remove; GameState itself is not changed here.
    /// </summary>
    public static int Credits;
    /// <summary>
    /// Counts cart entries that are MissionReward with a Character, i.e. team slots already
    /// claimed; canAddItem adds this to the current team size. Returns 0 before init creates
    /// Buying.
    /// </summary>
    public static int CharactersBuying {
        get {
            if (Buying != null) {
                return Buying.Where(p => p is MissionReward).Cast<MissionReward>().Where(r => r.Character != null).Count();
            }

            return 0;
        }
    }

    /// <summary>
    /// Cart shared statically; replaced with a new empty list by init and copied into
    /// CompleteTransactionEvent on finish.
    /// </summary>
    public static List<IPurchaseable> Buying;
    private bool buyItemsShown;
    private bool sellItemsShown;
    private Mission mission;
    private List<IPurchaseable> _itemsToBuy;
    /// <summary>
    /// With a mission, its own ItemsToBuy list is used directly, so removals in onBuyPurchaseable
    /// change the mission's list; without one, the store list is built once and cached for this
    /// component's lifetime.
    /// </summary>
    private List<IPurchaseable> itemsToBuy {
        get { 
            if (mission != null) {
                return mission.ItemsToBuy;
            }

            if (_itemsToBuy == null) {
                _itemsToBuy = new MissionRewardUtils().GetStoreItems();
            }

            return _itemsToBuy;
        }
    }

    /// <summary>
    /// Rebuilt on every read from the inventory sorted with EquipmentType.None, so each Count call
    /// sorts again and the list always reflects the current inventory.
    /// </summary>
    private List<IPurchaseable> itemsToSell {
        get { return CharacterUtils.SortInventory(GameState.instance.Inventory, EquipmentType.None).Cast<IPurchaseable>().ToList(); }
    }
    private UIPanel mainPanel;
    private bool isModalOpen;

    /// <summary>
    /// True until GameState records that recruits were added; onClickClose uses it to close at once
    /// when credits are 0.
    /// </summary>
    private bool isRecruitScreen { get { return !GameState.instance.RecruitsAdded; } }

    /// <summary>
    /// Hooks up buttons and dropdowns once; mainPanel is found or added here so updateState, which
    /// calls mainPanel.Select, can run from OnEnable.
    /// </summary>
    void Awake() {
        if (addButton) {
            addButton.OnClick += onClickAdd;
        }

        if (removeButton) {
            removeButton.OnClick += onClickRemove;
        }

        if (finishButton) {
            finishButton.OnClick += onClickFinish;
        }

        if (closeButton) {
            closeButton.OnClick += onClickClose;
        }

        if (sellableTypesDD) {
            sellableTypesDD.onValueChanged.AddListener(onSellTypeFilter);
        }

        if (sellableTiersDD) {
            sellableTiersDD.onValueChanged.AddListener(onSellTierFilter);
        }

        mainPanel = UIUtils.GetOrAddComponent<UIPanel>(gameObject);
        mainPanel.OnCancelEvent += MainPanel_OnCancelEvent;
    }

    /// <summary>
    /// Event listeners live only while enabled, mirroring OnEnable, so a hidden screen ignores grid
    /// events.
    /// </summary>
    void OnDisable() {
        Debug.Log("disable merchant screen");
        buyItemsShown = false;
        sellItemsShown = false;
        GameEvents.Events.instance.RemoveListener<GameEvents.PreviewPurchaseableEvent>(onPreviewPurchaseable);
        GameEvents.Events.instance.RemoveListener<GameEvents.ShowPurchaseableEvent>(onShowPurchaseable);
        GameEvents.Events.instance.RemoveListener<GameEvents.AddPurchaseableEvent>(onAddPurchaseable);
        GameEvents.Events.instance.RemoveListener<GameEvents.RemovePurchaseableEvent>(onRemovePurchaseable);
        GameEvents.Events.instance.RemoveListener<GameEvents.ScreenStartEvent>(onScreenStart);
        GameEvents.Events.instance.RemoveListener<GameEvents.BuyPurchaseableEvent>(onBuyPurchaseable);
    }

    void OnEnable() {
        // immediate=true writes the credit and fuel counters directly instead of animating them.
        updateState(true);
        GameEvents.Events.instance.AddListener<GameEvents.PreviewPurchaseableEvent>(onPreviewPurchaseable);
        GameEvents.Events.instance.AddListener<GameEvents.ShowPurchaseableEvent>(onShowPurchaseable);
        GameEvents.Events.instance.AddListener<GameEvents.AddPurchaseableEvent>(onAddPurchaseable);
        GameEvents.Events.instance.AddListener<GameEvents.RemovePurchaseableEvent>(onRemovePurchaseable);
        GameEvents.Events.instance.AddListener<GameEvents.ScreenStartEvent>(onScreenStart);
        GameEvents.Events.instance.AddListener<GameEvents.BuyPurchaseableEvent>(onBuyPurchaseable);
    }

    private void onScreenStart(GameEvents.ScreenStartEvent e) {
    }

    private void init() {
        // Runs once per session; onClickClose clears initialized so the next SetMission starts a
        // fresh cart and balance.
        if (!initialized) {
            Buying = new List<IPurchaseable>();
            Credits = GameState.instance.Credits;
            if (transactionArea) {
                transactionArea.SetActive(true);
            }

            if (!buyItemsShown && availableGrid) {
                availableGrid.SendMessage("SetPurchaseables", itemsToBuy);
            }

            // The sellable grid is filled only if active in the hierarchy, which SetMission
            // decides before calling init.
            if (!sellItemsShown && sellableGrid && sellableGrid.activeInHierarchy) {
                sellableGrid.SendMessage("SetPurchaseables", itemsToSell);
            }

            if (sellableTypesDD) {
                // Filter dropdowns appear only when more than 8 items can be sold: 9 items show
                // them, 8 hide them.
                sellableTypesDD.gameObject.SetActive(itemsToSell.Count() > 8);
            }

            if (sellableTiersDD) {
                sellableTiersDD.gameObject.SetActive(itemsToSell.Count() > 8);
            }

            // types and tiers keep their earlier values when the inventory is empty; the filter
            // callbacks index into them.
            if (itemsToSell.Count > 0) {
                types = UIUtils.GetItemTypes();
                if (sellableTypesDD) {
                    sellableTypesDD.options = UIUtils.GetTypeDropDownData(types);
                }

                tiers = UIUtils.GetItemTiers(itemsToSell.Cast<IEquipment>());
                if (sellableTiersDD) {
                    sellableTiersDD.options = UIUtils.GetTierDropDownData(tiers);
                }
            }

            if (chosenGrid) {
                chosenGrid.SendMessage("SetPurchaseables", new List<IPurchaseable>());
            }

            // The transaction area ends setup hidden, until a preview or show event turns it on.
            if (transactionArea) {
                transactionArea.SetActive(false);
            }

            initialized = true;
        }
    }

    public void Startup() {

        // Uses the game's current mission; null gives the mission-less store with its cached item
        // list.
        SetMission(GameState.CurrentMission);
    }

    public void SetMission(Mission mission) {
        this.mission = mission;

        // No mission, Slavers and FuelDepot each get their own localized title; any other mission
        // type gets the generic merchant title.
        if (titleDisplay) {
            if (mission == null) {
                titleDisplay.text = ScriptLocalization.code_merchant_mercs;
            } else if (mission.MissionType == MissionType.Slavers) {
                titleDisplay.text = ScriptLocalization.code_merchant_slaver;
            } else if (mission.MissionType == MissionType.FuelDepot) {
                titleDisplay.text = ScriptLocalization.code_merchant_fuel;
            } else {
                titleDisplay.text = ScriptLocalization.code_merchant;
            }
        }

        if (titleIconParent) {
            titleIconParent.SetActive(false);
        }

        if (sellableGrid) {
            // Selling is offered only for a merchant mission with a non-empty inventory; this must
            // precede init, which checks the grid's active state.
            sellableGrid.SetActive(mission != null && mission.IsMerchant && itemsToSell.Count > 0);
        }

        init();
        Debug.LogFormat("itemsToSell {0}", itemsToSell.Count);
        updateState();
    }

    private void onSellTypeFilter(int value) {
        currentTypeFilter = types[value];
        
        updateSellableItems();
    }

    private void onSellTierFilter(int value) {
        currentTierFilter = tiers[value];
        updateSellableItems();
    }

    private void updateSellableItems() {
        if (sellableGrid && sellableGrid.activeInHierarchy) {
            Debug.Log("update sellable items");
            // Keeps items matching both filters, where 0 matches anything: type filter 0 with tier
            // filter 2 keeps every tier-2 item of any type. The list is rebuilt from the full
            // inventory each time.
            sellableGrid.SendMessage("SetPurchaseables", itemsToSell.Where(i => i != null).Cast<IEquipment>().Where(p => p.Type == ((int)currentTypeFilter == 0 ? p.Type : currentTypeFilter) && p.Tier == (currentTierFilter == 0 ? p.Tier : currentTierFilter)).Cast<IPurchaseable>().ToList());
            mainPanel.Select();
        }
    }

    private void onBuyPurchaseable(GameEvents.BuyPurchaseableEvent e) {
        // A bought item leaves the buy list (the mission's or the cached store list) and the cart,
        // so it can't be bought again.
        if (itemsToBuy.Contains(e.Purchaseable)) {
            itemsToBuy.Remove(e.Purchaseable);
        }

        if (Buying.Contains(e.Purchaseable)) {
            Buying.Remove(e.Purchaseable);
        }
    }

    /// <summary>
    /// Preview only shows the item; unlike a show event it never adds or removes, and a null
    /// preview clears the selection without hiding the area.
    /// </summary>
    private void onPreviewPurchaseable(GameEvents.PreviewPurchaseableEvent e) {
        if (transactionArea) {
            transactionArea.SetActive(true);
        }

        if (e.Purchaseable != null) {
            selectedGo.SendMessage("SetPurchaseable", e.Purchaseable);
        }

        selected = e.Purchaseable;
    }

    private void onShowPurchaseable(GameEvents.ShowPurchaseableEvent e) {
        if (transactionArea) {
            transactionArea.SetActive(true);
        }

        // Showing the already selected item toggles it: a removable cart item is removed, and
        // anything else goes through addItem with its checks and alerts.
        if (e.Purchaseable != null && selected == e.Purchaseable) {
            if (Buying.Contains(selected) && canRemoveItem(selected)) {
                GameEvents.Events.instance.Raise(new GameEvents.RemovePurchaseableEvent(){ Purchaseable = selected});
            } else {
                addItem(selected);
            }
        } else if (e.Purchaseable != null) {
            // A different item becomes the selection and is displayed.
            selected = e.Purchaseable;

            if (selected != null) {
                selectedGo.SendMessage("SetPurchaseable", selected);
            }

            updateState();
        } else {
            // A null item, such as the one raised after finishing, clears the selection and hides
            // the transaction area.
            selected = null;

            if (transactionArea) {
                transactionArea.SetActive(false);
            }

            updateState();
        }
    }

    /// <summary>
    /// Acts on the current selection; the Contains check keeps a repeated event from charging
    /// twice.
    /// </summary>
    private void onAddPurchaseable(GameEvents.AddPurchaseableEvent e) {
        if (!Buying.Contains(selected)) {
            Buying.Add(selected);
            Credits -= selected.Cost;
        }

        updateState();
    }

    private void onRemovePurchaseable(GameEvents.RemovePurchaseableEvent e) {
        // Refunds Cost only if the selection was in the cart, so a duplicate event doesn't refund
        // twice.
        if (Buying.Contains(selected)) {
            Buying.Remove(selected);
            Credits += selected.Cost;
        }

        updateState();
    }

    private void addItem(IPurchaseable item) {
        if (item != null) {
            // Checks run in order: an equipped item only raises an alert, an addable item raises
            // AddPurchaseableEvent, and otherwise a positive-cost item shows the cannot-add alert
            // and a zero or negative one the cannot-remove alert.
            if (item is IEquipment && GameState.instance.IsItemEquipped((IEquipment)item)) {
                GameEvents.Events.instance.Raise(new GameEvents.OpenAlertEvent() { Message = string.Format(ScriptLocalization.code_merchant_equipped_confirm, item) });
            } else if (canAddItem(item)) {
                GameEvents.Events.instance.Raise(new GameEvents.AddPurchaseableEvent(){ Purchaseable = item });
            } else if (item.Cost > 0) {
                GameEvents.Events.instance.Raise(new GameEvents.OpenAlertEvent() { Message = string.Format(ScriptLocalization.code_merchant_cant_add_confirm, item) });
            } else {
                GameEvents.Events.instance.Raise(new GameEvents.OpenAlertEvent() { Message = string.Format(ScriptLocalization.code_merchant_cant_remove_confirm, item) });
            }
        }
    }

    private void onClickAdd() {
        if (selected != null) {
            addItem(selected);
        }

        updateState();
    }

    private void onClickRemove() {
        if (selected != null && canRemoveItem(selected)) {
            GameEvents.Events.instance.Raise(new GameEvents.RemovePurchaseableEvent(){ Purchaseable = selected});
        }

        updateState();
    }
    private void onClickFinish() {
        // isModalOpen keeps a second click from opening another confirmation while one is up; the
        // dialog callback clears it whether confirmed or not.
        if (isModalOpen) {
            return;
        }
        if (Buying.Count > 0) {
            isModalOpen = true;
            GameEvents.Events.instance.Raise(new GameEvents.OpenConfirmEvent{
                Message = ScriptLocalization.code_merchant_complete_confirm,
                Action = (obj) => {
                    if (obj) {
                        // Purchases gets a copy, so the event's list is unaffected by later
                        // changes to Buying, such as removals in onBuyPurchaseable.
                        GameEvents.Events.instance.Raise(new GameEvents.CompleteTransactionEvent(){ Purchases = new List<IPurchaseable>(Buying)});
                        // An empty show event clears the selection here and deselects the grid
                        // buttons.
                        GameEvents.Events.instance.Raise(new GameEvents.ShowPurchaseableEvent());
                        // After 0.1 seconds the buttons and counters are refreshed, the sellable
                        // grid is refilled from the current inventory, and the panel is
                        // reselected.
                        DOVirtual.DelayedCall(0.1f, () => {
                            updateState();
                            if (!sellItemsShown && sellableGrid && sellableGrid.activeInHierarchy) {
                                sellableGrid.SendMessage("SetPurchaseables", itemsToSell);
                            }
                            mainPanel.Select();
                        });
                    }
                    isModalOpen = false;
                }
            });
        }
    }

    /// <summary>
    /// With items in the cart, closing needs confirmation; otherwise it closes at once. Every close
    /// clears initialized so the next opening resets cart and balance.
    /// </summary>
    private void onClickClose() {
        if (Buying.Count > 0) {
            isModalOpen = true;
            GameEvents.Events.instance.Raise(new GameEvents.OpenConfirmEvent {
                Message = ScriptLocalization.code_merchant_incomplete_confirm,
                Action = (obj) => {
                    if (obj) {
                        GameEvents.Events.instance.Raise(new GameEvents.HideMerchantEvent());
                        initialized = false;
                    }
                    isModalOpen = false;
                }
            });
        } else if (GameState.instance != null && GameState.instance.Credits == 0 && isRecruitScreen) {
            GameEvents.Events.instance.Raise(new GameEvents.HideMerchantEvent());
            initialized = false;
        } else if (Buying.Count > 0) {
            isModalOpen = true;
            GameEvents.Events.instance.Raise(new GameEvents.OpenConfirmEvent {
                Message = ScriptLocalization.code_merchant_exit_confirm,
                Action = (obj) => {
                    if (obj) {
                        GameEvents.Events.instance.Raise(new GameEvents.HideMerchantEvent());
                        initialized = false;
                    }
                    isModalOpen = false;
                }
            });
        } else {
            GameEvents.Events.instance.Raise(new GameEvents.HideMerchantEvent());
            initialized = false;
        }
    }

    /// <summary>
    /// The panel's cancel input acts like the close button, but only for this screen's own panel.
    /// </summary>
    void MainPanel_OnCancelEvent(UIPanel obj) {
        if (mainPanel == obj) {
            onClickClose();
        }
    }

    /// <summary>
    /// Passes the working balance and a team size that counts recruits already in the cart: a team
    /// of 2 with one recruit in the cart is checked as 3 against MaxTeamSize. An item already in
    /// the cart always fails.
    /// </summary>
    bool canAddItem(IPurchaseable selected) {
        return GameState.instance != null && Buying != null && selected != null && !Buying.Contains(selected) && selected.CanBuy(Credits, GameState.Team.Count + PurchaseableScreen.CharactersBuying, GameState.instance.MaxTeamSize);
    }

    /// <summary>
    /// An item with negative Cost, one whose addition raised Credits, can't be removed if that
    /// would leave Credits below zero: Credits 10 and Cost -30 give -20, so removal is refused.
    /// </summary>
    bool canRemoveItem(IPurchaseable selected) {
        return Buying.Contains(selected) && !(Credits + selected.Cost < 0);
    }
    /// <summary>
    /// Called after each change; it also reselects mainPanel and, unless immediate, animates the
    /// counters toward their values.
    /// </summary>
    private void updateState(bool immediate = false) {
        if (finishButton != null) {
            finishButton.Interactable = Buying != null && Buying.Count > 0;
            finishButton.Animated = finishButton.Interactable;
        }
        if (addButton != null) {
            addButton.Interactable = selected != null && canAddItem(selected);
        }
        if (removeButton != null) {
            removeButton.Interactable = selected != null && canRemoveItem(selected);
        }
        // The chosen grid shows the cart and is refilled on every state update while it is active.
        if (chosenGrid != null && Buying != null && chosenGrid.activeInHierarchy) {
            chosenGrid.SendMessage("SetPurchaseables", Buying);
        }

        mainPanel.Select();

        animateFuel(immediate);
        animateCredits(immediate);

        if (closeButton != null) {
            // Close is allowed in the test scene, outside the tutorial once the team has a member,
            // and in the tutorial only with exactly 3 members. It animates only while Finish is
            // disabled, i.e. while the cart is empty.
            closeButton.Interactable = GameManager.IsTestScene || (!GameManager.IsTutorial && GameState.Team.Count > 0) || (GameManager.IsTutorial && GameState.Team.Count == 3);
            if (finishButton != null) {
                closeButton.Animated = closeButton.Interactable && !finishButton.Interactable;
            }
        }
    }

    private void animateCredits(bool immediate) {
        if (creditsLeftDisplay) {
            // Skips when the text already shows the value, so repeated updateState calls don't
            // restart the animation coroutine.
            if (creditsLeftDisplay.text != Credits.ToString()) {
                if (immediate) {
                    creditsLeftDisplay.text = Credits.ToString();
                } else {
                    StartCoroutine(UIUtils.AnimateTextDisplay(creditsLeftDisplay, Credits, 0));
                }
            } 
        }
    }

    private void animateFuel(bool immediate) {
        if (GameState.instance != null && fuelLeftDisplay) {
            // Fuel is read from GameState directly; nothing here changes it.
            if (fuelLeftDisplay.text != GameState.instance.Fuel.ToString()) {
                if (immediate) {
                    fuelLeftDisplay.text = GameState.instance.Fuel.ToString();
                } else {
                    StartCoroutine(UIUtils.AnimateTextDisplay(fuelLeftDisplay, GameState.instance.Fuel, 0));
                }
            } 
        }
    }
}
