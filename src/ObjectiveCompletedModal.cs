/*
 * A modal that reports how an objective ended: aborted, failed or any other status, which counts
 * as success. It opens from an ObjectiveShowModalEvent, or from GameState.CompletedObjective at
 * Start and on computer startup. The modalVisible check keeps one objective on screen at a time.
 * Closing switches the panel screen to Objectives and raises ObjectiveShownEvent for the objective
 * that was shown.
 */
using UnityEngine;

public class ObjectiveCompletedModal : Modal
{
    [SerializeField]
    private GameObject failed;
    [SerializeField]
    private GameObject aborted;
    [SerializeField]
    private GameObject success;
    [SerializeField]
    private ButtonUI closeButton;

    /// <summary>
    /// The objective currently on screen, kept so closing can report it in ObjectiveShownEvent.
    /// </summary>
    private Objective objective;
    protected override void Awake()
    {
        base.Awake();
        if (closeButton)
        {
            closeButton.OnClick = onClickClose;
        }
        // Starts hidden; showObjective sets this to true.
        modalVisible = false;
    }
    protected override void OnEnable()
    {
        // Listeners are added before the base enable.
        GameEvents.Events.instance.AddListener<GameEvents.ObjectiveShowModalEvent>(onObjectiveCompleted);
        GameEvents.Events.instance.AddListener<GameEvents.StartUpComputerEvent>(onStartComputer);
        base.OnEnable();
    }
    protected override void OnDisable()
    {
        GameEvents.Events.instance.RemoveListener<GameEvents.ObjectiveShowModalEvent>(onObjectiveCompleted);
        GameEvents.Events.instance.RemoveListener<GameEvents.StartUpComputerEvent>(onStartComputer);
        base.OnDisable();
    }

    private void Start()
    {
        // Covers an objective that was completed before this scene loaded.
        if (GameState.CompletedObjective != null && !modalVisible)
        {
            showObjective(GameState.CompletedObjective);
        }
    }
    private void Update()
    {
        if (modalVisible)
        {
            // Calls makeActive each frame while visible.
            makeActive();
        }
    }
    private void onClickClose()
    {
        // Switches the panel to the Objectives screen before hiding, then reports the objective as
        // shown.
        GameEvents.Events.instance.Raise(new GameEvents.ShowScreenEvent<PanelScreenManager.Screen> { Screen = PanelScreenManager.Screen.Objectives});
        modalVisible = false;
        GameEvents.Events.instance.Raise(new GameEvents.ObjectiveShownEvent{ Objective = this.objective });
    }

    private void onStartComputer(GameEvents.StartUpComputerEvent e)
    { 
        // Shows the stored completed objective when the computer starts up, unless a result is
        // already showing.
        if (GameState.CompletedObjective != null && !modalVisible)
        {
            showObjective(GameState.CompletedObjective);
        }
    }
    private void onObjectiveCompleted(GameEvents.ObjectiveShowModalEvent e)
    {
        // Events that arrive while a result is showing are dropped, not queued.
        if (e.Objective != null && !modalVisible)
        {
            showObjective(e.Objective); 
        }
    }
    private void hideAll()
    {
        if (failed)
        {
            failed.SetActive(false);
        }
        if (aborted)
        {
            aborted.SetActive(false);
        }
        if (success)
        {
            success.SetActive(false);
        }
    }
    /// <summary>
    /// Aborted maps to aborted, Failed to failed, and every other status to success.
    /// </summary>
    private GameObject getGameObject(Objective.Status status)
    {
        if (status == Objective.Status.Aborted)
        {
            return aborted;
        }
        else if (status == Objective.Status.Failed)
        {
            return failed;
        }
        else
        {
            return success;
        }
    }
    private void showObjective(Objective objective)
    {
        this.objective = objective;
        modalVisible = true;
        // All three variants are hidden first so only the matching one is visible.
        hideAll();
        GameObject gameObject = getGameObject(objective.ObjectiveStatus);
        if (gameObject != null)
        {
            gameObject.SetActive(true);
            // The shown variant receives the objective through SendMessage and fills in its
            // details.
            gameObject.SendMessage("SetObjective", objective);
        }
    }
}
