/*
 * Base behaviour for a world object that can be hovered, clicked and selected. It lazily builds a
 * selection circle and a UI parent from prefabs, finds a context UI under that parent, drives a
 * sprite outline through material properties, and plays messages one at a time. Awake sets up the
 * collider, sprite, queue and outline, unless this is the title scene. Start launches the message
 * coroutine and raises a fog clipping event, which OnDestroy raises again. ShowMessageEvents for
 * this object are queued while it is enabled, then sorted, pruned and played in turn. UserClick
 * and UserHover are driven from outside and do nothing while clipped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using GameEvents;

public class SelectionUI : MonoBehaviour, FogSystem.IFogClipped {
	[SerializeField] protected GameObject selectionCirclePrefab, uiPrefab, messagePrefab;
    [SerializeField] protected Collider2D coll;
    protected Queue<ShowMessageEvent> messageQueue;
    protected GameObject _selectionCircle;
    protected SpriteRenderer selectionCircleSR;
    protected IContextUI _contextUI;
    protected Transform _uiParent;
    /// <summary>
    /// clicking blocks repeat clicks until EndClick clears it. clipped is written through IsClipped
    /// and gates clicks, hovers and outline changes.
    /// </summary>
    bool clicking, hovering, selected, clipped;
    protected SpriteRenderer sr;
    bool messagePlaying;

    #region UI

    /// <summary>
    /// Built on first access at the local origin, with its renderer and animator cached and the
    /// circle hidden. It stays null when no prefab is set. The inner hideSelectionCircle reads this
    /// property again but gets the field that was just assigned.
    /// </summary>
    protected GameObject selectionCircle {
        get {
            if(_selectionCircle == null && selectionCirclePrefab) {
                _selectionCircle = Instantiate(selectionCirclePrefab);
                _selectionCircle.transform.SetParent(transform);
                _selectionCircle.transform.localPosition = Vector3.zero;
                selectionCircleSR = selectionCircle.GetComponent<SpriteRenderer>();
                selectionCircleAnim = selectionCircle.GetComponent<Animator>();
                hideSelectionCircle();
            }
            return _selectionCircle;
        }
    }

    /// <summary>
    /// Searched only while the UI parent exists and is active. A found UI is hidden at once, and
    /// while none is found the search repeats on every access.
    /// </summary>
    protected IContextUI contextUI {
        get {
            if(_contextUI == null && uiParent != null && uiParent.gameObject.activeInHierarchy) {
                
                _contextUI = uiParent.gameObject.GetComponentInChildren<IContextUI>();
                if(_contextUI != null) {
                    _contextUI.Hide();
                }
            }
            return _contextUI;
        }
    }

    /// <summary>
    /// Instantiated once with worldPositionStays false, then zeroed locally.
    /// </summary>
    protected Transform uiParent {
        get {
            if(_uiParent == null && uiPrefab) {
                GameObject o = Instantiate(uiPrefab);
                o.transform.SetParent(transform, false);
                o.transform.localPosition = Vector2.zero;
                _uiParent = o.transform;
                
                // adjust for rotation
                if(!Utils.Approximately(transform.rotation.eulerAngles.y, 0)) {
                    o.transform.Rotate(new Vector3(0f, gameObject.transform.rotation.eulerAngles.y, 0f));
                }
            }
            return _uiParent;
        }
    }

    protected bool isSelected {
        get {
            return selected;
        }
        set {
            selected = value;
        }
    }

    /// <summary>
    /// Both tests check the pointer against the collider; a click counts as clicked and otherwise
    /// as hovering.
    /// </summary>
    bool isClicked {
        get {
            return ArenaInput.IsClicked() && coll.OverlapPoint(InputConsolidated.GetClickPosition());
        }
    }

    protected bool isHovering {
        get {
            return !ArenaInput.IsClicked() && coll.OverlapPoint(InputConsolidated.GetClickPosition());
        }
        // The setter writes only the hovering field, and the getter ignores that field.
        set {
            hovering = value;
        }
    }
    #endregion

    protected virtual void Awake() {
        if(GameManager.IsTitleScene) {
            Destroy(this);
            // return skips all setup below.
            return;
        }
        coll = GetComponent<Collider2D>();
        sr = GetComponentInChildren<SpriteRenderer>();
        messageQueue = new Queue<ShowMessageEvent>();
        initOutline();
    }
    protected virtual void Start() {
        StartCoroutine(showMessageQueue());
        Events.instance.Raise(new FogToggleClippingEvent() { Clipped = this });
    }

    #region Events and Messages
    protected virtual void OnEnable() {
        // Coroutines stop on disable, so an EndClick still pending would otherwise leave clicking
        // stuck true.
        clicking = false;
        Events.instance.AddListener<ShowMessageEvent>(onShowMessage);
    }

    protected virtual void OnDisable() {
        Events.instance.RemoveListener<ShowMessageEvent>(onShowMessage);
    }

    protected virtual void OnDestroy() {
        Events.instance.Raise(new FogToggleClippingEvent() { Clipped = this });
    }

    protected virtual void onShowMessage(ShowMessageEvent e) {
        // The mission null check pairs with IsVisible before the ||, so demo and cutscene scenes
        // accept messages even without a mission.
        if(!string.IsNullOrEmpty(e.Message)
            && e.ReceivingObj == gameObject
            && (GameState.CurrentMission != null && GameState.CurrentMission.IsVisible(transform.position) || GameManager.IsDemoScene || GameManager.IsCutscene)
            ) {
            if(shouldEnqueueMessage(e)) {
                messageQueue.Enqueue(e);
            }
        }
    }

    /// <summary>
    /// Override this to filter. removeMessages reapplies it on every sort, so a queued message can
    /// still be dropped later.
    /// </summary>
    protected virtual bool shouldEnqueueMessage(ShowMessageEvent e) {
        return true;
    }

    /// <summary>
    /// Loops for the object's lifetime and yields only when it starts nothing. messagePlaying is
    /// cleared only by the OnComplete callback, so the next message waits for the current one to
    /// finish.
    /// </summary>
    IEnumerator showMessageQueue() {
        while(true) {
            if(!messagePlaying && messageQueue.Count > 0) {
                sortMessages();
                // Sorting can remove every message.
                if(messageQueue.Count > 0) {
                    messagePlaying = true;
                    var m = messageQueue.Dequeue();
                    m.OnComplete = () => messagePlaying = false;
                    CharacterMessageUI message = createMessage();
                    message.ShowMessage(m);
                }
            } else {
                yield return null;
            }
        }
    }
    /// <summary>
    /// Runs only with two or more queued messages.
    /// </summary>
    protected virtual void sortMessages() {
        if(messageQueue.Count > 1) {
            List<ShowMessageEvent> temp = new List<ShowMessageEvent>(messageQueue);

            // remove certain messages
            temp = removeMessages(temp);

            // de-dupe low priority messages
            if(temp.Count > 2) {
                // Only when more than two messages remain.
                temp = deDupeMessages(temp, ShowMessageEvent.Type.Dialog);
            }

            // speed up multiple damage messages
            temp = speedUpMessages(temp, ShowMessageEvent.Type.Damage);

            // order
            temp = temp.OrderBy(m => (int)m.MessageType).ToList();

            // create new queue
            messageQueue = new Queue<ShowMessageEvent>(temp);
        }
    }

    protected List<ShowMessageEvent> removeMessages(List<ShowMessageEvent> temp) {
        if(temp.Count > 0) {
            List<ShowMessageEvent> toRemove = new List<ShowMessageEvent>();
            foreach(var m in temp) {
                if(!shouldEnqueueMessage(m)) {
                    toRemove.Add(m);
                }
            }

            foreach(var m in toRemove) {
                temp.Remove(m);
            }
        }
        return temp;
    }

    /// <summary>
    /// Every message of the type is removed and one picked at random is appended. For example,
    /// [Dialog A, Damage, Dialog B] becomes [Damage, A or B]. toDedupe is lazy, so it is copied
    /// into dupes before temp changes.
    /// </summary>
    protected List<ShowMessageEvent> deDupeMessages(List<ShowMessageEvent> temp, ShowMessageEvent.Type type) {
        var toDedupe = temp.Where(m => m.MessageType == type);
        if(temp.Count >= 2 && toDedupe.Count() > 0) {
            // remove
            List<ShowMessageEvent> dupes = new List<ShowMessageEvent>();
            foreach(var m in toDedupe) {
                dupes.Add(m);
            }

            foreach(var m in dupes) {
                temp.Remove(m);
            }
            // re-add one
            temp.Add(dupes.GetRandom());
        }
        return temp;
    }

    /// <summary>
    /// With at least num messages of the type, each one lasting 1 or more has its Time halved in
    /// place. For example, 1.5 and 0.8 become 0.75 and 0.8, and 4 becomes 2, then 1 on a later
    /// sort.
    /// </summary>
    protected List<ShowMessageEvent> speedUpMessages(List<ShowMessageEvent> temp, ShowMessageEvent.Type type, int num = 2) {
        var toFix = temp.Where(m => m.MessageType == type);
        if(toFix.Count() >= num) {
            foreach(var m in toFix) {
                if(m.Time >= 1f) {
                    m.Time /= 2f;
                }
            }
        }
        return temp;
    }

    #endregion

    /// <summary>
    /// Center and IsClipped are the IFogClipped members, and clipped is only changed from outside.
    /// </summary>
    public Vector3 Center {
        get {
            return transform.position;
        }
    }

    public bool IsClipped {
        get {
            return clipped;
        }
        set {
            clipped = value;
        }
    }

    #region Click Handling
    /// <summary>
    /// clicking stays true for 0.2 s to drop repeat clicks. If onClick deactivated the object, no
    /// coroutine can start, so the flag is cleared at once.
    /// </summary>
    public void UserClick() {
        if(!clipped) {
            if(!clicking && isClicked) {
                clicking = true;
                
                onClick();
                if(gameObject.activeSelf) { // wait for any scene transitions
                    StartCoroutine(EndClick());
                } else {
                    clicking = false;
                }
            }
        }
    }
    /// <summary>
    /// The hover starts once per entry. The string-based stop and start keep a single exitHover
    /// running.
    /// </summary>
    public void UserHover() {
        if(!clipped) {
            if(!isSelected && !hovering && isHovering) {
                hovering = true;
                
                onStartHover();
                StopCoroutine("exitHover");
                StartCoroutine("exitHover");
            }
        }
    }

    /// <summary>
    /// Polls every 0.1 s until the pointer leaves or a click begins, because isHovering is false
    /// while clicked. The hover then ends unless the object became selected meanwhile.
    /// </summary>
    IEnumerator exitHover() {
        while(isHovering) {
            yield return new WaitForSeconds(0.1f);
        }

        if(!isSelected && hovering && !isHovering) {
            onEndHover();
            hovering = false;
        }
    }

    protected virtual void onClick() { }
    protected virtual void onStartHover() {
        toggleOutline(true);
    }
    protected virtual void onEndHover() {
        toggleOutline(false);
    }

    protected virtual void select() {
        isSelected = true;
        toggleOutline(true);
        SoundManager.PlayClip(SoundEffects.Type.EntityClick);
    }
    protected virtual void deselect() {
        isSelected = false;
        toggleOutline(false);
        hideAll();
    }

    /// <summary>
    /// The first message creates the UI parent, and each message gets its own instance there.
    /// </summary>
    CharacterMessageUI createMessage() {
        GameObject message = Instantiate(messagePrefab);
        message.transform.SetParent(uiParent, false);
        return message.GetComponent<CharacterMessageUI>();
    }
    #endregion

    
    IEnumerator EndClick(float delay = 0.2f) {
        yield return new WaitForSeconds(delay);
        clicking = false;
    }


    #region Selection Circles, Outlines, and Buttons

    Animator selectionCircleAnim;

    /// <summary>
    /// The circle color comes from getColor. The outline shows even without a circle prefab.
    /// </summary>
    protected virtual void showSelectionCircle(SelectType type) {
        if(selectionCircle != null) {
            selectionCircle.SetActive(true);
            selectionCircleSR.color = getColor();
            selectionCircleActive = isSelectionCircleActive();
        }
        
        toggleOutline(true);
    }

    protected virtual void hideSelectionCircle() {
        selectionCircle.SetActive(false);
        toggleOutline(false);
    }

    /// <summary>
    /// Bounds are in world units, so extents of 0.5 give a width of 1.
    /// </summary>
    void initOutline() {
        if(sr != null && sr.sprite != null) {
            MaterialPropertyBlock mpb = new MaterialPropertyBlock();
            sr.GetPropertyBlock(mpb);
            mpb.SetFloat("_SpriteWidth", sr.bounds.extents.x * 2);
            mpb.SetFloat("_SpriteHeight", sr.bounds.extents.y * 2);
            mpb.SetFloat("_SpritePPU", sr.sprite.pixelsPerUnit);
            mpb.SetColor("_OutlineColor", getColor());
            sr.SetPropertyBlock(mpb);
        }
    }

    /// <summary>
    /// The existing block is read first so the size values from initOutline persist. The color is
    /// always Orange. While clipped nothing changes, so the outline keeps its last state.
    /// </summary>
    protected void toggleOutline(bool show) {
        if(sr != null && !clipped) {
            MaterialPropertyBlock mpb = new MaterialPropertyBlock();
            sr.GetPropertyBlock(mpb);
            mpb.SetFloat("_Outline", show ? 1.0f : 0.0f);
            mpb.SetColor("_OutlineColor", GameColors.Orange);
            sr.SetPropertyBlock(mpb);
        }
    }

    protected void hide() {
        if(contextUI != null) {
            contextUI.Hide();
        }
    }

    /// <summary>
    /// Hides the circle and outline, then the context UI.
    /// </summary>
    protected void hideAll() {
        hideSelectionCircle();
        hide();
    }

    /// <summary>
    /// Write-only, and it does nothing when the circle has no Animator.
    /// </summary>
    protected bool selectionCircleActive {
        set {
            if(selectionCircleAnim) {
                selectionCircleAnim.SetBool("active", value);
            }
        }
    }

    protected virtual bool isSelectionCircleActive() {
        return true;
    }
    
    protected virtual Color getColor() {
        return GameColors.Orange;
    }

    #endregion

}
