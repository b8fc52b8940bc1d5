/*
 * Runs a follow mode for the player team in battle, in which team members follow a chosen leader
 * through AIUtil. The lasting settings (the enabled flag, the leader and the offensive
 * positioning) are kept in GameState. IsFollowMode records whether following is applied to the
 * team right now. The event handlers registered in OnEnable change those settings and then call
 * refreshActivated. That method works out IsFollowMode again and switches the team on or off when
 * the value changes or when the call is forced. Most changes also raise FollowModeUpdatedEvent so
 * that others are told.
 */
using AI;
using System.Linq;
using UnityEngine;
using GameEvents;

public class FollowManager : MonoBehaviour
{
    /// <summary>
    /// Set to true by AllJoinedBattleEvent. Until then, alert-level and participant events return
    /// without refreshing.
    /// </summary>
    bool initialized = false;

    public enum Positioning { Defensive, Offensive }
    public enum State { Off, On, Paused }

    public static Positioning CurrentPositioning
    {
        get => GameState.FollowModeOffensive ? Positioning.Offensive : Positioning.Defensive;
        set => GameState.FollowModeOffensive = value == Positioning.Offensive;
    }

    /// <summary>
    /// On needs following applied and a leader present. Paused means the feature is enabled but not
    /// applied, for example when the alert level is above Low. Otherwise the state is Off.
    /// </summary>
    public static State CurrentState => IsFollowMode && GameState.FollowLeader != null ? State.On : Enabled ? State.Paused : State.Off;

    public static bool Enabled
    {
        get => GameState.FollowModeEnabled;
        private set => GameState.FollowModeEnabled = value;
    }

    /// <summary>
    /// True while follow mode is On and the current attacker is not the leader, that is, during a
    /// follower's turn.
    /// </summary>
    public static bool IsCursorLocked => BattleManager.CurrentAttacker != GameState.FollowLeader && CurrentState == State.On;

    /// <summary>
    /// Holds the result of the last refreshActivated evaluation, so the next call can tell whether
    /// it changed.
    /// </summary>
    static bool IsFollowMode { get; set; } = false;

    /// <summary>
    /// Example: with one player-team member in battle, Count() is 1 and follow mode is reported as
    /// disabled.
    /// </summary>
    public static bool IsDisabled =>
        (GameState.CurrentMission?.IsTutorial ?? false) || BattleManager.GetTeamInBattle("Player").Count() == 1;

    /// <summary>
    /// OnDisable removes the same twelve listeners that are added here.
    /// </summary>
    void OnEnable()
    {
        Events.instance.AddListener<AlertLevelChangedEvent>(onAlertLevelChanged);
        Events.instance.AddListener<SetFollowLeaderEvent>(onSetFollowLeader);
        Events.instance.AddListener<AllJoinedBattleEvent>(onStartBattle);
        Events.instance.AddListener<DeathEvent>(onDeath);
        Events.instance.AddListener<UpdatedParticipantsEvent>(onUpdatedParticipants);
        Events.instance.AddListener<SetFollowModeEnabledEvent>(onSetFollowModeEnabled);
        Events.instance.AddListener<RemoveFromBattleEvent>(onRemoveFromBattle);
        Events.instance.AddListener<HideMenuEvent>(onHideMenuEvent);
        Events.instance.AddListener<SyncFollowModeEvent>(onSyncFollowMode);
        Events.instance.AddListener<EnemyVisibleEvent>(onEnemyVisible);
        Events.instance.AddListener<EnemyHiddenEvent>(onEnemyHidden);
        Events.instance.AddListener<EndTurnEvent>(onEndTurn);
    }

    void OnDisable()
    {
        Events.instance.RemoveListener<AlertLevelChangedEvent>(onAlertLevelChanged);
        Events.instance.RemoveListener<SetFollowLeaderEvent>(onSetFollowLeader);
        Events.instance.RemoveListener<AllJoinedBattleEvent>(onStartBattle);
        Events.instance.RemoveListener<DeathEvent>(onDeath);
        Events.instance.RemoveListener<UpdatedParticipantsEvent>(onUpdatedParticipants);
        Events.instance.RemoveListener<SetFollowModeEnabledEvent>(onSetFollowModeEnabled);
        Events.instance.RemoveListener<RemoveFromBattleEvent>(onRemoveFromBattle);
        Events.instance.RemoveListener<HideMenuEvent>(onHideMenuEvent);
        Events.instance.RemoveListener<SyncFollowModeEvent>(onSyncFollowMode);
        Events.instance.RemoveListener<EnemyVisibleEvent>(onEnemyVisible);
        Events.instance.RemoveListener<EnemyHiddenEvent>(onEnemyHidden);
        Events.instance.RemoveListener<EndTurnEvent>(onEndTurn);
    }

    void onEnemyVisible(EnemyVisibleEvent e)
    {
        refreshActivated();
    }

    void onEnemyHidden(EnemyHiddenEvent e)
    {
        refreshActivated();
    }

    void onEndTurn(EndTurnEvent e)
    {
        // Only the leader's end of turn triggers a refresh, and only while the feature is enabled.
        if (GameState.FollowModeEnabled && GameState.FollowLeader == e.Character)
        {
            refreshActivated();
        }            
    }

    void onSyncFollowMode(SyncFollowModeEvent e)
    {
        refreshActivated(true);
    }

    void onHideMenuEvent(HideMenuEvent e)
    {
        // Closing the menu confirms the current leader. With no leader, or with the feature off,
        // it raises the event that disables the feature.
        if (GameState.FollowModeEnabled && GameState.FollowLeader != null)
        {
            Events.instance.Raise(new ChooseFollowLeaderEvent { Leader = GameState.FollowLeader });
        }
        else
        {
            Events.instance.Raise(new SetFollowModeEnabledEvent { Enabled = false });
        }   
    }

    void onStartBattle(AllJoinedBattleEvent e)
    {
        // The forced refresh applies the follow state to the team even when IsFollowMode has not
        // changed.
        initialized = true;
        refreshActivated(true);
    }

    void onAlertLevelChanged(AlertLevelChangedEvent e)
    {
        if (!initialized) { return; }
        refreshActivated();
        Events.instance.Raise(new FollowModeUpdatedEvent());
    }

    void onUpdatedParticipants(UpdatedParticipantsEvent e)
    {
        if (!initialized) { return; }
        refreshActivated(true);
    }

    void onRemoveFromBattle(RemoveFromBattleEvent e)
    {
        // Clearing the leader also clears FollowModeEnabled, so the refresh that follows switches
        // every member off.
        if(e.Character == GameState.FollowLeader)
        {
            setNoFollowers();
            refreshActivated();
        }

        Events.instance.Raise(new FollowModeUpdatedEvent());
    }

    void onDeath(DeathEvent e)
    {
        if (e.Character == GameState.FollowLeader) 
        { 
            setNoFollowers(); 
        }

        // When a player character dies with the feature on and any team member carries a revive
        // item, follow mode is turned off and a tutorial box is shown. The refresh below runs in
        // every case.
        if (e.Character.IsPlayerCharacter && GameState.FollowModeEnabled)
        {
            if (GameState.Team.Any(c => c.Inventory.Any(i => i.Special == UsableSpecial.Revive33 || i.Special == UsableSpecial.Revive33)))
            {
                GameState.FollowModeEnabled = false;
                Events.instance.Raise(new ShowTutorialBoxEvent { Key = "FollowModeDeath" });
            }
        }

        refreshActivated();
    }

    void onSetFollowLeader(SetFollowLeaderEvent e)
    {
        if (e.Leader != null)
        {
            setFollowing(e.Leader);
            refreshActivated(true);
        }
        else
        {
            setNoFollowers();
            refreshActivated(true);
        }
    }

    /// <summary>
    /// Stores the leader and announces it but does not apply following; callers refresh afterwards.
    /// </summary>
    void setFollowing (Character leader)
    {
        if(leader == null)
        {
            Debug.LogWarning("Tried to activate following with no leader.");
            return;
        }
        GameState.FollowLeader = leader;
        Events.instance.Raise(new FollowModeUpdatedEvent());
    }

    void setNoFollowers()
    {
        GameState.FollowLeader = null;
        GameState.FollowModeEnabled = false;
        Events.instance.Raise(new FollowModeUpdatedEvent());
    }

    /// <summary>
    /// Each team member other than the leader is switched to follow it, and the leader itself is
    /// switched off following.
    /// </summary>
    void activateFollowing(Character leader)
    {
        if (leader == null)
        {
            Debug.LogWarning("Tried to activate following with no leader.");
        }

        var team = BattleManager.GetTeamInBattle("Player");
        foreach (var member in team)
        {
            if (member != leader)
            {
                AIUtil.SwitchOnFollow(member, leader);
            }

            AIUtil.SwitchOffFollow(leader);
        }
    }

    void deactivateFollowing()
    {
        foreach (var member in BattleManager.GetTeamInBattle("Player"))
        {
            AIUtil.SwitchOffFollow(member);
        }
    }

    /// <summary>
    /// Example: feature enabled, alert Low, no enemies in sight gives IsFollowMode true; if it was
    /// false before, the team is switched on. When an enemy comes into sight the value turns false
    /// and deactivateFollowing runs. Without force, an unchanged value skips reapplying.
    /// </summary>
    void refreshActivated(bool force = false)
    {
        var team = BattleManager.GetTeamInBattle("Player");
        var was = IsFollowMode;
        IsFollowMode = (
            BattleManager.AlertLevel == AlertLevel.Low &&
            !ArenaManager.EnemiesInSight("Player") &&
            GameState.FollowModeEnabled
            ) ;
        if (force || was != IsFollowMode)
        {
            var leader = GameState.FollowLeader;
            // Following is applied only when there is a leader; otherwise every member is switched
            // off.
            if (leader != null && IsFollowMode)
            {
                activateFollowing(leader);
            }
            else
            {
                deactivateFollowing();
            }
            Events.instance.Raise(new FollowModeUpdatedEvent());
        }
    }

    void onSetFollowModeEnabled(SetFollowModeEnabledEvent e)
    {
        GameState.FollowModeEnabled = e.Enabled;
        // Enabling with no leader makes the current attacker the leader. setFollowing logs a
        // warning and leaves the leader unset when that attacker is null.
        if (e.Enabled && GameState.FollowLeader == null)
        {
            setFollowing(BattleManager.CurrentAttacker);
        }
        refreshActivated();
        Events.instance.Raise(new FollowModeUpdatedEvent());
    }
}
