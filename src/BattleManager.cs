/*
 * Runs turn-based battles as a singleton that works through an Animator. Event handlers add,
 * remove, revive and kill characters and set the Animator's bool parameters, and each phase the
 * Animator enters comes back through EnterStateCallback. That callback starts the coroutines that
 * pick the next character, play queued post-turn attacks and heals, and hand the turn to a new
 * follow leader. The acting character sits in activePlayer after advanceQueue pops it off
 * battleQueue, while the others wait in battleQueue in turn order. Static members expose this
 * state to other code and return neutral values when no instance exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using System.Linq;

public class BattleManager : StateController<BattleManager.BattleMgrPhase>
{
    /// <summary>
    /// Dirty flag for the cached ParticipantsQueue list. Every code path that reorders battleQueue
    /// or changes activePlayer sets it, so the next read rebuilds the list.
    /// </summary>
    public static bool isParticipantsQueueChanged = true;
    static List<Character> _participantsQueue;

    public static bool CanAcceptInput
    {
        // Input is accepted only while the last phase entered is ActiveTurn, so it is off during
        // PostTurn and AdvanceTurn.
        get { return instance != null && instance.currentState == BattleMgrPhase.ActiveTurn; }
    }

    /// <summary>
    /// Only the active entry goes through this filter, so an active enemy is left out of
    /// ParticipantsQueue. The battleQueue entries are appended unfiltered by the caller.
    /// </summary>
    private static void addToQueue(Character character)
    {
        // ignore enemies
        if (character != null && character.IsPlayer)
        {
            _participantsQueue.Add(character);
        }
    }

    public static Character CurrentAttacker
    {
        get { return instance != null ? instance.activePlayer : null; }
    }

    public static Character NextAttacker
    {
        // Skips dead entries because onDeath removes a character from Participants but not from
        // battleQueue. The active character is not counted, since advanceQueue has already taken
        // it off the queue.
        get
        {
            if (instance != null)
            {
                if (instance.battleQueue.Count(c => !c.Dead) > 0)
                {
                    return instance.battleQueue.First(c => !c.Dead);
                }
            }

            return null;
        }
    }

    public static bool CanDefer
    {
        // Deferring needs both the current and the next living character to be player characters,
        // and the current one must not have spent any moves (Moves equals MovesLeft).
        get { return NextAttacker != null && CurrentAttacker != null && (CurrentAttacker.IsPlayerCharacter && NextAttacker.IsPlayerCharacter && CurrentAttacker.Moves == CurrentAttacker.MovesLeft); }
    }

    public static List<Character> ParticipantsQueue
    {
        // Reuses one list, which is cleared and refilled only when the flag is set. With no
        // instance the list is left empty and the flag stays set, so the next read tries again.
        // Callers share the returned list, so it changes under them on the next rebuild.
        get
        {
            if (isParticipantsQueueChanged)
            {
                if (_participantsQueue == null)
                {
                    _participantsQueue = new List<Character>(GameState.Team.Count + ArenaManager.Enemies.Count + ArenaManager.Turrets.Count + 1);
                }
                else
                {
                    _participantsQueue.Clear();
                }

                if (instance != null)
                {
                    // this is separated because the active player should be first
                    addToQueue(instance.activePlayer);
                    _participantsQueue.AddRange(instance.battleQueue);
                    isParticipantsQueueChanged = false;
                }
            }

            return _participantsQueue;
        }
    }

    public static List<Character> Participants
    {
        get
        {
            if (instance == null)
            {
                return new List<Character>();
            }

            return instance._participants;
        }
    }

    public static bool InBattle
    {
        // The phase is compared through int casts. The Animator's Ended parameter also counts, so
        // a battle whose Ended flag is set reports false here before the Animator leaves its
        // phase.
        get { return instance != null && (int)instance.currentState != (int)BattleMgrPhase.None && !instance.ended; }
    }

    public static bool IsTurn(Character character)
    {
        return CurrentAttacker != null && CurrentAttacker == character;
    }

    static bool _isGettingPlayerInput = false;

    public static bool IsGettingPlayerInput
    {
        get
        {
            return _isGettingPlayerInput;
        }
        set
        {
            // Raises PlayerInputUpdatedEvent on every assignment, even when the value does not
            // change.
            _isGettingPlayerInput = value;
            GameEvents.Events.instance.Raise(new GameEvents.PlayerInputUpdatedEvent { IsGettingInput = value });
        }
    }

    public static bool IsAllyTurn(string tag = "")
    {
        // An empty or null tag falls back to the Player tag, so IsAllyTurn() with no argument
        // checks for a player-side turn.
        if (string.IsNullOrEmpty(tag))
        {
            tag = "Player";
        }

        return CurrentAttacker != null && CurrentAttacker.Object != null && CurrentAttacker.Object.CompareTag(tag);
    }

    public static bool IsPlayerControlledTurn(string tag = "")
    {
        return IsAllyTurn(tag) && !CurrentAttacker.IsAI;
    }

    public static bool IsInBattle(IEntity entity)
    {
        if (entity is Character)
        {
            return IsInBattle((Character)entity);
        }

        return false;
    }

    public static bool IsInBattle(Character character)
    {
        // A character counts as in battle only if it is the current attacker or is still in
        // battleQueue. Being in Participants alone is not enough.
        return InBattle && (CurrentAttacker == character || (instance != null && instance.battleQueue.Contains(character)));
    }

    public static bool EnemiesInBattle()
    {
        return Participants.Where(c => (c.CompareTag("Turret") || c.CompareTag("Enemy")) && !c.Dead).Any();
    }

    public static AlertLevelAsset AlertAsset
    {
        // Returns null when no alert-level asset matches the current level.
        get { return AssetFinder.AllAlertLevels.Where(a => a.AlertLevel == AlertLevel).FirstOrDefault(); }
    }

    public static AlertLevel AlertLevel
    {
        get
        {
            // The level is High while any living participant is tagged Turret or Enemy, and Low
            // otherwise. There is no third value here.
            if (EnemiesInBattle())
            {
                return AlertLevel.High;
            }

            return AlertLevel.Low;
        }
    }


    private static bool asyncAttackInProgress = false;

    public static bool AsyncAttackInProgress
    {
        get
        {
            
            // A living participant whose attack is still running keeps this true no matter what
            // the stored flag holds. Dead participants are ignored.
            foreach (Character character in Participants)
            {
                if (character.AsyncAttacking && !character.Dead)
                {
                    return true;
                }
            }
            
            return asyncAttackInProgress;
        }
        set { asyncAttackInProgress = value; }
    }

    public static IEnumerable<Character> GetLive()
    {
        // Both filters also require the character's GameObject to be active, so inactive but
        // living characters are excluded.
        return Participants.Where(
            x =>
                x.Dead == false &&
                x.Object.activeSelf == true);
    }

    public static IEnumerable<Character> GetTeamInBattle(string teamTag)
    {
        return Participants.Where(
            x =>
                x.Dead == false &&
                x.Object.activeSelf == true &&
                x.Tag == teamTag);
    }

    #region state helpers

    /// <summary>
    /// These setters write Animator bool parameters through setBoolStateProperty, so each write
    /// takes effect only when that deferred callback runs.
    /// </summary>
    bool inProgress
    {
        set { setBoolStateProperty("InProgress", value); }
    }

    bool advance
    {
        get { return sm.GetBool("Advance"); }
        set { setBoolStateProperty("Advance", value); }
    }

    bool inTurn
    {
        // The getter reads the phase last entered, not the Animator parameter. After setting it to
        // false it still reads true until the Animator leaves ActiveTurn.
        get { return currentState == BattleMgrPhase.ActiveTurn; }
        set { setBoolStateProperty("InTurn", value); }
    }

    bool start
    {
        set
        {
            // started is updated at once, while the Animator parameter is set through the deferred
            // callback. Code that checks started can therefore see the new value before the state
            // machine reacts.
            started = value;
            setBoolStateProperty("Start", value);
        }
    }

    bool ended
    {
        get { return sm.GetBool("Ended"); }
        set { setBoolStateProperty("Ended", value); }
    }

    bool playerWon
    {
        set { setBoolStateProperty("PlayerWon", value); }
    }

    #endregion

    #region event gettters

    bool isDeferNextTriggered
    {
        // Polled every frame by Update to let the player push the current turn later in the queue.
        get { return ArenaInput.IsActionTriggered("Next Character"); }
    }

    bool isDeferPreviousTriggered
    {
        get { return ArenaInput.IsActionTriggered("Previous Character"); }
    }

    #endregion


    private static BattleManager instance;

    Animator sm;
    /// <summary>
    /// Last phase passed to EnterStateCallback, used by the phase checks above.
    /// </summary>
    BattleManager.BattleMgrPhase currentState;
    /// <summary>
    /// Turn order of the characters waiting to act. The sort methods replace the whole LinkedList,
    /// so nodes taken from an older list are no longer part of the queue.
    /// </summary>
    LinkedList<Character> battleQueue;
    Character activePlayer;
    bool started;
    /// <summary>
    /// Set by onDeferTurn and consumed, then reset to None, by advanceQueue or advanceToNewLeader.
    /// </summary>
    GameEvents.DeferTurnEvent.Defer defer;
    /// <summary>
    /// A leader picked during a low-alert player turn. When it is set, the next AdvanceTurn hands
    /// the turn straight to this character instead of popping the queue.
    /// </summary>
    Character newLeader;
    private List<Character> _participants;
    /// <summary>
    /// Attacks and heals registered during a turn, played in order by executePostTurns in the
    /// PostTurn phase.
    /// </summary>
    private Queue<PostTurnAction> postTurnActions;
    private bool isPostTurnExecuting;

    #region monobehaviour

    protected override void Awake()
    {
        // A second BattleManager destroys itself before creating any collections, so only the
        // first instance's state is ever used.
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
            return;
        }

        sm = GetComponent<Animator>();
        postTurnActions = new Queue<PostTurnAction>();
        battleQueue = new LinkedList<Character>();
        _participants = new List<Character>();
        base.Awake();
    }

    private string lastSeenTurn;

    void OnEnable()
    {
        // listen for characters joining battle
        GameEvents.Events.instance.AddListener<GameEvents.JoinBattleEvent>(onJoinBattle);
        GameEvents.Events.instance.AddListener<GameEvents.StartBattleEvent>(onStartBattle);
        GameEvents.Events.instance.AddListener<GameEvents.DeathEvent>(onDeath);
        GameEvents.Events.instance.AddListener<GameEvents.RegisterPostTurnEvent>(onRegisterPostTurnAttack);
        GameEvents.Events.instance.AddListener<GameEvents.DeferTurnEvent>(onDeferTurn);
        GameEvents.Events.instance.AddListener<GameEvents.EndTurnEvent>(onEndTurn);
        GameEvents.Events.instance.AddListener<GameEvents.TacticalCompletedEvent>(onTacticalCompleted);
        GameEvents.Events.instance.AddListener<GameEvents.ReviveEvent>(onRevive);
        GameEvents.Events.instance.AddListener<GameEvents.ChooseFollowLeaderEvent>(onChooseFollowLeader);
        GameEvents.Events.instance.AddListener<GameEvents.RemoveFromBattleEvent>(onRemoveFromBattle);
        GameEvents.Events.instance.AddListener<GameEvents.DispersalOverwatchCompleteEvent>(onDispersalOverwatchComplete);
    }

    void OnDisable()
    {
        GameEvents.Events.instance.RemoveListener<GameEvents.JoinBattleEvent>(onJoinBattle);
        GameEvents.Events.instance.RemoveListener<GameEvents.StartBattleEvent>(onStartBattle);
        GameEvents.Events.instance.RemoveListener<GameEvents.DeathEvent>(onDeath);
        GameEvents.Events.instance.RemoveListener<GameEvents.RegisterPostTurnEvent>(onRegisterPostTurnAttack);
        GameEvents.Events.instance.RemoveListener<GameEvents.DeferTurnEvent>(onDeferTurn);
        GameEvents.Events.instance.RemoveListener<GameEvents.EndTurnEvent>(onEndTurn);
        GameEvents.Events.instance.RemoveListener<GameEvents.TacticalCompletedEvent>(onTacticalCompleted);
        GameEvents.Events.instance.RemoveListener<GameEvents.ReviveEvent>(onRevive);
        GameEvents.Events.instance.RemoveListener<GameEvents.ChooseFollowLeaderEvent>(onChooseFollowLeader);
        GameEvents.Events.instance.RemoveListener<GameEvents.RemoveFromBattleEvent>(onRemoveFromBattle);
        GameEvents.Events.instance.RemoveListener<GameEvents.DispersalOverwatchCompleteEvent>(onDispersalOverwatchComplete);
        IsGettingPlayerInput = false;
    }

    void Update()
    {
        // Defer keys are ignored while a turn is being advanced or a dialog is open. If both keys
        // fire in the same frame, Previous wins.
        if (!isAdvancing && !DialogDisplayUI.Open)
        {
            if (isDeferNextTriggered || isDeferPreviousTriggered)
            {
                if (CurrentAttacker != null && CurrentAttacker.IsPlayerCharacter && CurrentAttacker.Moves == CurrentAttacker.MovesLeft && CanDefer)
                {
                    GameEvents.Events.instance.Raise(new GameEvents.DeferTurnEvent() { Character = CurrentAttacker, DeferType = isDeferPreviousTriggered ? GameEvents.DeferTurnEvent.Defer.Previous : GameEvents.DeferTurnEvent.Defer.Next });
                }
            }
        }
    }

    #endregion

    #region events

    void onDeferTurn(GameEvents.DeferTurnEvent e)
    {
        // Only the active character, with no moves spent and outside a turn advance, may defer.
        // The requested direction is stored for advanceQueue, and ending the turn is requested
        // through ChooseEndTurnEvent.
        if (!isAdvancing && e.Character == activePlayer && e.Character.Moves == e.Character.MovesLeft)
        {
            defer = e.DeferType;
            e.Character.IsDeferring = true;
            GameEvents.Events.instance.Raise(new GameEvents.ChooseEndTurnEvent { Character = e.Character });
        }
    }

    void setBoolStateProperty(string prop, bool value)
    {        
        if (sm != null)
        {
            // need to defer this because it can happen when this object is disabled (e.g. leave battle with defer), and that causes further updates to stop
            GameManager.RegisterUnPauseEvent(() => {
                // Checked again inside the callback because the object may have been deactivated
                // between registering the call and running it.
                if (sm != null && sm.gameObject.activeInHierarchy)
                {
                    sm.SetBool(prop, value);
                }
            });
        }
    }

    void onDispersalOverwatchComplete(GameEvents.DispersalOverwatchCompleteEvent e)
    {
        // end the turn of the character that dispersed
        if (e.Character != null)
        {
            endCharacterTurn(e.Character);
        }
    }

    void onRegisterPostTurnAttack(GameEvents.RegisterPostTurnEvent e)
    {
        // Each character normally keeps at most one queued post-turn action, and later
        // registrations for it are dropped.
        var previous = postTurnActions.FirstOrDefault(a => a.Character == e.Character);

        // A Revive registration ignores any action the character already has queued, so it is
        // always enqueued, as a second entry if needed.
        if (e.Type == GameEvents.Cinematic.Type.Revive)
        {
            if (previous != null)
            {
                previous = null;
            }
        }

        if (previous == null)
        {
            var type = PostTurnAction.PostTurnType.Attack;
            // A positive heal amount on the event makes this a heal. Any other value queues an
            // attack.
            if (e.HealAmount > 0)
            {
                type = PostTurnAction.PostTurnType.Heal;
            }

            UnityEngine.Debug.Log(string.Format("{0} wants to {1} {3} with {2}", e.Character.Name, type, e.Type.ToString(), e.HealAmount.ToString()));
            postTurnActions.Enqueue(new PostTurnAction
            {
                Character = e.Character,
                Target = e.Target,
                CinematicType = e.Type,
                Item = e.Item,
                Type = type,
                HealAmount = e.HealAmount
            });
        }
    }

    void onTacticalCompleted(GameEvents.TacticalCompletedEvent e)
    {
        // Both parameters go to the Animator; the ended getter then reads Ended back from it,
        // which stops advanceTurn and advanceToNewLeader early.
        playerWon = !e.Mission.Failed;
        ended = true;
    }

    void onChooseFollowLeader(GameEvents.ChooseFollowLeaderEvent e)
    {
        // At high alert the leader change is passed on at once and turn order is left alone.
        if (AlertLevel != AlertLevel.Low)
        {
            GameEvents.Events.instance.Raise(new GameEvents.SetFollowLeaderEvent { Leader = e.Leader });
        }
        else
        {
            // A player-tagged active character picking another leader stores that leader and ends
            // its own turn. The next AdvanceTurn then runs advanceToNewLeader. A second request is
            // ignored while newLeader is still pending.
            if (newLeader == null && activePlayer != null && activePlayer.CompareTag("Player") && e.Leader != null && e.Leader != activePlayer)
            {
                // if the user wants to be followed, end their turn
                newLeader = e.Leader;
                GameEvents.Events.instance.Raise(new GameEvents.ChooseEndTurnEvent { Character = activePlayer });
            }
            else if (e.Leader == activePlayer)
            {
                // the current leader 
                sortCharactersByFollow();
                GameEvents.Events.instance.Raise(new GameEvents.UpdatedParticipantsEvent());
                GameEvents.Events.instance.Raise(new GameEvents.SetFollowLeaderEvent { Leader = e.Leader });
            }

        }
    }

    void onJoinBattle(GameEvents.JoinBattleEvent e)
    {
        // Measured before the new characters are added. The join that brings in the first
        // non-player still triggers the full sort, and later joins are only appended.
        bool isEnemyInBattle = Participants.Any(p => !p.CompareTag("Player"));

        if (e.Character != null)
        {
            // single join
            addCharacterToBattle(e.Character);

            if (!isEnemyInBattle)
            {
                // do a full sort until the first enemy - then the sort remains in effect
                sortCharacters();
            }

            if (started)
            {
                GameEvents.Events.instance.Raise(new GameEvents.UpdatedParticipantsEvent());
            }
        }
        else if (e.Pod != null)
        {
            // spawning a bunch of robots - leave them in the pod
            foreach (Character r in e.Pod.OrderByDescending(z => StatCalculator.GetInitiative(z)))
            {
                addCharacterToBattle(r);
            }

            if (!isEnemyInBattle)
            {
                // do a full sort until the first enemy - then the sort remains in effect
                sortCharacters();
            }

            if (started)
            {
                GameEvents.Events.instance.Raise(new GameEvents.UpdatedParticipantsEvent());
            }
        }
        else
        {
            Debug.LogError("No character to add to battle");
        }
    }

    void onRemoveFromBattle(GameEvents.RemoveFromBattleEvent e)
    {
        if (e.Character != null)
        {
            removeFromBattle(e.Character);
        }
        else if (e.Pod != null)
        {
            foreach (Character r in e.Pod)
            {
                removeFromBattle(r);
            }
        }

        if (started)
        {
            GameEvents.Events.instance.Raise(new GameEvents.UpdatedParticipantsEvent());
        }
    }

    void addCharacterToBattle(Character character)
    {
        // Duplicates and the current active character are skipped. The state check below still
        // runs, so a join in the None phase always raises InProgress.
        if (activePlayer != character && Participants.Contains(character) == false)
        {
            Participants.Add(character);
            battleQueue.AddLast(character);
        }

        if ((int)currentState == (int)BattleMgrPhase.None)
        {
            inProgress = true;
        }
    }

    void removeFromBattle(Character character)
    {
        // Removing the active character clears activePlayer and ends the turn, but it stays in
        // Participants. Other characters leave both Participants and battleQueue.
        if (activePlayer == character)
        {
            activePlayer = null;
            inTurn = false;
        }
        else
        {
            if (Participants.Contains(character))
            {
                Participants.Remove(character);
                battleQueue.Remove(character);
            }
        }
    }

    void onStartBattle(GameEvents.StartBattleEvent e)
    {
        start = true;
    }

    #endregion

    #region states

    protected override bool ensureSingleStateCall
    {
        get { return false; }
    }

    public override void EnterStateCallback(BattleManager.BattleMgrPhase state, float length)
    {
        // Runs on each phase entry. ensureSingleStateCall returns false, and Started calls this
        // method directly for AdvanceTurn, so a phase can be entered again without the Animator.
        currentState = state;
        switch (state)
        {
            case BattleMgrPhase.Starting:
                playerWon = false;
                ended = false;
                GameEvents.Events.instance.Raise(new GameEvents.StartBattleEvent());
                break;
            case BattleMgrPhase.Started:
                // After a 2-second delay the AdvanceTurn work starts by hand. advanceTurn yields
                // at least one frame before calling advanceQueue, so sortCharactersPlayersFirst,
                // which runs right after StartCoroutine, orders the queue before the first
                // character is popped.
                DOVirtual.DelayedCall(2.0f, () =>
                {
                    EnterStateCallback(BattleMgrPhase.AdvanceTurn, 0);
                    sortCharactersPlayersFirst();
                }); // wait for animations
                break;
            case BattleMgrPhase.ActiveTurn:
                // If the follow leader is taking its turn and no non-player is waiting, follow
                // order is restored.
                if (GameState.FollowLeader == activePlayer)
                {
                    // reset to sort used if the order is reset
                    if (battleQueue.Any(c => !c.CompareTag("Player")) == false)
                    {
                        sortCharactersByFollow();
                    }
                }

                GameEvents.Events.instance.Raise(new GameEvents.StartTurnEvent { Character = activePlayer });
                // Clearing this re-enables the defer keys in Update and the defer handler, both of
                // which advanceQueue turned off.
                isAdvancing = false;
                break;
            case BattleMgrPhase.PostTurn:
                StartCoroutine(executePostTurns());
                break;
            case BattleMgrPhase.AdvanceTurn:
                if (newLeader != null)
                {
                    StartCoroutine(advanceToNewLeader());
                }
                else
                {
                    StartCoroutine(advanceTurn());
                }
                break;
            case BattleMgrPhase.BattleEnded:
                inProgress = false;
                break;
            case BattleMgrPhase.PlayerWon:
                inProgress = false;
                break;
            case BattleMgrPhase.None:
                // Clears the waiting order but not Participants or activePlayer.
                battleQueue.Clear();
                if (started)
                {
                    start = false;
                    GameEvents.Events.instance.Raise(new GameEvents.UpdatedParticipantsEvent());
                }

                break;
            case BattleMgrPhase.GameOver:
                break;
        }
    }

    IEnumerator executePostTurns()
    {
        // Only one run at a time. A second PostTurn entry while the loop is running returns at
        // once and does not set advance again.
        if (isPostTurnExecuting) yield break;
        isPostTurnExecuting = true;

        yield return null;
        while (postTurnActions.Count > 0)
        {
            var a = postTurnActions.Dequeue();

            // actions are discarded if attacker is gone
            if (a.Type == PostTurnAction.PostTurnType.Attack && a.Character.HasStatusEffect(CharacterStatus.Effect.Stunned))
            {
                yield return null;
            }
            else
            {
                switch (a.Type)
                {
                    case PostTurnAction.PostTurnType.Attack:
                        GameEvents.Events.instance.Raise(new GameEvents.PostTurnAttackEvent { Character = a.Character, Target = a.Target, Type = a.CinematicType });
                        break;
                    case PostTurnAction.PostTurnType.Heal:
                        GameEvents.Events.instance.Raise(new GameEvents.PostTurnHealEvent { Character = a.Character, Target = a.Target, Type = a.CinematicType, Heal = a.HealAmount });
                        break;
                    default:
                        Debug.LogError("post turn registered but something was wrong " + a.CinematicType);
                        break;
                }
                // timing is a problem. need to wait for the cinematics not cinematic state machine but the post turn cinematic stuff
                // becaus ethe attack state machine immediately goes back to enter state - so wouldnt be able to store attack
                yield return null;
                // After raising the event the loop waits one frame, then waits while any
                // asynchronous attack runs, then pauses 0.5 seconds, so actions play one after
                // another.
                while (AsyncAttackInProgress)
                {
                    yield return null;
                }

                yield return new WaitForSeconds(0.5f);


            }
        }

        yield return null;

        // Raising Advance only after the queue is empty lets the Animator move on to the next turn
        // once all post-turn actions have played.
        advance = true;
        isPostTurnExecuting = false;
    }
    private bool showTurnIndicator;
    private bool isAdvancing;
    private bool isTutorialSortSet;

    void onRevive(GameEvents.ReviveEvent e)
    {
        // The revived character is taken out first so it is never queued twice. On an ally turn it
        // goes to the front and acts next, with WasDead set. On another turn it goes to the back,
        // unless it is the active character.
        if (battleQueue.Contains(e.Character))
        {
            battleQueue.Remove(e.Character);
        }


        if (IsAllyTurn(""))
        {
            // if it is a player turn, make the revived character go next
            battleQueue.AddFirst(e.Character);
            e.Character.WasDead = true;
        }
        else if (e.Character != activePlayer)
        {
            battleQueue.AddLast(e.Character);
        }

        if (Participants.Contains(e.Character) == false)
        {
            Participants.Add(e.Character);
        }

        GameEvents.Events.instance.Raise(new GameEvents.UpdatedParticipantsEvent());
    }

    void onDeath(GameEvents.DeathEvent e)
    {
        // Ends the turn when the active character dies mid-turn. The dead character stays in
        // battleQueue, and advanceQueue and NextAttacker skip it.
        if (e.Character == activePlayer && inTurn)
        {
            inTurn = false;
        }

        if (Participants.Contains(e.Character))
        {
            Participants.Remove(e.Character);
        }
    }

    void onEndTurn(GameEvents.EndTurnEvent e)
    {
        // Only the active character can end the turn. A request from anyone else is logged when
        // both characters exist, and is otherwise ignored.
        if (e.Character == activePlayer)
        {
            inTurn = false;
        }
        else
        {
            if (activePlayer != null && e.Character != null)
            {
                Debug.LogWarning(string.Format("end turn issue. active is {0} and requested by {1} ", activePlayer.Name, e.Character.Name));
            }
        }
    }

    IEnumerator advanceToNewLeader()
    {
        while (GameManager.IsPaused)
        {
            yield return null;
        }

        yield return null;

        // this is more important for debugging - to not jump the battle into rest of the steps, but only if the battle has been ended
        if (ended)
        {
            yield break;
        }

        // The chosen leader leaves the queue and becomes active, and the previous active character
        // goes to the back. Example: active A, queue [B, L, C] and leader L gives active L, queue
        // [B, C, A], before the resort below.
        battleQueue.Remove(newLeader);
        battleQueue.AddLast(activePlayer);
        activePlayer = newLeader;
        defer = GameEvents.DeferTurnEvent.Defer.None;

        // Clearing Advance while raising InTurn sends the Animator back into a turn for the new
        // leader without a queue pop.
        inTurn = true;
        advance = false;
        yield return new WaitForSeconds(0.1f);
        GameEvents.Events.instance.Raise(new GameEvents.SetFollowLeaderEvent { Leader = newLeader });
        sortCharacters();
        newLeader = null;
    }

    IEnumerator advanceTurn()
    {
        while (GameManager.IsPaused)
        {
            yield return null;
        }

        yield return null;

        // this is more important for debugging - to not jump the battle into rest of the steps, but only if the battle has been ended
        if (ended)
        {
            yield break;
        }

        // Pops the next living character and places the one that just acted before the flags below
        // move the Animator into ActiveTurn.
        advanceQueue();

        Action a = () =>
        {
            inTurn = true;
            advance = false;
        };

        if (AlertLevel == AlertLevel.Low && FollowManager.CurrentState == FollowManager.State.On)
        {
            if (GameState.FollowLeader == activePlayer)
            {
                sortCharacters();
            }
        }

        a();

        // The enemy-turn banner shows only when advanceQueue found the next character to be an
        // enemy the player cannot see. Every other turn hides the banner.
        if (showTurnIndicator && CurrentAttacker.CompareTag("Enemy"))
        {
            GameEvents.Events.instance.Raise(new GameEvents.CinematicShowMessageEvent()
            {
                Cinematic = new GameEvents.Cinematic
                {
                    Message = I2.Loc.ScriptLocalization.code_enemy_turn,
                    FocusOn = GameEvents.Cinematic.Focus.None,
                    CinematicAnimation = GameEvents.Cinematic.Animation.Hold,
                    TextColor = GameColors.Red
                }
            });
        }
        else
        {
            GameEvents.Events.instance.Raise(new GameEvents.CinematicHideMessageEvent());
        }
    }

    void advanceQueue()
    {
        isAdvancing = true;
        Character nextPlayer = null;

        // Pops entries until one is alive, dropping dead ones from the queue. When the queue runs
        // empty, the current active character acts again.
        while (nextPlayer == null || nextPlayer.Dead)
        {
            // handle if the player is dead at this point
            nextPlayer = battleQueue.FirstOrDefault();
            if (nextPlayer == null)
            {
                nextPlayer = activePlayer;
            }
            else
            {
                battleQueue.RemoveFirst();
            }


        }

        showTurnIndicator = nextPlayer.CompareTag("Enemy") && nextPlayer.IsVisible == false;

        if (activePlayer != null)
        {
            if (defer != GameEvents.DeferTurnEvent.Defer.None)
            {
                // the point of this block of code is to get the character to the front of the stack of ONLY for that character
                // since the last enemy to act last turn.
                LinkedListNode<Character> node = null;
                LinkedListNode<Character> lastNode = null;

                // must find the bad guy in the queue otherwise the list node order in null - this happens when you sort characters on the spot
                for (int i = 0; i < battleQueue.Count; i++)
                {
                    lastNode = battleQueue.Find(battleQueue.ElementAt(i));

                    if (!lastNode.Value.Dead && lastNode.Value.IsEnemyCharacter)
                    {
                        break;
                    }

                    if (!lastNode.Value.Dead)
                    {
                        node = lastNode;
                    }
                }

                // With no living teammate ahead of the enemies and a player character acting next,
                // the deferring character goes to the front and acts right after it.
                if (node == null && nextPlayer != null && nextPlayer.IsPlayerCharacter && defer != GameEvents.DeferTurnEvent.Defer.None)
                {
                    // if there are no computers, just put the player first
                    battleQueue.AddFirst(activePlayer);
                }
                else if (node != null)
                {
                    // Example: queue [A, B, E] with P active. A is popped as next, leaving [B, E],
                    // and node is B. Next gives [B, P, E] with A acting now. Previous gives [P, A,
                    // E] with B acting now.
                    if (defer == GameEvents.DeferTurnEvent.Defer.Next)
                    {
                        // computers move first, players go after
                        battleQueue.AddAfter(node, activePlayer);
                    }
                    else
                    {
                        // player moves first
                        battleQueue.AddFirst(nextPlayer);
                        battleQueue.AddFirst(activePlayer);
                        battleQueue.Remove(node.Value);
                        nextPlayer = node.Value;
                    }
                }
                else
                {
                    // Reached when node is null and the next character is not a player character.
                    battleQueue.AddLast(activePlayer);
                }
            }
            else
            {
                // place the active player on the bottom of the queue IF it wasnt a defer - defer also puts them on the bottom to BEGIN with
                if (activePlayer != nextPlayer)
                {
                    battleQueue.AddLast(activePlayer);
                }
            }
        }

        // Re-sorts the waiting order by initiative on the switch from an enemy turn to a player
        // turn.
        if (activePlayer != null && activePlayer.IsEnemyCharacter && nextPlayer != null && nextPlayer.IsPlayerCharacter)
        {
            // sort the player's team when battle first transitions from enemy turn, because it could be wrong
            sortCharactersByInitiative();
        }

        activePlayer = nextPlayer;
        defer = GameEvents.DeferTurnEvent.Defer.None;
        // Both activePlayer and the queue have changed, so the cached display list must be
        // rebuilt.
        isParticipantsQueueChanged = true;
    }

    void endCharacterTurn(Character character)
    {
        // Moves the character to the back of the queue, adding it if it was not queued. It does
        // not change activePlayer or the Animator.
        battleQueue.Remove(character);
        battleQueue.AddLast(character);
        GameEvents.Events.instance.Raise(new GameEvents.UpdatedParticipantsEvent());
    }

    #endregion

    #region sort

    void sortCharacters()
    {
        // in current state
        if (FollowManager.CurrentState == FollowManager.State.On && AlertLevel == AlertLevel.Low)
        {
            sortCharactersByFollow();
        }
        else
        {
            sortCharactersByInitiative();
        }

        GameEvents.Events.instance.Raise(new GameEvents.UpdatedParticipantsEvent());
    }

    void sortCharactersByInitiative()
    {
        var queue = battleQueue.OrderByDescending(z => z.GetTotalStatValue(PlayerStat.Type.Initiative));

        if (!isTutorialSortSet && GameState.CurrentMission != null && GameState.CurrentMission.IsTutorial)
        {
            // in the tutorial, non-mercenaries go first
            isTutorialSortSet = true;
            // OrderBy is stable, so initiative order holds within each group while non-mercenaries
            // (key 0) come before mercenaries (key 3). The flag limits this ordering to the first
            // initiative sort of the session.
            queue = queue.OrderBy(c => c.IsMerc ? 3 : 0);
        }

        battleQueue = new LinkedList<Character>(queue);
        isParticipantsQueueChanged = true;
    }

    /**
     * use when first transioning to player's turn from enemy's turn - used to keep the sorting the same if the user transitions between 4 characters (default sort will be reset)
     */
    void sortCharactersPlayersFirst()
    {
        // Non-enemies come first and enemies after, each group by initiative. A key of 1000 puts
        // the follow leader ahead of teammates whose initiative is below that.
        var f = battleQueue.Where(c => !c.IsEnemyCharacter).OrderByDescending(z => z == GameState.FollowLeader ? 1000 : z.GetTotalStatValue(PlayerStat.Type.Initiative)).ToList();
        var s = battleQueue.Where(c => c.IsEnemyCharacter).OrderByDescending(z => z.GetTotalStatValue(PlayerStat.Type.Initiative));

        f.AddRange(s);

        battleQueue = new LinkedList<Character>(f);
        isParticipantsQueueChanged = true;
    }

    void sortCharactersByFollow()
    {
        // The stable descending sort puts the leader first and the trailer last, leaving everyone
        // else in place. Example: [A, T, L, B] becomes [L, A, B, T].
        var queue = battleQueue.OrderByDescending(z => getFollowSortOrder(z));

        battleQueue = new LinkedList<Character>(queue);
        isParticipantsQueueChanged = true;
    }

    int getFollowSortOrder(Character character)
    {
        if (GameState.FollowLeader == character)
        {
            return 1;
        }

        if (GameState.FollowTrailer == character)
        {
            return -1; // go last
        }

        return 0;
    }
    #endregion

    #region helper

    private class PostTurnAction
    {
        public Character Character { get; set; }
        public Character Target { get; set; }
        public PostTurnType Type { get; set; }
        public GameEvents.Cinematic.Type CinematicType { get; set; }
        public IUsable Item { get; set; }

        int healAmount = 0;
        public int HealAmount {
            get
            {
                // Example: a heal of 20 is stored as 20 and read back as -20, so the value fits
                // damage-based handling.
                return healAmount * -1; // so that heal value is negative of damage
            }
            set { healAmount = value; }
        }

        public enum PostTurnType
        {
            None,
            Attack,
            Heal
        }
    }

    #endregion

    public enum BattleMgrPhase
    {
        /// <summary>
        /// Member names are compared to Animator-driven phases through EnterStateCallback, and
        /// InBattle compares against None by casting to int.
        /// </summary>
        None,
        Starting,
        Started,
        ActiveTurn,
        PostTurn,
        AdvanceTurn,
        BattleEnded,
        PlayerWon,
        GameOver
    }
}
