/*
 * Presents one IDisplay across optional widgets: title, description, help, icon or large icon,
 * character avatar, background tint and stats. Many typed setters, mostly with null guards, all
 * lead into SetDisplayItem, which stores the item and refreshes every assigned widget. While
 * enabled, it re-applies its item after a language change and, when showSelected is set, follows
 * ShowDisplayItemEvent selections. It also answers TriggerHelpEvent, raised by a HoverHelp
 * component after a hover, with a ShowHelpEvent.
 */
using System.Linq;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using GameEvents;

public class DisplayItem : MonoBehaviour {
    [SerializeField]
    GameObject parent;
    [SerializeField]
    TextMeshProUGUI title;
    [SerializeField]
    TextMeshProUGUI desc;
    [SerializeField]
    TextMeshProUGUI help;
    [SerializeField]
    Image icon;
    [SerializeField]
    Image iconLarge;
    [SerializeField]
    GameObject avatar;
    [SerializeField]
    GameObject stats;
    [SerializeField]
    MaskableGraphic background;
    [SerializeField]
    bool showSelected;
    [SerializeField]
    bool showHelp;
    [SerializeField]
    bool colorIcon;
    [SerializeField]
    bool colorText;
    [SerializeField]
    bool colorBG;

    IDisplay displayItem;

    /// <summary>
    /// Picks the object that receives pointer hover, in this order: the parent container, then the
    /// icon if it takes raycasts and is not stretched, then the background if it takes raycasts,
    /// and finally this object.
    /// </summary>
    GameObject hoverObject {
        get {
            if (parent) {
                return parent;
            }
            else if (icon && icon.raycastTarget && !UIUtils.IsStretched(icon.gameObject)) {
                return icon.gameObject;
            }
            else if (background && background.raycastTarget) {
                return background.gameObject;
            }
            return gameObject;
        }
    }

    void Awake() {
        var hover = hoverObject.GetComponent<HoverHelp>();
        if (showHelp && hover == null) {
            // The added HoverHelp points at the same object that onTriggerHelp compares against,
            // so its triggers are recognised.
            hover = hoverObject.AddComponent<HoverHelp>();
            hover.hoverObject = hoverObject;
        }
    }

    void OnEnable() {
        if (parent) {
            // Disabling clears displayItem, so after re-enabling, the parent stays hidden until a
            // new item arrives.
            parent.SetActive(displayItem != null);
        }

        Events.instance.AddListener<ShowDisplayItemEvent>(onShowDisplayItem);
        Events.instance.AddListener<TriggerHelpEvent>(onTriggerHelp);
        Events.instance.AddListener<LanguageUpdatedEvent>(onLanguageUpdated);
    }

    void OnDisable() {
        displayItem = null;
        Events.instance.RemoveListener<ShowDisplayItemEvent>(onShowDisplayItem);
        Events.instance.RemoveListener<TriggerHelpEvent>(onTriggerHelp);
        Events.instance.RemoveListener<LanguageUpdatedEvent>(onLanguageUpdated);
    }

    void Start() {
    }

    void onLanguageUpdated(LanguageUpdatedEvent e) {
        if (displayItem != null) {
            // Re-applies the current item so its display text is read again.
            SetDisplayItem(displayItem);
        }
    }

    void onShowDisplayItem(ShowDisplayItemEvent e) {
        if (showSelected && gameObject.activeInHierarchy) {
            if (e.DisplayItem != null) {
                // Sent as a message so every component on this object with a SetDisplayItem method
                // receives the item, including this one. A null item is ignored, so the widgets
                // keep the last item shown.
                gameObject.SendMessage("SetDisplayItem", e.DisplayItem);
            }
        }
    }

    public void SetStatType(PlayerStat.Type type) {
        SetStat(AssetFinder.AllStats.Where(s => s.StatType == type).FirstOrDefault());
    }

    public void SetItem(IItem item) {
        Debug.LogWarning("using IItem in DisplayItem");
    }

    public void SetZone(Zone zone) {
        if (zone != null) {
            SetDisplayItem(zone);
        }
    }

    public void SetUsableItem(IUsable usable) {
        if (usable is IDisplay) {
            SetDisplayItem((IDisplay)usable);
        }
    }

    public void SetEquipment(IEquipment equipment) {
        if (equipment is IDisplay) {
            SetDisplayItem((IDisplay)equipment);
        }
    }

    public void SetInteraction(InteractionAsset interaction) {
        if (interaction != null) {
            SetDisplayItem(interaction);
        }
    }

    public void SetPurchaseable(IPurchaseable purchaseable) {
        if (purchaseable is IDisplay) {
            SetDisplayItem((IDisplay)purchaseable);
        }
    }

    public void SetObjective(Objective objective) {
        if (objective != null) {
            SetDisplayItem(objective);
        }
    }

    public void SetSub(Sub item) {
        if (item != null) {
            SetDisplayItem(item);
        }
    }

    public void SetStat(PlayerStat item) {
        if (item != null) {
            SetDisplayItem(item);
        }
    }

    public void SetClass(CharacterClass item) {
        if (item != null) {
            SetDisplayItem(item);
        }
    }

    public void SetNode(IScreenNode node) {
        if (node is IDisplay) {
            SetDisplayItem((IDisplay)node);
        }
    }

    public void SetMapArea(MapArea mapArea) {
        if (mapArea != null) {
            SetDisplayItem(mapArea);
        }
    }

    public void SetMission(Mission mission) {
        if (mission != null) {
            SetDisplayItem(mission);
        }
    }

    public void SetMissionReward(MissionReward loot) {
        if (loot != null) {
            SetDisplayItem(loot);
        }
    }

    public void SetGoal(Objective goal) {
        if (goal != null) {
            SetDisplayItem(goal);
        }
    }

    public void SetDifficulty(DifficultyAsset asset) {
        if (asset != null) {
            SetDisplayItem(asset);
        }
    }

    public void SetFaction(FactionAsset asset) {
        if (asset != null) {
            SetDisplayItem(asset);
        }
    }

    public void SetSpecial(UsableSpecial special) {
        var sa = AssetFinder.AllSpecials.Where(s => s.Special == special).FirstOrDefault();
        if (sa != null) {
            SetSpecialAsset(sa);
        }
        else {
            var sk = AssetFinder.AllSkills.Where(s => s.Special == special).FirstOrDefault();
            // If neither a special asset nor a skill matches, the null item hides the widgets.
            SetDisplayItem(sk);
        }
    }

    public void SetSpecialAsset(SpecialAsset special) {
        SetDisplayItem(special);
    }

    public void SetDisplayItem(IDisplay item) {
        // A null item hides the parent, title, description, help and background, and clears the
        // icons.
        displayItem = item;

        if (parent) {
            parent.SetActive(displayItem != null);
        }

        if (title) {
            title.gameObject.SetActive(displayItem != null);
            if (displayItem != null) {
                title.text = displayItem.NameDisplay;
                if (colorText) {
                    title.color = displayItem.ColorDisplay;
                }
            }
        }
        if (desc) {
            desc.gameObject.SetActive(displayItem != null);
            if (displayItem != null) {
                desc.text = displayItem.DescriptionDisplay;
                if (colorText) {
                    desc.color = displayItem.ColorDisplay;
                }
            }
        }
        if (help) {
            help.gameObject.SetActive(displayItem != null);
            if (displayItem != null) {
                help.text = displayItem.HelpDisplay;
                if (colorText) {
                    help.color = displayItem.ColorDisplay;
                }
            }
        }

        // A character shows the avatar instead of either icon and passes itself on through
        // SetCharacter.
        if (displayItem is Character) {
            if (icon) {
                icon.gameObject.SetActive(false);
            }
            if (iconLarge) {
                iconLarge.gameObject.SetActive(false);
            }
            if (avatar) {
                avatar.gameObject.SetActive(true);
                avatar.SendMessage("SetCharacter", displayItem as Character);
            }
        }
        else {
            if (avatar) {
                avatar.gameObject.SetActive(false);
            }
            // When a large icon is assigned, it takes priority and the small icon is left
            // untouched. Either icon is hidden when its sprite is null.
            if (iconLarge) {
                iconLarge.gameObject.SetActive(displayItem != null && displayItem.IconLargeDisplay != null);
                if (displayItem != null) {
                    iconLarge.sprite = displayItem.IconLargeDisplay;
                    if (colorIcon) {
                        iconLarge.color = displayItem.ColorDisplay;
                    }
                }
            }
            else if (icon) {
                icon.gameObject.SetActive(displayItem != null && displayItem.IconDisplay != null);
                if (displayItem != null) {
                    icon.sprite = displayItem.IconDisplay;
                    if (colorIcon) {
                        icon.color = displayItem.ColorDisplay;
                    }
                }
            }
        }

        if (background) {
            background.gameObject.SetActive(displayItem != null);
            if (displayItem != null && colorBG) {
                background.color = displayItem.ColorDisplay;
            }
        }

        // Stats are forwarded only to an active stats object, and only for items that implement
        // IStats.
        if (displayItem != null && stats != null && stats.activeInHierarchy) {
            if (displayItem is IStats) {
                stats.SendMessage("SetStats", (IStats)displayItem);
            }
        }
    }

    void onTriggerHelp(TriggerHelpEvent e) {
        if (e.HoverObject == hoverObject || e.HoverObject == gameObject) {
            displayHelp();
        }
    }

    void displayHelp() {
        if (showHelp) {
            if (displayItem != null) {
                Events.instance.Raise(new ShowHelpEvent() {
                    DisplayItem = displayItem,
                    GO = hoverObject,
                    Equipment = displayItem as IEquipment
                });
            }
        }
    }
}
