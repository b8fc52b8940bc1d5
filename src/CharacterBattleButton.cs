/*
 * A selectable button for one battle character that tints itself by state and reacts to turn
 * events. SetCharacter stores the character and starts setColor. After the end of the frame,
 * setColor gives dead characters the dead color, allies blue and others red. Clicking during the
 * player's ally turn either selects the character through a SelectEvent, which every such button
 * receives to decide whether it is the selected one, or opens the details menu when the character
 * is already selected or attacking. Death and revive events for its character recolor the button
 * and toggle Disabled.
 */
using GameEvents;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CharacterBattleButton : ButtonUI, ICharacter
{
    [SerializeField] private MaskableGraphic background;
    [SerializeField] private bool doNotSelect = false;
    [SerializeField] private bool colorAll = true;

    private Color originalBGColor;

    private Character character;

    private bool _active;
    private bool _disabled;

    public bool Active
    {
        get
        {
            return _active;
        }
        set
        {
            _active = value;
            Selected = value;
        }
    }

    public bool Disabled
    {
        get
        {
            return _disabled;
        }
        set
        {
            // Disabling always clears Active, while enabling keeps whatever Active was; for
            // example, Active true then Disabled = true gives Active false, and a later Disabled =
            // false leaves it false.
            Active = Active && !value;
            Interactable = !value;
            _disabled = value;
        }
    }

    protected override void Awake()
    {
        if (background)
        {
            originalBGColor = background.color;
        }

        base.Awake();
    }

    protected override void OnEnable()
    {
        Events.instance.AddListener<DeathEvent>(onDeath);
        Events.instance.AddListener<ReviveEvent>(onRevive);
        Events.instance.AddListener<SelectEvent>(onSelect);
        Events.instance.AddListener<MoveToEvent>(onMoveTo);
        Events.instance.AddListener<EndMoveEvent>(onEndMove);
        Events.instance.AddListener<StartTurnEvent>(onStartTurn);
        Events.instance.AddListener<TacticalCompletedEvent>(onTacticalCompleted);

        base.OnEnable();

        // Death and revive events are not heard while the button is disabled, so a button left
        // disabled for a character that is now alive is re-enabled here.
        if (character != null && Disabled && !character.Dead)
        {
            Disabled = false;
        }

        // StartCoroutine needs an active GameObject, hence the check.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(setColor());
        }
    }

    protected override void OnDisable()
    {
        Events.instance.RemoveListener<DeathEvent>(onDeath);
        Events.instance.RemoveListener<ReviveEvent>(onRevive);
        Events.instance.RemoveListener<SelectEvent>(onSelect);
        Events.instance.RemoveListener<MoveToEvent>(onMoveTo);
        Events.instance.RemoveListener<EndMoveEvent>(onEndMove);
        Events.instance.RemoveListener<StartTurnEvent>(onStartTurn);
        Events.instance.RemoveListener<TacticalCompletedEvent>(onTacticalCompleted);

        base.OnDisable();
    }

    private void Start()
    {
    }
    protected override void onClick()
    {
        if (BattleManager.IsAllyTurn("Player"))
        {
            // A second click on the selected character, or any click on the current attacker,
            // opens its details menu: character details for player characters, follow details for
            // others.
            if (Selected || BattleManager.CurrentAttacker == character)
            {
                Events.instance.Raise(new ShowMenuEvent()
                {
                    Screen = character.IsPlayerCharacter ? MainMenu.Screen.CharacterDetails : MainMenu.Screen.FollowDetails,
                    Character = character
                });
            }
            else
            {
                // Every button's onSelect sees this event, so selection moves to the button for
                // this character.
                Events.instance.Raise(new SelectEvent() { Selected = character });
            }
        }
    }

    public void SetCharacter(Character character)
    {
        this.character = character;
        StartCoroutine(setColor());
    }

    private IEnumerator setColor()
    {
        // Selection is cleared immediately, and the tint is applied after the end of the frame.
        Selected = false;

        yield return new WaitForEndOfFrame();

        // Checked again after the wait because the object may have been deactivated or the
        // character not yet set.
        if (gameObject.activeInHierarchy && character != null)
        {
            if (character.Dead)
            {
                // colorAll decides whether the button's default color changes too; the background
                // is tinted either way.
                if(colorAll)
                {
                    DefaultColor = GameColors.deadColor;
                }

                if (background)
                {
                    // Passes the background's current alpha along with the new color.
                    background.color = Utils.GetColorTransparent(GameColors.deadColor, background.color.a);
                }
            }
            else
            {
                // Allies take bright blue; every living non-ally takes bright red.
                if (CharacterUtils.IsAlly(character))
                {
                    if (colorAll)
                    {
                        DefaultColor = GameColors.BlueBright;
                    }

                    if (background)
                    {
                        background.color = Utils.GetColorTransparent(GameColors.BlueBright, background.color.a);
                    }
                }
                else
                {
                    if (colorAll)
                    {
                        DefaultColor = GameColors.BrightRed;
                    }

                    if (background)
                    {
                        background.color = Utils.GetColorTransparent(GameColors.BrightRed, background.color.a);
                    }
                }
            }
        }
    }

    private void onStartTurn(StartTurnEvent e)
    {
        // Selection is also cleared at turn start, on a move and at the end of a move.
        Selected = false;
    }

    private void onTacticalCompleted(TacticalCompletedEvent e)
    {
        Active = false;
    }

    private void onMoveTo(MoveToEvent e)
    {
        Selected = false;
    }

    private void onEndMove(EndMoveEvent e)
    {
        Selected = false;
    }

    private void onDeath(DeathEvent e)
    {
        if (character == e.Character)
        {
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(setColor());
            }

            // Disabled after the recolor starts, which also clears Active.
            Disabled = true;
        }
    }

    private void onRevive(ReviveEvent e)
    {
        if (character == e.Character)
        {
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(setColor());
            }

            Disabled = false;
        }
    }

    private void onSelect(SelectEvent e)
    {
        // With doNotSelect set, select events never change this button's selection.
        if (!doNotSelect)
        {
            Selected = e.Selected == character;
        }
    }
}
