/*
 * Lets the player use an activatable node found on this object or on a parent. On Start it
 * announces the node with a register event and mirrors the node's state on the animator and an
 * optional pulsing indicator. Interact only raises a trigger event or an alert. Activate is called
 * later, when a NodeActivatedEvent for the same node arrives. That listener is attached only while
 * the component is enabled.
 */
using UnityEngine;
using DG.Tweening;
using I2.Loc;

public class ActivateNodeInteraction : MonoBehaviour, IInteractable
{

    [SerializeField]
    private Collider2D range;

    [SerializeField]
    private Animator animator;

    [SerializeField]
    private GameObject indicator;

    private IActivateable activateable;
    private bool defaultState;

    /// <summary>
    /// Setter-only. The value drives the animator flag, but the indicator reads
    /// activateable.IsActivated directly, so it shows and pulses only while the node is not yet
    /// activated.
    /// </summary>
    private bool on
    {
        set
        {
            animator.SetBool("on", value);
            if (indicator)
            {
                if (!activateable.IsActivated)
                {
                    indicator.SetActive(true);
                    // Killing the tweens with this id first keeps a second yoyo loop from stacking
                    // on the first when the setter runs again. The scale reset makes each pulse
                    // start from 1.
                    DOTween.Kill(this, false);

                    indicator.transform.localScale = Vector3.one;
                    indicator.transform.DOScale(1.25f, 1f).SetLoops(-1, LoopType.Yoyo).SetId(this);
                }
                else
                {
                    DOTween.Kill(this, false);
                    indicator.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Returns false when no range collider is assigned, so during a battle outside the demo scene
    /// such a node can never be used.
    /// </summary>
    private bool canOpenAt(Vector3 position)
    {
        if (range != null)
        {
            return range.bounds.Contains(position);
        }
        return false;
    }

    void Awake()
    {
        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }
        activateable = GetComponent<IActivateable>();
        // Falling back to a parent lets this interaction sit on a child of the node's object.
        if (activateable == null) activateable = GetComponentInParent<IActivateable>();
        if (indicator)
        {
            indicator.SetActive(false);
        }
    }

    void Start()
    {

        GameEvents.Events.instance.Raise(new GameEvents.NodeRegisterEvent() { Node = activateable });
        on = activateable.IsActivated;
        defaultState = activateable.IsActivated;
    }


    void OnEnable()
    {
        GameEvents.Events.instance.AddListener<GameEvents.NodeActivatedEvent>(onNodeActivated);
    }

    void OnDisable()
    {
        GameEvents.Events.instance.RemoveListener<GameEvents.NodeActivatedEvent>(onNodeActivated);
    }

    private void onNodeActivated(GameEvents.NodeActivatedEvent e)
    {
        // Events for other nodes are ignored. The state is read again after Activate instead of
        // being assumed true.
        if (e.Node == activateable && activateable.CanActivate)
        {
            activateable.Activate();
            on = activateable.IsActivated;
        }
    }
    public bool CanInteract
    {
        get
        {
            // Interaction is always allowed outside battle or in the demo scene. During a battle,
            // the current player's position must lie inside the range collider's bounds.
            return GameManager.IsDemoScene || !BattleManager.InBattle || canOpenAt(ArenaManager.CurrentPlayer.Position);
        }
    }
    public bool CanAutoInteract(Character actor)
    {
        return true;
    }

    /// <summary>
    /// The checks run in order. A usable node raises NodeTriggeredEvent. A goal node that cannot
    /// activate shows the mission's goal error message, if one is set. A node that could activate
    /// but is out of reach shows the localized adjacency alert. In every other case nothing
    /// happens.
    /// </summary>
    public void Interact(Transform child = null)
    {
        if (CanInteract && activateable != null && activateable.CanActivate)
        {
            GameEvents.Events.instance.Raise(new GameEvents.NodeTriggeredEvent()
            {
                Node = activateable
            });
        }
        else if (CanInteract && activateable != null && activateable.CanActivate == false && activateable.IsGoal && !string.IsNullOrEmpty(GameState.CurrentMission.Scenario.GoalErrorMessage))
        {
            GameEvents.Events.instance.Raise(new GameEvents.OpenAlertEvent()
            {
                Message = GameState.CurrentMission.Scenario.GoalErrorMessage
            });
        }
        else if (activateable != null && activateable.CanActivate)
        {
            GameEvents.Events.instance.Raise(new GameEvents.OpenAlertEvent()
            {
                Message = ScriptLocalization.code_adjacent_node
            });
        }
    }
}
