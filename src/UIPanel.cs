/*
 * Coordinates a menu panel with InputConsolidated and the event system. Awake ensures the panel
 * has a CanvasGroup that ignores parent groups and an InitialSelect component, and while enabled
 * the panel refreshes its state on panel-select and input-switch events. With a controller, only
 * the current panel is interactable and receives its initial selection. With other input, every
 * panel stays interactable.
 */
using UnityEngine;
using UnityEngine.EventSystems;


public class UIPanel : MonoBehaviour, ISelectHandler, ICancelHandler
{
    public System.Action<UIPanel> OnSelectEvent = null;
    public System.Action<UIPanel> OnCancelEvent = null;

    CanvasGroup cg;
    InitialSelect select;

    public bool interactable
    {
        get { return cg.interactable; }
        set
        {
            cg.interactable = value;
        }
    }

    // Sets the default object to select when the menu is opened in keyboard/controller mode.
    public GameObject defaultSelect
    {
        set
        {
            if (select)
            {
                select.initialSelection = value;
            }
        }
    } 
    public void Select(GameObject selection = null)
    {
        if (select)
        {
            if (selection != null)
            {
                select.initialSelection = selection;
            }
            select.Select();
        }
    }
    public void ResetSelect()
    {
        if (select)
        {
            select.initialSelection = null;
        }
    }

    /// <summary>
    /// Decided by substrings of the GameObject name: Confirm, Alert or After.
    /// </summary>
    public bool AlwaysOnTop
    {
        get {
            return name.Contains("Confirm") || name.Contains("Alert") || name.Contains("After");
        }
    }

    protected virtual void Awake()
    {
        cg = UIUtils.GetOrAddComponent<CanvasGroup>(this.gameObject);
        cg.ignoreParentGroups = true;
        select = UIUtils.GetOrAddComponent<InitialSelect>(this.gameObject);
    }
    protected virtual void OnEnable()
    {
        GameEvents.Events.instance.AddListener<GameEvents.SelectPanelEvent>(onSelectPanel);
        GameEvents.Events.instance.AddListener<GameEvents.DeselectPanelEvent>(onDeselectPanel);
        GameEvents.Events.instance.AddListener<GameEvents.SwitchInputEvent>(onSwitchInput);

        updateState();
    }
    protected virtual void OnDisable()
    {
        GameEvents.Events.instance.RemoveListener<GameEvents.SelectPanelEvent>(onSelectPanel);
        GameEvents.Events.instance.RemoveListener<GameEvents.DeselectPanelEvent>(onDeselectPanel);
        GameEvents.Events.instance.RemoveListener<GameEvents.SwitchInputEvent>(onSwitchInput);
    }
    void Update()
    {
        // With a controller, if this is the current panel but focus has moved to an object outside
        // its hierarchy, it raises SelectPanelEvent, which makes listening panels run updateState.
        if (InputConsolidated.IsControllerInUse && this == InputConsolidated.CurrentPanel && UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject != null && !UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.transform.IsChildOf(transform))
        {
            GameEvents.Events.instance.Raise(new GameEvents.SelectPanelEvent
            {
                Panel = this
            });
        }
    }
    void onSwitchInput(GameEvents.SwitchInputEvent e)
    {
        updateState();
    }
    void onSelectPanel(GameEvents.SelectPanelEvent e)
    {
        updateState();
    }
    void onDeselectPanel(GameEvents.DeselectPanelEvent e)
    {
    }

    public virtual void OnCancel(BaseEventData eventData)
    {
        if (OnCancelEvent != null)
        {
            OnCancelEvent(this);
        }
    }

    public void OnSelect(BaseEventData eventData)
    {
        // Under non-controller input, selecting anything in a panel hands the panel to
        // InputConsolidated.AddPanel. The callback below runs only if this panel is current
        // afterward.
        if (InputConsolidated.IsControllerInUse == false && InputConsolidated.CurrentPanel != this)
        {
            InputConsolidated.AddPanel(this);
        }

        if (InputConsolidated.CurrentPanel == this)
        {
            // The last selected object becomes the initial selection for the next Select call.
            defaultSelect = eventData.selectedObject;

            if (OnSelectEvent != null)
            {
                OnSelectEvent(this);
            }
        }
    }

    void updateState()
    {
        // With a controller, the current panel becomes interactable and selects its initial
        // object. Any other panel is made non-interactable and clears the event system's selection
        // if that selection was inside it.
        if (InputConsolidated.IsControllerInUse)
        {
            interactable = InputConsolidated.CurrentPanel == this;

            // If the panel is about to be disabled, make sure we don't interact with it.
            if (InputConsolidated.IsControllerInUse && interactable == false && EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject.transform.IsChildOf(transform))
            {
                EventSystem.current.SetSelectedGameObject(null);
            }

            if (InputConsolidated.IsControllerInUse && interactable && select)
            {
                select.Select();
            }
        }
        else
        {
            interactable = true;
        }
    }

    public void Startup()
    {
    }
}

/// <summary>
/// A blocking panel answers cancel by re-selecting its initial object instead of invoking
/// OnCancelEvent.
/// </summary>
public class UIPanelBlocking : UIPanel
{
    public override void OnCancel(BaseEventData eventData)
    {
        Select();
    }
}
