/*
 * Shows a character class's name, description, large and small icons and allowed weapon classes,
 * optionally tinted and optionally offering hover help. Content arrives through SetClass directly,
 * or through SetCharacter and SetPurchaseable: players show their class, while non-players with a
 * matching faction asset show the faction name in enemy colors. It also arrives through events,
 * ShowClassEvent when showSelected is set and LevelUpEvent for the tracked character after a 0.1 s
 * delay. The help target, parent, is resolved in Awake and compared against TriggerHelpEvent's
 * hover object before a ShowHelpEvent for the displayed class is raised.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using GameEvents;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class ClassDisplay : MonoBehaviour, ICharacter
{
    [SerializeField] private TMPro.TextMeshProUGUI title;
    [SerializeField] private TMPro.TextMeshProUGUI desc;
    [SerializeField] private Image icon;
    [SerializeField] private Image iconSmall;

    /// <summary>
    /// When set, this display follows ShowClassEvent; otherwise only direct calls change its
    /// content.
    /// </summary>
    [SerializeField] private bool showSelected;
    [SerializeField] private bool showHelp;

    [SerializeField] private GameObject parent;
    [SerializeField] private GameObject weaponClassGrid;

    /// <summary>
    /// When set, player content is tinted with playerColor and faction content with enemyColor.
    /// </summary>
    [SerializeField] private bool updateColor;

    private CharacterClass displayedClass;
    private Character character;

    private void Awake()
    {
        // Must run before the HoverHelp lookup because it fills parent when none was assigned in
        // the inspector.
        setParent();
        var helpTrigger = parent.GetComponent<HoverHelp>();

        // A HoverHelp is added only when help is wanted and none exists; an existing one is reused
        // even when showHelp is false.
        if (showHelp && helpTrigger == null)
        {
            helpTrigger = parent.AddComponent<HoverHelp>();
        }

        if (helpTrigger != null)
        {
            // Pointing hoverObject at parent is what lets onTriggerHelp match the event's
            // HoverObject against parent.
            helpTrigger.hoverObject = parent;
        }
    }

    private void OnEnable()
    {
        Events.instance.AddListener<ShowClassEvent>(onShowClass);
        Events.instance.AddListener<TriggerHelpEvent>(onTriggerHelp);
        Events.instance.AddListener<LevelUpEvent>(onLevelUp);
    }

    private void OnDisable()
    {
        Events.instance.RemoveListener<ShowClassEvent>(onShowClass);
        Events.instance.RemoveListener<TriggerHelpEvent>(onTriggerHelp);
        Events.instance.RemoveListener<LevelUpEvent>(onLevelUp);
    }

    private void Start()
    {
    }

    private void onLevelUp(LevelUpEvent e)
    {
        if (character == e.Character)
        {
            // The class is reread from the character when the delayed call runs, 0.1 s later,
            // rather than at the moment of the event.
            DOVirtual.DelayedCall(0.1f, () =>
            {
                SetClass(e.Character.ClassAsset);
            });
        }
    }

    private void onShowClass(ShowClassEvent e)
    {
        if (showSelected)
        {
            SetClass(e.Class);
        }
    }

    public void SetPurchaseable(IPurchaseable details)
    {
        // Only Character instances are forwarded; other purchaseables leave the display unchanged.
        if (details as Character != null)
        {
            SetCharacter((Character) details);
        }
    }

    public void SetClass(CharacterClass c)
    {
        displayedClass = c;

        if (title)
        {
            // Each part is hidden for a null class, but its previous text or sprite stays in
            // place.
            title.gameObject.SetActive(c != null);
            if (c != null)
            {
                title.text = c.Name;
            }

            if (updateColor)
            {
                title.color = playerColor;
            }
        }
        if (desc)
        {
            desc.gameObject.SetActive(c != null);
            if (c != null)
            {
                desc.text = c.Description;
            }
        }
        if (icon)
        {
            // Shown only when the class has that sprite; a class without IconLarge hides the icon
            // while its sprite is still set to null.
            icon.gameObject.SetActive(c != null && c.IconLarge != null);
            if (c != null)
            {
                icon.sprite = c.IconLarge;
                if (updateColor)
                {
                    icon.color = playerColor;
                }
            }
        }
        if (iconSmall)
        {
            iconSmall.gameObject.SetActive(c != null && c.IconSmall != null);
            if (c != null)
            {
                iconSmall.sprite = c.IconSmall;
                if (updateColor)
                {
                    iconSmall.color = playerColor;
                }
            }
        }
        if (weaponClassGrid)
        {
            // A null class sends an empty list so the weapon grid clears instead of keeping the
            // previous class's weapons.
            if (c != null)
            {
                var weaponClasses = AssetFinder.AllWeaponClasses
                    .Where(wc => c.Weapons.Contains(wc.Class))
                    .Cast<IDisplay>().ToList();
                weaponClassGrid.SendMessage("SetDisplayItems", weaponClasses);
            }
            else
            {
                weaponClassGrid.SendMessage("SetDisplayItems", new List<IDisplay>());
            }
        }
    }

    /// <summary>
    /// SetClass first applies the class name and player colors, then the faction overrides the
    /// title and tints. If faction is null the title keeps the class name, but the icons still turn
    /// enemyColor when updateColor is set.
    /// </summary>
    public void SetFaction(CharacterClass c, FactionAsset faction)
    {
        SetClass(c);

        if (title && faction != null)
        {
            title.text = faction.Name;
            if (updateColor)
            {
                title.color = enemyColor;
            }
        }

        if (icon && updateColor)
        {
            icon.color = enemyColor;
        }

        if (iconSmall && updateColor)
        {
            iconSmall.color = enemyColor;
        }
    }

    private Color enemyColor
    {
        get { return GameColors.BrightRed; }
    }

    private Color playerColor
    {
        get { return GameColors.BlueBright; }
    }

    /// <summary>
    /// Resolution order is the inspector value, then this object when a title exists, then the
    /// large icon's object, then the small icon's. Example: no title, no large icon and a small
    /// icon assigned gives iconSmall.gameObject.
    /// </summary>
    private GameObject setParent()
    {
        if (parent == null)
        {
            if (title == null)
            {
                if (icon != null)
                {
                    parent = icon.gameObject;
                }
                else if (iconSmall != null)
                {
                    parent = iconSmall.gameObject;
                }
            }
            else
            {
                parent = gameObject;
            }
        }

        return parent;
    }

    public void SetCharacter(Character details)
    {
        character = details;

        if (details != null)
        {
            if (details.IsPlayer)
            {
                SetClass(details.ClassAsset);
            }
            else
            {
                // Faction assets are matched by their Faction value against the character's
                // FactionAssoc; the first match wins.
                var faction = AssetFinder.AllFactions.FirstOrDefault(f => f.Faction == details.FactionAssoc);
                if (faction != null)
                {
                    SetFaction(details.ClassAsset, faction);
                }
                else
                {
                    SetClass(details.ClassAsset);
                }
            }
        }
    }

    private void onTriggerHelp(TriggerHelpEvent e)
    {
        // Only the display whose parent is the hovered object answers, so several ClassDisplays
        // can listen at once.
        if (showHelp && displayedClass != null && e.HoverObject == parent)
        {
            Events.instance.Raise(new ShowHelpEvent {Title = displayedClass.Name, Text = displayedClass.Description, Icon = displayedClass.IconLarge, GO = e.HoverObject});
        }
    }
}
