/*
 * A UI element shows a selection outline. With a mouse the outline follows pointer hover, and with
 * a controller it follows EventSystem selection, re-evaluated whenever a SwitchInputEvent arrives.
 * The outline object is built lazily through UIUtils.AddSelectionOutline, destroyed on every
 * disable and rebuilt on the next access. Showing is deferred: the outline is deactivated, then a
 * frame passes, any scrolling of the parent ScrollableGrid finishes and another frame passes. Only
 * then is it positioned on the element and announced with ShowControllerOutlineEvent. Hiding
 * announces HideControllerOutlineEvent, and the handler for that event pulls this element's own
 * outline back under its transform.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;

public class ControllerSelection : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler {

    GameObject _selectionObj;
    /// <summary>
    /// Any read creates the outline if it is missing, including the reads in Update and OnEnable.
    /// Once destroyed, no new outline is created.
    /// </summary>
    public GameObject SelectionObj {
        get {
            if(_selectionObj == null && !isDestroyed) {
                _selectionObj = UIUtils.AddSelectionOutline(gameObject, selectable, null);
            }
            return _selectionObj;
        }

        // Destroys the current outline and builds a replacement from the given object, then
        // reapplies the show/hide state. After destruction it only reapplies state.
        set {
            if (!isDestroyed) {
                if (_selectionObj != null) {
                    Destroy(_selectionObj);
                }
                _selectionObj = UIUtils.AddSelectionOutline(gameObject, selectable, value);
            }
            updateOutlineState();
        }
    }

    RectTransform _rt;
    RectTransform rt {
        get {
            if (_rt == null) {
                _rt = GetComponent<RectTransform>();
            }
            return _rt;
        }
    }

    RectTransform _selection_rt;
    /// <summary>
    /// Looked up once the outline exists and then kept from that point on.
    /// </summary>
    RectTransform selection_rt {
        get {
            if (SelectionObj && _selection_rt == null) {
                _selection_rt = SelectionObj.GetComponent<RectTransform>();
            }
            return _selection_rt;
        }
    }

    Selectable _selectable;
    Selectable selectable {
        get {
            if (_selectable == null) {
                // Takes the first Selectable on this object or any of its children.
                _selectable = GetComponentInChildren<Selectable>();
            }
            return _selectable; ;
        }
    }

    ScrollableGrid _scroll_parent;
    ScrollableGrid scroll_parent {
        get {
            if (_scroll_parent == null) {
                _scroll_parent = GetComponentInParent<ScrollableGrid>();
            }
            return _scroll_parent;
        }
    }
    /// <summary>
    /// False when there is no ScrollableGrid above this element.
    /// </summary>
    bool isScrolling => scroll_parent && scroll_parent.IsScrolling;

    bool isControllerInUse { get { return InputConsolidated.IsControllerInUse; } }

    bool isSelected;
    bool isHovering;
    /// <summary>
    /// Mouse mode uses hover and controller mode uses selection, so switching devices can flip
    /// visibility without a new pointer or select event.
    /// </summary>
    bool isShowing => !isControllerInUse ? isHovering : isSelected;

    /// <summary>
    /// Set in OnDestroy so that the lazy getter and the setter stop creating outline objects during
    /// teardown.
    /// </summary>
    bool isDestroyed;

    void OnEnable() {
        GameEvents.Events.instance.AddListener<GameEvents.SwitchInputEvent>(onSwitchInput);
        GameEvents.Events.instance.AddListener<GameEvents.HideControllerOutlineEvent>(onHideControllerOutline);

        // If the outline currently sits outside this transform, it is briefly activated,
        // reparented here and deactivated again, then the state is reapplied.
        if (SelectionObj && selection_rt && !SelectionObj.transform.IsChildOf(transform)) {
            SelectionObj.SetActive(true);
            SelectionObj.transform.SetParent(transform);
            SelectionObj.SetActive(false);
        }
        updateOutlineState();
    }

    void OnDisable() {
        GameEvents.Events.instance.RemoveListener<GameEvents.SwitchInputEvent>(onSwitchInput);
        GameEvents.Events.instance.RemoveListener<GameEvents.HideControllerOutlineEvent>(onHideControllerOutline);
        // The outline is destroyed and the field cleared, so the getter builds a fresh one later.
        // The flags are reset so re-enabling starts hidden.
        Destroy(SelectionObj);
        _selectionObj = null;
        isHovering = false;
        isSelected = false;
    }

    void Start() {
        updateOutlineState();
    }

    void Update() {
        // A per-frame safety net that hides an outline left active while the element is inactive
        // or not meant to show it.
        if(!gameObject.activeInHierarchy || !isShowing) {
            if(SelectionObj != null && SelectionObj.activeSelf) {
                hideOutline();
            }
        }
    }

    void OnDestroy() {
        isDestroyed = true;
    }

    void onHideControllerOutline(GameEvents.HideControllerOutlineEvent e) {
        // Only reacts to the hide event for its own outline, identified by transform.
        if (SelectionObj != null && e.Transform == SelectionObj.transform) {
            SelectionObj.transform.SetParent(transform);
        }
    }

    void onSwitchInput(GameEvents.SwitchInputEvent e) {
        updateOutlineState();
    }

    public virtual void OnSelect(BaseEventData eventData) {
        isSelected = true;
        updateOutlineState();
    }

    public virtual void OnDeselect(BaseEventData eventData) {
        isSelected = false;
        updateOutlineState();
    }

    public void OnPointerEnter(PointerEventData eventData) {
        isHovering = true;
        updateOutlineState();
    }

    public void OnPointerExit(PointerEventData eventData) {
        isHovering = false;
        updateOutlineState();
    }

    void updateOutlineState() {
        if (isShowing) {
            showOutline();
        } else {
            hideOutline();
        }
    }

    /// <summary>
    /// Coroutines cannot start on an inactive object, so in that case the outline is activated
    /// directly.
    /// </summary>
    void showOutline() {
        if (gameObject.activeInHierarchy) {
            StartCoroutine(showOutlineDelayed());
        } else {
            SelectionObj.SetActive(true);
        }
    }

    /// <summary>
    /// isShowing is checked again after the waits, so a deselect or pointer exit during the delay
    /// leaves the outline hidden.
    /// </summary>
    IEnumerator showOutlineDelayed() {
        if (SelectionObj) {
            SelectionObj.SetActive(false);
            if (isShowing) {
                yield return null;

                // wait for scrollable grid to stop moving
                while (isScrolling) {
                    yield return null;
                }

                yield return null;
                if(isShowing && gameObject.activeInHierarchy) {
                    SelectionObj.SetActive(isShowing);
                    // The outline is snapped to this element's world position before listeners are
                    // told about it.
                    SelectionObj.transform.position = transform.position;
                    GameEvents.Events.instance.Raise(new GameEvents.ShowControllerOutlineEvent { Parent = transform, Transform = SelectionObj.transform });
                }
            }
        }
    }

    void hideOutline() {
        if(SelectionObj != null) {
            SelectionObj.SetActive(false);
            // Raised whenever an outline exists, even if it was already inactive.
            GameEvents.Events.instance.Raise(new GameEvents.HideControllerOutlineEvent { Parent = transform, Transform = SelectionObj.transform });
        }
    }

}
