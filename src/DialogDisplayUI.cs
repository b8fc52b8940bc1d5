/*
 * Runs a speaker's dialog tree as a modal conversation: it shows each line, builds option buttons
 * and carries out the actions attached to lines and options. StartDialogEvent starts a coroutine
 * that waits for a battle attacker, then begins at a tag. Choosing an option either moves to the
 * next line by the option's id or ends the dialog through EndDialogEvent, which ends up in
 * finishConversation. The static Open flag serializes conversations: a start request that arrives
 * while one is open is chained onto onComplete and replayed after finishConversation. The view's
 * UIPanel is pushed and removed on InputConsolidated so controller focus follows whether the line
 * is waiting for a choice.
 */
using I2.Loc;
using System;
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine;

public class DialogDisplayUI : ItemGrid
{
    /// <summary>
    /// Static, so it is shared by all instances and read from outside; set during the startup wait
    /// as well as while the modal is shown.
    /// </summary>
    public static bool Open;

    [SerializeField]
    private ButtonUI closeButton;
    [SerializeField]
    private GameObject skipTutorialButton;
    [SerializeField]
    private GameObject modal;
    [SerializeField]
    private RectTransform conversation;
    [SerializeField]
    private GameObject defaultButtonPrefab;
    [SerializeField]
    private GameObject avatar;
    [SerializeField]
    private TextMeshProUGUI conversationLine;
    [SerializeField]
    private ButtonUI defaultButton;
    [SerializeField]
    private GameObject block;

    private UIPanel panel;

    /// <summary>
    /// Holds the grid's original item prefab, because showLine swaps gridItemPrefab to
    /// defaultButtonPrefab for single-default lines and must swap it back.
    /// </summary>
    private GameObject buttonPrefab;

    private Dialog.DialogTree dialog
    {
        get { return speaker.Dialog; }
    }
    private IEntity speaker;

    /// <summary>
    /// Callbacks run once by finishConversation: queued dialog starts and the Launch action's
    /// mission launch.
    /// </summary>
    private Action onComplete;
    private Dialog.DialogLine currentLine;
    private string currentTag;

    private Vector2 originalPosition;
    /// <summary>
    /// True when the shown line has no option buttons, so the panel is left off the input stack.
    /// </summary>
    private bool isWaiting;
    /// <summary>
    /// Taken from the start event's IsSkippable; it controls both the close button's visibility and
    /// whether clicking close does anything.
    /// </summary>
    private bool canClose = true;

    private bool isRunning(string tag)
    {
        return tag == this.currentTag;
    }
    protected override void Awake()
    {
        base.Awake();
        panel = UIUtils.GetOrAddComponent<UIPanel>(gameObject);

        // Saved so OnDisable can put the conversation box back where it started.
        originalPosition = conversation.anchoredPosition;
        buttonPrefab = gridItemPrefab;
        if (closeButton)
        {
            closeButton.OnClick = onClickClose;
        }
        modal.SetActive(false);
        if (skipTutorialButton)
        {
            skipTutorialButton.SetActive(false);
        }
    }
    private void OnEnable()
    {
        GameEvents.Events.instance.AddListener<GameEvents.StartDialogEvent>(onStartDialog);
        GameEvents.Events.instance.AddListener<GameEvents.DialogAdvanceEvent>(onDialogAdavance);
        GameEvents.Events.instance.AddListener<GameEvents.EndDialogEvent>(onEndDialog);
    }
    private void OnDisable()
    {
        Open = false;
        conversation.anchoredPosition = originalPosition;
        GameEvents.Events.instance.RemoveListener<GameEvents.StartDialogEvent>(onStartDialog);
        GameEvents.Events.instance.RemoveListener<GameEvents.DialogAdvanceEvent>(onDialogAdavance);
        GameEvents.Events.instance.RemoveListener<GameEvents.EndDialogEvent>(onEndDialog);
    }
    private void Update()
    {
        // The Advance input acts as a shortcut for the default option; OnClick is null unless the
        // current line has a single default option.
        if (!GameManager .IsPaused && InputConsolidated.IsButtonDown("Advance", InputConsolidated.InputLayer.Game, false) && defaultButton.OnClick != null)
        {
            defaultButton.OnClick();
        }
       
        // Puts this panel back when a panel named like the minimap has taken the top of the input
        // stack while a choice is still pending.
        if (!isWaiting && modal != null && modal.activeSelf && panel != InputConsolidated.CurrentPanel && InputConsolidated.CurrentPanel.gameObject.name.Contains("Minimap"))
        {
            InputConsolidated.AddPanel(panel);
        }
       


        // Removes this panel from the input stack if it is still current after the modal has
        // closed.
        if (modal != null && !modal.activeSelf && InputConsolidated.CurrentPanel == panel)
        {
            InputConsolidated.RemovePanel(panel);
        }
    }
    private void onCancel(UIPanel p)
    {
        if (panel == p)
        {
            InputConsolidated.AddPanel(panel);
        }
    }
    private void onStartDialog(GameEvents.StartDialogEvent e)
    {
        // A second start while one is open is deferred: the same event is replayed after the
        // current conversation finishes.
        if (Open)
        {
            onComplete += () =>
            {
                onStartDialog(e);
            };
        }
        else
        {
            canClose = e.IsSkippable;
            speaker = e.Speaker;
            StartCoroutine(startDialog(e.Tag));
            if (skipTutorialButton)
            {
                skipTutorialButton.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Open is held true during the wait so further start events queue, then cleared just before
    /// startConversation, which requires it to be false.
    /// </summary>
    private IEnumerator startDialog(string tag)
    {
        Open = true;
        while (BattleManager.CurrentAttacker == null)
        {
            yield return null;
        }
        // After an attacker exists, waits one more second before the conversation appears.
        yield return new WaitForSeconds(1);
        Open = false;
        startConversation(tag);
    }
    private void onDialogAdavance(GameEvents.DialogAdvanceEvent e)
    {
        Debug.Log("advance dialog");
        showNextLine();
    }
    private void onEndDialog(GameEvents.EndDialogEvent e)
    {
        finishConversation();
    }
    private void onClickClose()
    {
        // Skippable dialogs only; the confirmation's OK raises EndDialogEvent, which closes the
        // conversation through onEndDialog.
        if (canClose)
        {
            GameEvents.Events.instance.Raise(new GameEvents.OpenConfirmEvent
            {
                Message = ScriptLocalization.code_end_tutorial_confirm,
                OKButton = ScriptLocalization.code_end,
                CancelButton = ScriptLocalization.code_continue,
                Action = obj =>
                {
                    if (obj)
                    {
                        GameEvents.Events.instance.Raise(new GameEvents.EndDialogEvent { Speaker = speaker });
                    }
                }
            });
        }
    }
    /// <summary>
    /// An empty tag skips both the tag event and the branch check and starts from the tree's
    /// default position.
    /// </summary>
    private void startConversation(string refTag = "")
    {
        Debug.Log("start conversation with " + refTag);
        if (!Open)
        {
            if (!string.IsNullOrEmpty(refTag))
            {
                // The tag is announced before the branch check, so it is recorded even when no
                // branch exists for it.
                GameEvents.Events.instance.Raise(new GameEvents.AddDialogTagEvent { Tag = refTag });
            }
            if (!string.IsNullOrEmpty(refTag) && !dialog.HasBranch(refTag))
            {
                Debug.LogError("no dialog for for tag " + refTag);
                return;
            }
            currentTag = refTag;
            Open = true;
            modal.SetActive(true);
            // The avatar receives the speaker through SendMessage and shows it.
            if (avatar && this.speaker != null)
            {
                avatar.SendMessage("SetEntity", this.speaker);
            }
            if (closeButton)
            {
                closeButton.gameObject.SetActive(canClose);
            }
            conversationLine.text = "";
            clearGrid();
            showNextLine(refTag);
        }
    }
    /// <summary>
    /// A null line from the tree means the conversation is over, and this is reported as an
    /// EndDialogEvent, not handled here.
    /// </summary>
    private void showNextLine(string tag = null)
    {
         
        Dialog.DialogLine dialogLine = dialog.GetNextLine(tag);
        if (dialogLine != null)
        {
            showLine(dialogLine);
        }
        else
        {
            GameEvents.Events.instance.Raise(new GameEvents.EndDialogEvent { Speaker = speaker });
        }
    }
    private void showLine(Dialog.DialogLine line)
    {
        // The alternate text is used only while a controller is in use and the line has one, for
        // example a prompt that names controller buttons.
        if (InputConsolidated.IsControllerInUse && !string.IsNullOrEmpty(line.Alt))
        {
            conversationLine.text = line.Alt;
        }
        else
        {
            conversationLine.text = line.Line;
        }

        clearGrid();
        // Cleared so the Advance key does nothing on lines that do not set up a default option
        // below.
        defaultButton.OnClick = null;
        // Wait lines get no buttons at all; they stay until something raises DialogAdvanceEvent.
        if (!line.Wait)
        {
            // A line with exactly one option marked Default is shown as a single styled button,
            // and both it and the Advance key choose that option; no option text is written to it.
            if (defaultButton && line.DisplayOptions.Length == 1 && line.DisplayOptions[0].Default)
            {
                defaultButton.OnClick = () =>
                {
                    if (!GameManager.IsPaused)
                    {
                        chooseOption(line.DisplayOptions[0]);
                    }
                };
                if (defaultButtonPrefab)
                {
                    gridItemPrefab = defaultButtonPrefab;
                }
                GameObject gameObject = addToGrid();
                gameObject.GetComponentInChildren<ButtonUI>().OnClick = () =>
                {
                    if (!GameManager.IsPaused)
                    {
                        chooseOption(line.DisplayOptions[0]);
                    }
                };
            }
            else
            {
                gridItemPrefab = buttonPrefab;
                foreach (Dialog.DialogOption option in line.DisplayOptions)
                {
                    GameObject gameObject = addToGrid();
                    gameObject.GetComponentInChildren<TextMeshProUGUI>().text = option.Text;
                    ButtonUI componentInChildren = gameObject.GetComponentInChildren<ButtonUI>();
                    // Each button's handler captures its own option.
                    Dialog.DialogOption thisOption = option;
                    componentInChildren.OnClick = () =>
                    {
                        chooseOption(thisOption);
                    };
                }
            }
        }
        // With buttons present, this panel is pushed and the first button selected; with none, the
        // panel is removed and isWaiting lets Update stop reclaiming focus.
        if (parent && parent.childCount > 0)
        {
            isWaiting = false;
            InputConsolidated.AddPanel(panel);
            panel.Select(parent.GetChild(0).gameObject);
        }
        else
        {
            isWaiting = true;
            InputConsolidated.RemovePanel(panel);
        }

       
        if (block)
        {
            block.SetActive(line.Block);
        }
        // The line's own action runs after its buttons are built, so a Highlight on a waiting line
        // is raised once the buttons are in place.
        processAction(line);
    }
    
    private void chooseOption(Dialog.DialogOption option)
    {
        // An option's Add tag is announced before its action runs.
        if (!string.IsNullOrEmpty(option.Add))
        {
            GameEvents.Events.instance.Raise(new GameEvents.AddDialogTagEvent { Tag = option.Add });
        }
        processAction(option);
    }
    private void processAction(Dialog.DialogLine line)
    {
        Dialog.DialogAction dialogAction = Dialog.DialogUtils.ParseAction(line.Action);
        // Highlight is handled only for lines, and it passes the line's Wait flag so the listener
        // knows whether the dialog is paused on it.
        if (dialogAction == Dialog.DialogAction.Highlight)
        {
            GameEvents.Events.instance.Raise(new GameEvents.DialogHighlightEvent
            {
                Object = line.Object,
                Waiting = line.Wait
            });
        }
        else if(!string.IsNullOrEmpty(line.Action))
        {
            // Other line actions go through the shared switch without an option, so they never
            // advance or end the conversation by themselves.
            processAction(dialogAction);
        }
    }
    private void processAction(Dialog.DialogOption option)
    {
        // An option with no action simply continues to the line keyed by its id.
        if (!string.IsNullOrEmpty(option.Action))
        {
             
            processAction(Dialog.DialogUtils.ParseAction(option.Action), option);
        }
        else
        {
            showNextLine(option.Id);
        }
    }
    /// <summary>
    /// Runs one action; for an option, a closing action then raises EndDialogEvent and any other
    /// action continues to the option's next line. Actions not listed in the switch fall through
    /// with shouldClose false.
    /// </summary>
    private void processAction(Dialog.DialogAction action, Dialog.DialogOption option = null)
    {
        bool shouldClose = false;
        switch (action)
        {
            case Dialog.DialogAction.Alarm:
                SoundManager.PlayClipLoop(SoundGameEffects.Type.Alarm, 10);
                break;
            case Dialog.DialogAction.Startup:
                GameEvents.Events.instance.Raise(new GameEvents.SceneStartEvent());
                break;
            case Dialog.DialogAction.Tutorial:
                GameEvents.Events.instance.Raise(new GameEvents.SceneStartEvent());
                shouldClose = true;
                break;
            case Dialog.DialogAction.Launch:
                // Deferred to onComplete so the mission launches only after finishConversation has
                // hidden the dialog.
                onComplete += () =>
                {
                    GameEvents.Events.instance.Raise(new GameEvents.LaunchMissionEvent());
                };
                shouldClose = true;
                break;
            case Dialog.DialogAction.Selectitem:
                // Opens the first team member, and when the inventory is not empty, the equipment
                // chooser for the type of its first item; with no team member nothing is shown.
                Character firstCharacter = GameState.Team.FirstOrDefault();
                IEquipment firstEquipment = GameState.instance.Inventory.FirstOrDefault();
                if (firstCharacter != null)
                {
                    GameEvents.Events.instance.Raise(new GameEvents.ShowCharacterEvent { Character = firstCharacter });
                    if (firstEquipment != null)
                    {
                        GameEvents.Events.instance.Raise(new GameEvents.ShowEquipmentChooserEvent { Character = firstCharacter, Type = firstEquipment.Type });
                    }
                }
                break; 
            case Dialog.DialogAction.Help:
                GameEvents.Events.instance.Raise(new GameEvents.ShowMenuEvent { Screen = MainMenu.Screen.Controls });
                shouldClose = true;
                break;
            case Dialog.DialogAction.Close:
                shouldClose = true;
                break;
            case Dialog.DialogAction.Join:
                // Only a speaker that is a Character can join; any other speaker just ends the
                // dialog.
                if (this.speaker is Character)
                {
                    GameEvents.Events.instance.Raise(new GameEvents.AddCompanionEvent { Character = ((Character)this.speaker) });
                }
                shouldClose = true;
                break;
            case Dialog.DialogAction.Reject:
                shouldClose = true;
                break; 
            case Dialog.DialogAction.Merchant:
                shouldClose = true;
                GameEvents.Events.instance.Raise(new GameEvents.ShowMerchantEvent { Mission = GameState.CurrentMission});
                break;
        }
        if (option != null)
        {
            if (shouldClose)
            {
                GameEvents.Events.instance.Raise(new GameEvents.EndDialogEvent { Speaker = speaker});
            }
            else
            {
                showNextLine(option.Id);
            }
        }
    }
    private void finishConversation()
    {
        conversationLine.text = "";
        clearGrid();
        modal.SetActive(false);
        Open = false;
        GameEvents.Events.instance.Raise(new GameEvents.LockCameraEvent { Locked = false });
        // Queued callbacks run after Open is cleared, so a replayed start event passes the Open
        // check instead of queuing again.
        if (onComplete != null)
        {
            onComplete();
            onComplete = null;
        }
        InputConsolidated.RemovePanel(panel);
    }
}
