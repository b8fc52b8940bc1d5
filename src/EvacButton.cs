/*
 * Drives the mission exit button: it finds the scene's MissionManager at Start and becomes
 * interactable at each turn start only while the manager allows evacuation. A click aborts when
 * the manager allows that and otherwise leaves when allowed. When a player character dies outside
 * a tutorial and outside trap encounters, it asks for the abort-mission tutorial box anchored to
 * itself.
 */
using System.Linq;
using GameEvents;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class EvacButton : ActionButton
{
    [SerializeField] private Image evacIcon = null;

    private InteractionAsset interaction;
    private MissionManager mgr;
    private bool exitImmediateActive;

    /// <summary>
    /// The Unity object check makes these false when no manager was found or it has been destroyed.
    /// </summary>
    private bool canEvac => mgr && mgr.CanEvac;

    private bool canAbort => mgr && mgr.CanAbort;

    private bool canLeave => mgr && mgr.CanLeave;

    protected override void Start()
    {
        mgr = FindObjectOfType<MissionManager>();
        Selected = false;
        // The first interaction of type Evac supplies the button's icon.
        SetInteraction(AssetFinder.AllInteractions.Where(i => i.Type == Interaction.Evac).FirstOrDefault());
        base.Start();
        Animated = false;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        Events.instance.AddListener<StartTurnEvent>(onStartTurn);
        Events.instance.AddListener<SceneStartEvent>(onSceneStart);
        Events.instance.AddListener<MissionCompletedEvent>(onMissionCompleted);
        Events.instance.AddListener<DeathEvent>(onDeath);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        Events.instance.RemoveListener<StartTurnEvent>(onStartTurn);
        Events.instance.RemoveListener<SceneStartEvent>(onSceneStart);
        Events.instance.RemoveListener<MissionCompletedEvent>(onMissionCompleted);
        Events.instance.RemoveListener<DeathEvent>(onDeath);
    }

    private void onDeath(DeathEvent e)
    {
        if (e.Character.IsPlayerCharacter && GameState.CurrentMission != null && GameState.CurrentMission.EncounterOutcome != null && !GameState.CurrentMission.IsTutorial)
        {
            var outcome = GameState.CurrentMission.EncounterOutcome.Outcome;
            // Trap outcomes get no abort hint.
            if (outcome != MissionEncounter.Outcome.Trap)
            {
                Events.instance.Raise(new ShowTutorialBoxEvent() { Key = "AbortMission", RelativeToGO = gameObject });
            }
        }
    }

    private void onSceneStart(SceneStartEvent e)
    {
        Animated = false;
    }

    private void onStartTurn(StartTurnEvent e)
    {
        // Reevaluated only at turn start, so a change in CanEvac mid-turn shows up next turn.
        Interactable = canEvac;
    }

    private void onMissionCompleted(MissionCompletedEvent e)
    {
        if (exitImmediateActive)
        {
            Events.instance.Raise(new CloseModalEvent() { Modal = gameObject });
        }
    }

    public void SetCharacter(Character detail)
    {
    }

    public void SetInteraction(InteractionAsset asset)
    {
        interaction = asset;
        evacIcon.sprite = asset.Icon;
    }

    protected override void showHelpHover()
    {
        return;
    }

    protected override void onShowInteraction(ShowInteractionEvent e)
    {
        return;
    }

    protected override void onClick()
    {
        // Abort wins when both are allowed; with neither, the click does nothing.
        if (canAbort)
        {
            mgr.Abort();
        }
        else if (canLeave)
        {
            mgr.Leave();
        }
    }
}
