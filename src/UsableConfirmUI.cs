/*
 * Confirmation panel for using an item, skill or area weapon during the current player's turn.
 * SetUsableItem stores the usable, fills the target grid with team members when a chosen character
 * is needed, and sets the button. Targets then arrive through SetTarget or through target
 * selection events, and each of these recomputes the button state and label. onClick either
 * launches an area attack at the stored location, opens the target grid when a needed target is
 * missing, or raises the use-item event with the target. The panel is registered with
 * InputConsolidated while a target is being chosen, and all selection state is cleared on disable.
 */
using GameEvents;
using I2.Loc;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class UsableConfirmUI : ActionConfirmUI
{
    [SerializeField] private GameObject statsGrid;
    [SerializeField] private GameObject targetGrid;
    [SerializeField] private GameObject targetDisplay;

    private IUsable usable;
    private Character target;
    private Vector3 targetLocation;

    private UIPanel panel;

    private bool requiresTarget
    {
        // Self, All and location-based usables need no chosen character, and a null usable needs
        // none either.
        get { return usable != null && !usable.Self && !usable.All && !usable.RequireLocation; }
    }

    /// <summary>
    /// Returns whether or not the player has selected a target to use the item on.
    /// </summary>
    private bool isTargetSet
    {
        // A location exactly at Vector3.zero counts as unset, since that value marks no location.
        get { return target != null || (this.targetLocation != Vector3.zero); }
    }

    protected override void Awake()
    {
        base.Awake();

        // Created in Awake so it exists before OnEnable subscribes to its cancel event.
        panel = UIUtils.GetOrAddComponent<UIPanel>(targetGrid);
    }

    private void Start()
    {
        if (targetDisplay)
        {
            targetDisplay.SetActive(false);
        }
    }

    protected override void Update()
    {
        // The base update runs only for usables that need no target, and only while the button can
        // be pressed.
        if (gameObject.activeSelf && !requiresTarget && button.Interactable)
        {
            base.Update();
        }
    }

    protected override void OnEnable()
    {
        Events.instance.AddListener<SelectItemTargetEvent>(onSelectTarget);
        Events.instance.AddListener<AreaAttackDisplayEvent>(onAreaAttackDisplay);
        Events.instance.AddListener<ToggleAreaAttackEvent>(onToggleAreaAttack);
        Events.instance.AddListener<PreviewItemTargetEvent>(onPreviewTarget);

        panel.OnCancelEvent += Panel_OnCancelEvent;

        base.OnEnable();
    }

    protected override void OnDisable()
    {
        // Cleared so that reopening the panel starts with no usable, target or location.
        usable = null;
        target = null;
        targetLocation = Vector3.zero;

        targetGrid.SetActive(false);

        Events.instance.RemoveListener<SelectItemTargetEvent>(onSelectTarget);
        Events.instance.RemoveListener<AreaAttackDisplayEvent>(onAreaAttackDisplay);
        Events.instance.RemoveListener<ToggleAreaAttackEvent>(onToggleAreaAttack);
        Events.instance.RemoveListener<PreviewItemTargetEvent>(onPreviewTarget);

        panel.OnCancelEvent -= Panel_OnCancelEvent;

        base.OnDisable();

        // Removes the panel from input handling in case it was added while a target was being
        // chosen.
        InputConsolidated.RemovePanel(panel);
    }

    /// <summary>
    /// Sets the target to the item to the given entity.
    /// </summary>
    /// <param name="target">Target.</param>
    public void SetTarget(IEntity target)
    {
        // The entity's position is stored too, so isTargetSet holds even when the entity is not a
        // Character and the cast below yields null.
        this.targetLocation = target.Object.transform.position;
        this.target = target as Character;

        if (targetDisplay)
        {
            targetDisplay.SetActive(true);
            targetDisplay.SendMessage("SetEntity", target);
        }

        // setButtonState still applies its own checks on the current player and the usable.
        setButtonState(true);
    }

    private void Panel_OnCancelEvent(UIPanel obj)
    {
        Events.instance.Raise(new ToggleWeaponEvent());
    }

    /// <summary>
    /// Sets the target to the item to the given location.
    /// </summary>
    /// <param name="location">Location.</param>
    public void SetTarget(Vector3 location)
    {
        target = null;
        targetLocation = location;

        // Unlike the entity overload, this updates the display only when it is already active.
        if (targetDisplay && targetDisplay.activeInHierarchy)
        {
            targetDisplay.SetActive(true);
            targetDisplay.SendMessage("SetLocation", location);
        }

        // The button is enabled only when the current player has a positive chance to hit the
        // location.
        HitChance hitChance = new HitChance() { Attacker = ArenaManager.CurrentPlayer, DefendLocation = targetLocation };

        setButtonState(hitChance.ChanceToHit > 0);
    }

    /// <summary>
    /// Sets the usable item.
    /// 
    /// This will populate and display the possible stats that can be altered by using this item.
    /// </summary>
    /// <param name="usable">Item.</param>
    public void SetUsableItem(IUsable usable)
    {
        this.usable = usable;

        IStats stats = usable as IStats;

        targetGrid.SetActive(requiresTarget);

        if (requiresTarget)
        {
            List<Character> team = GameState.Team;

            // Healing usables list only living members; failing that, any of the revive specials
            // lists only dead members; any other usable lists the whole team.
            if (stats.GetStatValue(PlayerStat.Type.Health) > 0)
            {
                //only show living characters
                team = team.Where((c) => !c.Dead).ToList();
            }
            else if (stats.HasSpecial(UsableSpecial.Revive) || stats.HasSpecial(UsableSpecial.Revive1) || stats.HasSpecial(UsableSpecial.Revive33))
            {
                //only show dead characters
                team = team.Where((c) => c.Dead).ToList();
            }

            targetGrid.SendMessage("SetCharacters", team);

            // The panel joins input handling only when there is at least one character to pick.
            if (team.Count > 0)
            {
                InputConsolidated.AddPanel(panel);
            }
        }

        // Before any choice is made, the button is enabled only for usables that need no target.
        setButtonState(!requiresTarget);
        statsGrid.SendMessage("SetUsableItem", usable);
    }

    private void setButtonState(bool enabled)
    {
        if (usable != null && button && buttonLabel)
        {
            // Even when enabled is true, the button stays off if the current player can only move
            // or cannot use this usable.
            button.Interactable = enabled && !ArenaManager.CurrentPlayer.CanMoveOnly && ArenaManager.CurrentPlayer.CanUseItem(usable);

            // The label asks the player to choose while the target grid is shown with no character
            // picked; otherwise it reads as use.
            if ((requiresTarget || usable.RequireLocation) && targetGrid.activeSelf && target == null)
            {
                buttonLabel.text = ScriptLocalization.code_action_choose;
            }
            else
            {
                buttonLabel.text = ScriptLocalization.code_action_use;
            }
        }

        showDefaultAction();
    }

    private void onAreaAttackDisplay(AreaAttackDisplayEvent e)
    {
        SetTarget(e.Location);
    }

    private void onToggleAreaAttack(ToggleAreaAttackEvent e)
    {
        // A null equipment clears the stored location, so isTargetSet turns false unless a
        // character is set.
        if (e.Equipment == null)
        {
            targetLocation = Vector3.zero;
        }
    }

    private void onPreviewTarget(PreviewItemTargetEvent e)
    {
        selectTarget(e.Target);
    }

    private void onSelectTarget(SelectItemTargetEvent e)
    {
        //always want to allow the preview for the current target to also be a choice
        if (target != null && target == e.Target && InputConsolidated.IsControllerInUse)
        {
            // With a controller, picking the already-selected target again confirms the use.
            onClick();
        }
        else
        {
            selectTarget(e.Target);
        }
    }

    private void selectTarget(Character character)
    {
        // The camera focus is raised even when the character turns out to be out of range.
        Events.instance.Raise(new FocusOnEvent() { Location = character.Position });

        // Distance must be strictly below the usable's range: with range 5, a character 4.9 away
        // is accepted, and one exactly 5 away is rejected with a range alert.
        if (Vector3.Distance(character.Position, ArenaManager.CurrentPlayer.Position) < usable.GetStatValue(PlayerStat.Type.Range))
        {
            target = character;
            setButtonState(true);
        }
        else
        {
            target = null;
            setButtonState(false);

            Events.instance.Raise(new ShowMessageEvent() { Receiver = character, Message = ScriptLocalization.code_action_range, MessageType = ShowMessageEvent.Type.Alert });
        }
    }

    /// <summary>
    /// Click using the usable item.
    /// </summary>
    protected override void onClick()
    {
        // Branches are checked in order: an area weapon with a set target attacks the stored
        // location, a missing required target opens the grid, and otherwise the usable is used if
        // it can be.
        if (usable != null && isTargetSet && usable is IWeapon && ((IWeapon)usable).WeaponType == WeaponType.Area)
        {
            InputConsolidated.RemovePanel(panel);

            Events.instance.Raise(new ChooseAttackEvent() { Attacker = ArenaManager.CurrentPlayer, TargetLocation = targetLocation });
        }
        else if (usable != null && requiresTarget && !isTargetSet)
        {
            targetGrid.SetActive(true);

            setButtonState(true);

            // Input focus goes to the panel only when the grid has entries.
            if (targetGrid.transform.childCount > 0)
            {
                InputConsolidated.AddPanel(panel);
            }
        }
        else if (usable != null && usable.CanUse() )
        {
            if (target == null) //if no target is set, defaults to user of the item
            {
                target = ArenaManager.CurrentPlayer;
            }

            InputConsolidated.RemovePanel(panel);

            Events.instance.Raise(new ChooseUseItemEvent() { Character = ArenaManager.CurrentPlayer, Item = usable, Target = target });

            // Cleared after the event is raised so a later use starts without a target.
            target = null;
        }
    }
}
