/*
 * Runs a tactical mission scene from load to completion. The scene-loaded event seeds the random
 * generator and starts SpawnAndStart, which waits for the spawner and object pool, runs the
 * subclass's SetupMission, spawns boss, enemies and team, builds the board and then raises the
 * events that begin the battle and the first mission step. From then on, handlers for moves,
 * turns, deaths, loot, nodes and cinematics mostly funnel into incrementStep. After a short delay
 * it asks shouldStepIncrement whether the current step's condition holds; if so it advances the
 * scenario and raises an evaluate event, which either completes the mission or starts the next
 * step with a goal marker and a camera intro. Spawn points are drawn through a shared
 * alreadySpawnedPoints list, so later lookups prefer points not yet used.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using UnityEngine;
using Tiled2Unity;

/// <summary>
/// Subclasses supply the map geometry, SetupMission, StartMonitoring, theming and sub-entry
/// completion. The step flow, spawning and event wiring live here.
/// </summary>
public abstract class MissionManager : MonoBehaviour, IMission
{
    /// <summary>
    /// Holds registered nodes that are neither goal nor lock, without duplicates. The Nodes step
    /// completes once none of them can still activate.
    /// </summary>
    protected List<IActivateable> activationNodes;
    /// <summary>
    /// Holds the most recently registered node whose IsGoal is set; a later registration replaces
    /// it.
    /// </summary>
    protected IActivateable activationGoal;

    /// <summary>
    /// Chooses which cutscene ID ShowCutscene reads from the objective asset.
    /// </summary>
    protected enum MissionCutscene
    {
        Start,
        PreBoss,
        PostBoss
    }

    #region Properties
    public abstract Vector2 MapSize { get; }

    public abstract Bounds LevelBounds { get; }

    public abstract Bounds SpawnBounds { get; }

    public abstract int NumberOfRooms { get; }

    public abstract Vector3 MapCenter { get; }

    public abstract Vector3 MapOrigin { get; }

    public abstract IEnumerable<Transform> RoomObjects { get; }

    public abstract GameObject LevelParent { get; }

    /// <summary>
    /// True only while a battle runs and the acting character is tagged "Player". CanEvac, CanLeave
    /// and CanAbort all require it.
    /// </summary>
    bool isPlayerTurn { get { return BattleManager.InBattle && ArenaManager.CurrentPlayer.CompareTag("Player"); } }

    /// <summary>
    /// The mission decides eligibility from whether all enemies are currently defeated.
    /// </summary>
    public bool CanEvac { get { return isPlayerTurn && mission.CanEvac(ArenaManager.AreEnemiesDefeated); } }

    public bool CanLeave { get { return isPlayerTurn && mission.CanLeave(ArenaManager.AreEnemiesDefeated); } }

    public bool CanAbort { get { return isPlayerTurn && mission.CanAbort; } }

    /// <summary>
    /// True when no registered node can still activate. An empty list gives Any() == false, so with
    /// no nodes registered the Nodes step counts as done.
    /// </summary>
    public bool CanActivateGoal { get { return !activationNodes.Any(a => a.CanActivate); } }
    #endregion

    #region Game Actions
    /// <summary>
    /// Re-checks CanEvac, so a call made outside the player's turn does nothing.
    /// </summary>
    public void Evac()
    {
        if (CanEvac)
        {
            mission.Evac(ArenaManager.AreEnemiesDefeated);
        }
    }

    public void Abort()
    {
        if (CanAbort)
        {
            mission.Abort();
        }
    }

    /// <summary>
    /// The mission receives whether every living player character is standing inside an exit
    /// collider.
    /// </summary>
    public void Leave()
    {
        if (CanLeave)
        {
            mission.Leave(ArePlayersOnEvacPoint);
        }
    }
    #endregion

    #region Level Spawn Points
    private Vector3? _entryPoint;
    /// <summary>
    /// Resolved lazily on first read from a random "PlayerSpawnPoint"-tagged spawn, which is also
    /// recorded as used. Subclasses may assign it earlier to skip that lookup.
    /// </summary>
    protected virtual Vector3 entryPoint
    {
        get
        {
            if (!_entryPoint.HasValue)
            {
                _entryPoint = getPlayerSpawn().transform.position;
            }

            return _entryPoint.Value;
        }
        set { _entryPoint = value; }
    }

    private Vector3? _exitPoint;
    /// <summary>
    /// Falls back to entryPoint when nothing has been assigned. destroyExitPoints clears the cached
    /// value after each step, so unless a subclass sets it again, the next read returns the entry
    /// point.
    /// </summary>
    protected virtual Vector3 exitPoint
    {
        get
        {
            if (!_exitPoint.HasValue)
            {
                exitPoint = entryPoint;
            }

            return _exitPoint.Value;
        }
        set { _exitPoint = value; }
    }

    Mission _mission;
    /// <summary>
    /// Every assignment is logged with the code name and the scenario's encounter outcome, to trace
    /// when the mission object arrives.
    /// </summary>
    protected Mission mission
    {
        get { return _mission; }
        set
        {
            Debug.LogFormat("set mission found {0} and name {1} and outcome {2}", value != null, value != null ? value.CodeName : "null", value != null && value.Scenario != null ? (MissionEncounter.Outcome)value.Scenario.EncounterOutcome : default(MissionEncounter.Outcome));
            _mission = value;
        }
    }

    protected SpawnManager spawner;

    protected GameObject goal;
    [SerializeField]
    protected GameObject initialGoalPrefab;
    [SerializeField]
    protected GameObject exitPointPrefab;
    protected Character boss, companion;
    protected GameObject levelParent;
    /// <summary>
    /// Guards spawnEnemies against nested calls; it is set while a batch spawns and cleared
    /// afterwards.
    /// </summary>
    protected bool isSpawning;

    /// <summary>
    /// Needs a boss mission, a boss that was actually spawned, and that boss being dead.
    /// </summary>
    protected bool isBossDefeated { get { return mission.IsBoss && boss != null && boss.Dead; } }

    #endregion

    #region Loot
    /// <summary>
    /// True when the primary reward carries no character and appears in the current mission's
    /// picked-up loot.
    /// </summary>
    protected bool isPrimaryLootCollected
    {
        get
        {
            return primaryLoot.Character == null && GameState.CurrentMission.LootPickedUp.Where(l => l == primaryLoot).Any();
        }
    }

    protected GameObject primaryLootContainer;
    protected MissionReward primaryLoot;

    /// <summary>
    /// Exit-zone colliders used for evac and escort checks. The list is rebuilt on demand by
    /// setExitPoints.
    /// </summary>
    protected List<Collider2D> exitPoints;

    /// <summary>
    /// Rescans "Exit"-tagged objects when the list is empty or its first entry is gone. Unity's
    /// null comparison also matches destroyed objects, so this picks up the exits of a new step
    /// after the old ones were destroyed.
    /// </summary>
    protected virtual void setExitPoints()
    {
        if (exitPoints == null || exitPoints.Count == 0 || exitPoints.First() == null)
        {
            exitPoints = GameObject.FindGameObjectsWithTag("Exit").Select(s => s.gameObject.GetComponent<Collider2D>()).ToList();
        }
    }

    /// <summary>
    /// Runs after every step advance. It removes the current exits and clears the cached exit point
    /// so the next step starts from a fresh scan.
    /// </summary>
    protected void destroyExitPoints()
    {
        foreach (var exit in exitPoints)
        {
            Destroy(exit.gameObject);
        }

        _exitPoint = null;
        exitPoints.Clear();
    }

    /// <summary>
    /// Dead characters are ignored. For example, with three players where one is dead outside the
    /// zone and two stand inside, the result is true. With no exits found it logs an error and
    /// returns false.
    /// </summary>
    public virtual bool ArePlayersOnEvacPoint
    {
        get
        {
            setExitPoints();
            if (exitPoints.Count == 0)
            {
                Debug.LogError("No exit points for evac");
                return false;
            }

            foreach (var character in BattleManager.GetTeamInBattle("Player"))
            {
                if (!character.Dead && !exitPoints.Where(e => e.OverlapPoint(character.Position)).Any())
                {
                    return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Checks one character. Unlike the team check, it does not log when no exits exist; it simply
    /// returns false.
    /// </summary>
    public virtual bool IsPlayerOnEvacPoint(Character character)
    {
        setExitPoints();

        return !character.Dead && exitPoints != null && exitPoints.Where(e => e.OverlapPoint(character.Position)).Any();
    }

    protected bool isLootCollected;
    protected bool isMerchantFound;
    protected Vector3? lootPoint, _goalPoint;

    /// <summary>
    /// Gives the world position the step intro camera pans to, chosen by the current step. Escape
    /// and Escort use the exit point. Goal uses the goal node if one is registered. Find uses the
    /// loot point. Any other fallback is the acting player's position.
    /// </summary>
    protected virtual Vector3 goalPoint
    {
        get
        {
            switch (mission.CurrentStep)
            {
                case Scenario.Goal.Find:
                    return lootPoint ?? ArenaManager.CurrentPlayer.Position;
                case Scenario.Goal.Eliminate:
                    return ArenaManager.CurrentPlayer.Position;
                case Scenario.Goal.Escape:
                case Scenario.Goal.Escort:
                    return exitPoint;
                case Scenario.Goal.Goal:
                    if (activationGoal != null)
                    {
                        return activationGoal.Position;
                    }
                    return ArenaManager.CurrentPlayer.Position;
                case Scenario.Goal.Nodes:
                    return ArenaManager.CurrentPlayer.Position;
                default:
                    // Steps not listed here use the value assigned through the setter, or the
                    // current player if none was set.
                    return _goalPoint ?? ArenaManager.CurrentPlayer.Position;
            }
        }
        set { _goalPoint = value; }
    }
    #endregion

    #region Spawn Points
    protected List<ArenaSpawnPoint> _spawnPoints;
    /// <summary>
    /// Scans the scene for ArenaSpawnPoint components only while the cache is empty. Each read
    /// returns a new list that leaves out points already used.
    /// </summary>
    protected List<ArenaSpawnPoint> spawnPoints
    {
        get
        {
            if (_spawnPoints.Count == 0)
            {
                _spawnPoints = UnityEngine.Object.FindObjectsOfType<ArenaSpawnPoint>().ToList();
            }

            return _spawnPoints.Except(alreadySpawnedPoints).ToList();
        }
        set { _spawnPoints = value; }
    }
    protected List<ArenaSpawnPoint> alreadySpawnedPoints;
    #endregion

    #region Setup
    /// <summary>
    /// Collections are created here so that event handlers wired in OnEnable never see them null.
    /// The BoardManager component is ensured on the same object for later setup.
    /// </summary>
    protected virtual void Awake()
    {
        gameObject.GetOrAddComponent<BoardManager>();
        levelParent = new GameObject("Environment");
        _spawnPoints = new List<ArenaSpawnPoint>();
        alreadySpawnedPoints = new List<ArenaSpawnPoint>();
        exitPoints = new List<Collider2D>();

        activationNodes = new List<IActivateable>();
    }

    /// <summary>
    /// Subscribes every mission handler. OnDisable removes the same set, so both lists must change
    /// together or stale handlers remain on the global event hub.
    /// </summary>
    protected virtual void OnEnable()
    {
        GameEvents.Events.instance.AddListener<GameEvents.DeathEvent>(onDeath);
        GameEvents.Events.instance.AddListener<GameEvents.EndMoveEvent>(onEndMove);
        GameEvents.Events.instance.AddListener<GameEvents.StartTurnEvent>(onStartTurn);
        GameEvents.Events.instance.AddListener<GameEvents.SceneWasLoadedEvent>(onSceneWasLoaded);
        GameEvents.Events.instance.AddListener<GameEvents.CollectLootEvent>(onCollectLoot);
        GameEvents.Events.instance.AddListener<GameEvents.StartEvacuateEvent>(onStartEvac);
        GameEvents.Events.instance.AddListener<GameEvents.EvacuateEvent>(onEvacuate);
        GameEvents.Events.instance.AddListener<GameEvents.MissionStepEvaluateEvent>(onMissionStepEvaluate);
        GameEvents.Events.instance.AddListener<GameEvents.MissionStepStartEvent>(onMissionStepStart);
        GameEvents.Events.instance.AddListener<GameEvents.AddCompanionEvent>(onAddCompanion);
        GameEvents.Events.instance.AddListener<GameEvents.NodeRegisterEvent>(onNodeRegister);
        GameEvents.Events.instance.AddListener<GameEvents.NodeTriggeredEvent>(onNodeTriggered);
        GameEvents.Events.instance.AddListener<GameEvents.NodeActivatedEvent>(onNodeActivated);
        GameEvents.Events.instance.AddListener<GameEvents.HideMerchantEvent>(onHideMerchant);
        GameEvents.Events.instance.AddListener<GameEvents.EnemyVisibleEvent>(onEnemyVisible);
        GameEvents.Events.instance.AddListener<GameEvents.CinematicEndEvent>(onCinematicEnd);
    }

    protected virtual void OnDisable()
    {
        GameEvents.Events.instance.RemoveListener<GameEvents.DeathEvent>(onDeath);
        GameEvents.Events.instance.RemoveListener<GameEvents.EndMoveEvent>(onEndMove);
        GameEvents.Events.instance.RemoveListener<GameEvents.StartTurnEvent>(onStartTurn);
        GameEvents.Events.instance.RemoveListener<GameEvents.SceneWasLoadedEvent>(onSceneWasLoaded);
        GameEvents.Events.instance.RemoveListener<GameEvents.CollectLootEvent>(onCollectLoot);
        GameEvents.Events.instance.RemoveListener<GameEvents.StartEvacuateEvent>(onStartEvac);
        GameEvents.Events.instance.RemoveListener<GameEvents.EvacuateEvent>(onEvacuate);
        GameEvents.Events.instance.RemoveListener<GameEvents.MissionStepEvaluateEvent>(onMissionStepEvaluate);
        GameEvents.Events.instance.RemoveListener<GameEvents.MissionStepStartEvent>(onMissionStepStart);
        GameEvents.Events.instance.RemoveListener<GameEvents.AddCompanionEvent>(onAddCompanion);
        GameEvents.Events.instance.RemoveListener<GameEvents.NodeRegisterEvent>(onNodeRegister);
        GameEvents.Events.instance.RemoveListener<GameEvents.NodeTriggeredEvent>(onNodeTriggered);
        GameEvents.Events.instance.RemoveListener<GameEvents.NodeActivatedEvent>(onNodeActivated);
        GameEvents.Events.instance.RemoveListener<GameEvents.HideMerchantEvent>(onHideMerchant);
        GameEvents.Events.instance.RemoveListener<GameEvents.EnemyVisibleEvent>(onEnemyVisible);
        GameEvents.Events.instance.RemoveListener<GameEvents.CinematicEndEvent>(onCinematicEnd);
    }

    protected virtual void Start()
    {
    }
    #endregion

    #region Debug
    /// <summary>
    /// Debug shortcuts, active only in debug mode. Each forces deaths by setting Damage equal to
    /// Health and raising a DeathEvent so the normal handlers run.
    /// </summary>
    void Update()
    {
        if (GameManager.DebugMode && ArenaInput.IsActionTriggered(ArenaInput.ActionDebugKill))
        {
            // Picks the first team member that carries no Revive1 or Revive33 item.
            var character = GameState.Team.FirstOrDefault(c => !c.Inventory.Any(i => i.Asset.Stats.HasSpecial(UsableSpecial.Revive1) || i.Asset.Stats.HasSpecial(UsableSpecial.Revive33)));
            if (character != null)
            {
                character.Damage = character.Health;
                GameEvents.Events.instance.Raise(new GameEvents.DeathEvent() { Character = character });
            }
        }

        if (GameManager.DebugMode && ArenaInput.IsActionTriggered(ArenaInput.ActionDebugKillAll))
        {
            // Iterates over a copy, so the loop is unaffected if handlers of the raised DeathEvent
            // change GameState.Team.
            foreach (var character in new List<Character>(GameState.Team))
            {
                character.Damage = character.Health;
                GameEvents.Events.instance.Raise(new GameEvents.DeathEvent() { Character = character });
            }

            // Setting StepIndex to Steps.Length moves the mission past its last step before asking
            // for an evaluation.
            mission.StepIndex = mission.Steps.Length;
            GameEvents.Events.instance.Raise(new GameEvents.MissionStepEvaluateEvent());
        }

        if (GameManager.DebugMode && ArenaInput.IsActionTriggered(ArenaInput.ActionDebugKillAllButOne))
        {
            var survivor = Utils.GetRandom(GameState.Team);
            foreach (var member in new List<Character>(GameState.Team))
            {
                if (member != survivor)
                {
                    member.Damage = member.Health;
                    GameEvents.Events.instance.Raise(new GameEvents.DeathEvent() { Character = member });
                }
            }

            mission.StepIndex = mission.Steps.Length;
            GameEvents.Events.instance.Raise(new GameEvents.MissionStepEvaluateEvent());
        }

        // Collects every loot container. For each enemy it credits a random teammate with a hit
        // and a kill, then kills that enemy.
        if (GameManager.DebugMode && ArenaInput.IsActionTriggered(ArenaInput.ActionDebugUnlockAll))
        {
            mission.StepIndex = mission.Steps.Length;

            foreach (var lootContainer in GameObject.FindObjectsOfType<LootContainer>())
            {
                GameEvents.Events.instance.Raise(new GameEvents.CollectContainerEvent() { Container = lootContainer });
            }

            foreach (var enemy in ArenaManager.Enemies)
            {
                // The integer Random.Range excludes its upper bound, so the index is always within
                // the team list.
                var random = GameState.Team[UnityEngine.Random.Range(0, GameState.Team.Count)];
                mission.Experiences[random].Hits++;
                mission.Experiences[random].Kills.Add(enemy);
                enemy.Damage = enemy.Health;
                GameEvents.Events.instance.Raise(new GameEvents.DeathEvent() { Character = enemy });
            }

            GameEvents.Events.instance.Raise(new GameEvents.MissionStepEvaluateEvent());
        }
    }
    #endregion

    #region Entry
    /// <summary>
    /// After a move during a FindSub step, if the acting player character stands on an exit, a
    /// cinematic focuses on them and opens a launch confirmation. The cinematic yields until isDone
    /// is set: at once on cancel, or one second after entering once onEnterSubComplete has run.
    /// </summary>
    void askToEnterSub()
    {
        if (mission.EncounterOutcome.Outcome == MissionEncounter.Outcome.FindSub && mission.CurrentStep == Scenario.Goal.FindSub)
        {
            if (IsPlayerOnEvacPoint(ArenaManager.CurrentPlayer) && ArenaManager.CurrentPlayer.IsPlayerCharacter)
            {
                var isDone = false;
                var cinematic = new GameEvents.Cinematic()
                {
                    OriginLocation = ArenaManager.CurrentPlayer.Position,
                    FocusOn = GameEvents.Cinematic.Focus.Origin,
                    OnFocus = () =>
                    {
                        GameEvents.Events.instance.Raise(new GameEvents.OpenConfirmEvent()
                        {
                            Message = string.Format(ScriptLocalization.code_sub_enter_confirm, ArenaManager.CurrentPlayer.NameDisplay),
                            OKButton = ScriptLocalization.code_launch,
                            Action = execute => {
                                if (execute)
                                {
                                    enterSub(ArenaManager.CurrentPlayer, mission.CurrentStep == Scenario.Goal.Escape);
                                    DOVirtual.DelayedCall(1, () => {
                                        onEnterSubComplete();
                                        isDone = true;
                                    });
                                }
                                else
                                {
                                    isDone = true;
                                }
                            }
                        });
                    },
                    YieldUntil = () => isDone
                };

                GameEvents.Events.instance.Raise(new GameEvents.CinematicEvent() { Cinematic = cinematic });
            }
        }
    }

    protected abstract void onEnterSubComplete();

    protected abstract Vector3 getSubLocation(bool isExit);

    protected abstract void themeMission(Mission mission);

    /// <summary>
    /// Acts only for the character whose turn it is during FindSub. It clears selection, ends that
    /// character's turn, removes it from battle and hides it, in that order.
    /// </summary>
    void enterSub(Character character, bool isExit)
    {
        if (BattleManager.IsTurn(character) && mission.CurrentStep == Scenario.Goal.FindSub)
        {
            GameEvents.Events.instance.Raise(new GameEvents.SelectEvent());
            GameEvents.Events.instance.Raise(new GameEvents.ChooseEndTurnEvent() { Character = character });
            GameEvents.Events.instance.Raise(new GameEvents.RemoveFromBattleEvent() { Character = character });
            GameEvents.Events.instance.Raise(new GameEvents.HideCharacterEvent() { Character = character });
        }
    }
    #endregion

    #region Cinematic
    /// <summary>
    /// Ensures the high-alert cinematic plays at most once for this manager.
    /// </summary>
    bool isAlerted;

    /// <summary>
    /// The first cinematic to end at step 0 of an alerted, non ship-to-ship mission triggers the
    /// high-alert cinematic, with a step check after it completes. Every other cinematic end
    /// schedules a step check 0.1 s later; the true argument makes that delay ignore
    /// Time.timeScale.
    /// </summary>
    void onCinematicEnd(GameEvents.CinematicEndEvent e)
    {
        if (!isAlerted && mission.InitialEnemyAlertState && mission.StepIndex == 0 && mission.EncounterOutcome.Outcome != MissionEncounter.Outcome.ShipToShip)
        {
            isAlerted = true;
            GameEvents.Events.instance.Raise(new GameEvents.CinematicEvent()
            {
                Cinematic = new GameEvents.Cinematic()
                {
                    CinematicType = GameEvents.Cinematic.Type.HighAlert,
                    OnComplete = () => {
                        incrementStep();
                    },
                    ExtraDelay = 2
                }
            });
        }
        else
        {
            DOVirtual.DelayedCall(0.1f, () =>
            {
                incrementStep();
            }, true);
        }
        
    }

    /// <summary>
    /// Seeing the boss queues the pre-boss cutscene after half a second, using unscaled time.
    /// </summary>
    void onEnemyVisible(GameEvents.EnemyVisibleEvent e)
    {
        if (e.Character == boss)
        {
            DOVirtual.DelayedCall(0.5f, () =>
            {
                ShowCutscene(MissionCutscene.PreBoss);
            }, true);
        }
    }
    #endregion

    #region Events
    /// <summary>
    /// The merchant flag satisfies Find and Investigate steps the same way collected loot does. The
    /// step check runs either way.
    /// </summary>
    void onHideMerchant(GameEvents.HideMerchantEvent e)
    {
        if (mission.IsMerchant && !isMerchantFound)
        {
            isMerchantFound = true;
        }

        DOVirtual.DelayedCall(0.1f, () =>
        {
            incrementStep();
        }, true);
    }

    /// <summary>
    /// Goal nodes replace activationGoal, lock nodes are ignored, and all other nodes join
    /// activationNodes once.
    /// </summary>
    void onNodeRegister(GameEvents.NodeRegisterEvent e)
    {
        if (e.Node.IsGoal)
        {
            activationGoal = e.Node;
        }
        else if (!e.Node.IsLock)
        {
            if (!activationNodes.Contains(e.Node))
            {
                activationNodes.Add(e.Node);
            }
        }
    }

    /// <summary>
    /// A trigger becomes an activation only while the node reports it can activate.
    /// </summary>
    void onNodeTriggered(GameEvents.NodeTriggeredEvent e)
    {
        if (e.Node.CanActivate)
        {
            GameEvents.Events.instance.Raise(new GameEvents.NodeActivatedEvent() { Node = e.Node });
        }
    }

    /// <summary>
    /// Activation only schedules a step check. Whether the step advances depends on CanActivateGoal
    /// or the goal node's state.
    /// </summary>
    void onNodeActivated(GameEvents.NodeActivatedEvent e)
    {
        DOVirtual.DelayedCall(0.1f, () =>
        {
            incrementStep();
        }, true);
    }

    /// <summary>
    /// The seed is chosen so that scenario levels can be reproduced. The title scene uses a fixed
    /// seed, a scenario uses its LevelSeed, and anything else uses the current tick count truncated
    /// to int.
    /// </summary>
    protected virtual void onSceneWasLoaded(GameEvents.SceneWasLoadedEvent e)
    {
        mission = GameState.CurrentMission;

        var initialSeed = (int)DateTime.UtcNow.Ticks;
        if (GameManager.IsTitleScene)
        {
            initialSeed = 42;
        }
        else if (mission != null && mission.Scenario != null)
        {
            initialSeed = mission.Scenario.LevelSeed;
        }

        UnityEngine.Random.InitState(initialSeed);

        StartCoroutine(SpawnAndStart());
    }

    /// <summary>
    /// A Complete step ends the tactical mission as a success. Any other step is started through
    /// MissionStepStartEvent.
    /// </summary>
    void onMissionStepEvaluate(GameEvents.MissionStepEvaluateEvent e)
    {
        if (e.Step == Scenario.Goal.Complete)
        {
            mission.Failed = false;
            GameEvents.Events.instance.Raise(new GameEvents.TacticalCompletedEvent() { Mission = mission });

            Debug.LogFormat("Mission completed, boss defeated {0}, mission type {1}", isBossDefeated, mission.MissionType);
        }
        else
        {
            GameEvents.Events.instance.Raise(new GameEvents.MissionStepStartEvent() { Mission = mission });
        }
    }

    /// <summary>
    /// The marker is placed before the intro, so the cinematic pans to a goal that already exists.
    /// </summary>
    void onMissionStepStart(GameEvents.MissionStepStartEvent e)
    {
        spawnGoalObject(e.Step);
        showMissionStepIntro();
    }

    /// <summary>
    /// Outside Escape, the current marker is removed and loot counts as collected only when that
    /// marker is not an exit and the collected rewards include the primary reward. A step check
    /// follows regardless.
    /// </summary>
    void onCollectLoot(GameEvents.CollectLootEvent e)
    {
        if (mission.CurrentStep != Scenario.Goal.Escape)
        {
            if (!exitPoints.Select(x => x.gameObject).Contains(goal) && primaryLoot != null && e.Loot.Rewards.Contains(primaryLoot))
            {
                Destroy(goal);
                goal = null;
                isLootCollected = true;
            }
        }

        
        incrementStep();
    }

    /// <summary>
    /// Marks the mission failed up front, switches the scenario into evacuation, then restarts the
    /// step flow for the new step.
    /// </summary>
    protected virtual void onStartEvac(GameEvents.StartEvacuateEvent e)
    {
        mission.Failed = true;
        mission.Scenario.StartEvac();

        GameEvents.Events.instance.Raise(new GameEvents.MissionStepStartEvent() { Mission = mission });
    }

    /// <summary>
    /// Team members off the evac point get lethal damage without a DeathEvent. The mission is then
    /// marked failed and the tactical phase ends.
    /// </summary>
    protected virtual void onEvacuate(GameEvents.EvacuateEvent e)
    {
        foreach (var c in GameState.Team)
        {
            if (!IsPlayerOnEvacPoint(c))
            {
                c.Damage = c.Health;
            }
        }

        if (!mission.Failed)
        {
            mission.Failed = true;
        }

        GameEvents.Events.instance.Raise(new GameEvents.TacticalCompletedEvent() { Mission = mission });
    }

    /// <summary>
    /// Adding a companion records it as a hostage and counts as the loot for Find-type steps.
    /// </summary>
    protected virtual void onAddCompanion(GameEvents.AddCompanionEvent e)
    {
        mission.AddHostage(e.Character);
        isLootCollected = true;

        incrementStep();
    }

    protected virtual void onStartTurn(GameEvents.StartTurnEvent e)
    {
        incrementStep();
    }



    /// <summary>
    /// The sub-entry prompt is checked before the step check, so a FindSub move can offer entry
    /// first.
    /// </summary>
    protected virtual void onEndMove(GameEvents.EndMoveEvent e)
    {
        askToEnterSub();
        incrementStep();
    }

    /// <summary>
    /// The post-boss cutscene plays only when the boss died and cannot revive.
    /// </summary>
    protected virtual void onDeath(GameEvents.DeathEvent e)
    {
        incrementStep();

        if (e.Character == boss && !boss.CanRevive())
        {
            ShowCutscene(MissionCutscene.PostBoss);
        }
    }
    #endregion

    #region Mission Steps
    /// <summary>
    /// Evaluates the current step's completion rule; a missing mission or a Complete step returns
    /// false. Eliminate needs the boss dead on boss missions, otherwise every enemy defeated.
    /// Escort and FindSub can also end a step by failing the mission and returning true.
    /// </summary>
    bool shouldStepIncrement()
    {
        if (mission == null || mission.CurrentStep == Scenario.Goal.Complete)
        {
            return false;
        }

        switch (mission.CurrentStep)
        {
            case Scenario.Goal.Eliminate:
                if (mission.IsBoss)
                {
                    return isBossDefeated;
                }
                return ArenaManager.AreEnemiesDefeated;
            case Scenario.Goal.Find:
            case Scenario.Goal.Investigate:
            case Scenario.Goal.InvestigateSignal:
                return isLootCollected || isMerchantFound;
            case Scenario.Goal.Nodes:
                return CanActivateGoal;
            case Scenario.Goal.Goal:
                // Assumes a goal node was registered before the Goal step is checked.
                return !activationGoal.CanActivate;
            case Scenario.Goal.Escort:
                // A dead companion fails the mission, but the step still advances so the flow can
                // move on.
                if (companion.Dead)
                {
                    mission.Failed = true;
                    return true;
                }
                return ArenaManager.IsLevelEmpty || IsPlayerOnEvacPoint(companion);
            case Scenario.Goal.FindSub:
                // With exactly one living member, FindSub cannot be finished. The player is
                // alerted, the mission fails and the step advances; otherwise this rule stays
                // false.
                if (GameState.Team.Count(c => !c.Dead) == 1)
                {
                    GameEvents.Events.instance.Raise(new GameEvents.OpenAlertEvent() { Message = ScriptLocalization.code_more_than_one });
                    mission.Failed = true;
                    return true;
                }
                return false;
            case Scenario.Goal.Escape:
                return ArePlayersOnEvacPoint || ArenaManager.IsLevelEmpty;
            default:
                return false;
        }
    }

    /// <summary>
    /// Skips checks entirely while a cutscene runs. Otherwise the check runs 0.1 s later in
    /// unscaled time, after the current event's handlers return. Several calls in one frame each
    /// schedule a check, and each re-reads the then-current step, so an already-advanced step is
    /// judged by its own rule.
    /// </summary>
    void incrementStep()
    {
        if (GameManager.IsCutscene)
        {
            return;
        }

        DOVirtual.DelayedCall(0.1f, () =>
        {
            if (shouldStepIncrement() && BattleManager.InBattle)
            {
                mission.Scenario.IncrementStep();
                destroyExitPoints();
                GameEvents.Events.instance.Raise(new GameEvents.MissionStepEvaluateEvent() { Mission = mission });
            }
        }, true);
    }

    /// <summary>
    /// Destroys the previous marker. Find places the loot prefab at lootPoint only when both exist,
    /// Escape and Escort place the exit prefab at exitPoint, and other steps get no new marker.
    /// </summary>
    protected virtual void spawnGoalObject(Scenario.Goal stepGoal)
    {
        if (goal != null)
        {
            Destroy(goal);
        }

        switch (stepGoal)
        {
            case Scenario.Goal.Find:
                if (initialGoalPrefab && lootPoint.HasValue)
                {
                    goal = Instantiate(initialGoalPrefab, lootPoint.Value, Quaternion.identity);
                }
                break;
            case Scenario.Goal.Escape:
            case Scenario.Goal.Escort:
                goal = Instantiate(exitPointPrefab, exitPoint, Quaternion.identity);
                break;
        }
    }

    /// <summary>
    /// Pans the camera for one second to goalPoint, shows the current goal text in yellow, and
    /// holds the cinematic for three seconds.
    /// </summary>
    protected void showMissionStepIntro()
    {
        Debug.Log("showMissionStepIntro " + goalPoint);

        var cinematic = new GameEvents.Cinematic()
        {
            CinematicType = GameEvents.Cinematic.Type.Step,
            FocusOn = GameEvents.Cinematic.Focus.Target,
            Message = mission.CurrentGoal,
            TextColor = GameColors.Yellow,
            CinematicAnimation = GameEvents.Cinematic.Animation.Persist,
            YieldDelay = 3,
            PanTime = 1,
            SpotlightsOn = false,
            VisibleOnly = false,
            TargetLocations = new List<Vector3>() { goalPoint }
        };

        GameEvents.Events.instance.Raise(new GameEvents.CinematicEvent() { Cinematic = cinematic });
    }

    /// <summary>
    /// For non-merchant missions, finds the first container holding the primary reward and uses its
    /// position. When the primary reward is a character or is unset, the companion's position is
    /// used if a companion exists.
    /// </summary>
    void setLootPoint()
    {
        if (mission == null || mission.Scenario == null || mission.Scenario.EncounterOutcome != MissionEncounter.Outcome.FindMerchant)
        {
            if (primaryLoot != null && primaryLoot.Type != MissionReward.RewardType.Character)
            {
                foreach (var container in GameObject.FindObjectsOfType<LootContainer>())
                {
                    if (container.Loot != null && container.Loot.Rewards != null && container.Loot.Rewards.Any(l => l == primaryLoot))
                    {
                        lootPoint = container.transform.position;
                        break;
                    }
                }
            }
            else if (companion != null)
            {
                lootPoint = companion.Position;
            }
        }
    }
    #endregion

    #region Universal Setup
    /// <summary>
    /// Fixed frame waits let scene objects finish initializing between phases. The order matters:
    /// SetupMission must finish before spawning, the boss must exist before enemy points are picked
    /// near it, and the loot point is read after the spawns. The board, lights and fog are set up
    /// before the battle starts, and the start cutscene plays one second after monitoring begins.
    /// </summary>
    protected virtual IEnumerator SpawnAndStart()
    {
        var wait = new WaitForEndOfFrame();

        yield return wait;
        yield return wait;

        spawner = FindObjectOfType<SpawnManager>();

        yield return wait;
        yield return wait;

        if (mission == null)
        {
            mission = GameState.CurrentMission;
        }

        yield return null;
        yield return null;

        while (!PoolManager.PoolPopulated)
        {
            yield return null;
        }

        yield return StartCoroutine(SetupMission());

        if (mission != null)
        {
            mission.TacticalCompleted = false;
        }

        // Boss first, because the Eliminate rule in getEnemySpawnPoints reads the boss's position.
        // The team spawns last at the lazily resolved entry point.
        spawnBoss();
        spawnEnemies();
        spawnTeam();

        setLootPoint();

        if (mission != null && mission.Map != null)
        {
            mission.Map.Initialize();
        }

        yield return wait;
        yield return wait;

        yield return StartCoroutine(UIUtils.BakeLights());

        if (mission != null)
        {
            GameEvents.Events.instance.Raise(new GameEvents.PreloadBattleCards());
            yield return new WaitForSeconds(0.5f);
        }

        yield return null;
        yield return null;

        // Measures BoardManager setup time with Environment.TickCount, which counts milliseconds.
        var start = System.Environment.TickCount;
        yield return StartCoroutine(BoardManager.instance.Setup());
        Debug.LogFormat("BoardManager took {0} s", System.Environment.TickCount - start);

        yield return null;
        yield return null;

        tileBackground();

        yield return null;
        GameEvents.Events.instance.Raise(new GameEvents.ClearFogEvent());

        yield return null;

        // Forces a collection once setup allocations are done, before play begins.
        System.GC.Collect();

        yield return null;
        yield return null;
        yield return null;

        // Holds the start until battle cards have finished populating.
        while (BattleQueue.CardsPopulating)
        {
            yield return null;
        }

        startScene();

        startBattle();

        GameEvents.Events.instance.Raise(new GameEvents.ClearFogEvent());

        StartMonitoring();

        RegisterCutsceneCharacters();

        yield return new WaitForSeconds(1);
        ShowCutscene(MissionCutscene.Start);
    }

    protected virtual void startScene()
    {
        GameEvents.Events.instance.Raise(new GameEvents.ClearLoadingEvent());
        GameEvents.Events.instance.Raise(new GameEvents.SceneStartEvent());
    }

    /// <summary>
    /// The team always joins. Enemy pods join and activate at once only when the mission begins
    /// alerted. The first step then starts and the camera is unlocked.
    /// </summary>
    protected virtual void startBattle()
    {
        GameEvents.Events.instance.Raise(new GameEvents.StartBattleEvent());

        GameEvents.Events.instance.Raise(new GameEvents.JoinBattleEvent() { Pod = GameState.Team });
        if (mission.InitialEnemyAlertState)
        {
            foreach (var pod in ArenaManager.EnemyPods)
            {
                GameEvents.Events.instance.Raise(new GameEvents.JoinBattleEvent() { Pod = pod.Characters });
                pod.Activated = true;
            }
        }
        GameEvents.Events.instance.Raise(new GameEvents.AllJoinedBattleEvent());

        GameEvents.Events.instance.Raise(new GameEvents.MissionStepStartEvent() { Mission = mission });
        GameEvents.Events.instance.Raise(new GameEvents.LockCameraEvent() { Locked = false });
    }

    public abstract IEnumerator SetupMission();

    public abstract void StartMonitoring();
    #endregion

    #region Characters
    /// <summary>
    /// Every branch returns a single point, so a whole asset list spawns at one place. Escape and
    /// Escort use the point nearest the midpoint of entry and goal, boss eliminations the point
    /// nearest the boss, and everything else a random enemy point.
    /// </summary>
    protected virtual List<ArenaSpawnPoint> getEnemySpawnPoints(Scenario.Goal goal)
    {
        switch (goal)
        {
            case Scenario.Goal.Escape:
            case Scenario.Goal.Escort:
                return new List<ArenaSpawnPoint>() { getBetweenEnemySpawn(entryPoint, goalPoint) };
            case Scenario.Goal.Eliminate:
                if (mission.IsBoss)
                {
                    return new List<ArenaSpawnPoint>() { getClosestEnemySpawn(boss.Object.transform.position) };
                }
                return new List<ArenaSpawnPoint>() { getRandomEnemySpawn() };
        }

        return new List<ArenaSpawnPoint>() { getRandomEnemySpawn() };
    }

    protected virtual void spawnTeam()
    {
        if (GameState.Team != null)
        {
            spawner.SpawnPlayers(GameState.Team, entryPoint);
        }
    }

    protected virtual void spawnBoss()
    {
    }

    /// <summary>
    /// Turrets spawn as a second batch unless the scenario's turret pattern is None. Both batches
    /// use copies so the mission's asset lists stay intact.
    /// </summary>
    protected virtual void spawnEnemies()
    {
        spawnEnemies(new List<CharacterAsset>(mission.EnemyRoomAssets), getEnemySpawnPoints(mission.CurrentStep));
        if (mission.Scenario.TurretSpawnPattern != Scenario.SpawnPattern.None)
        {
            spawnEnemies(new List<CharacterAsset>(mission.TurretRoomAssets), getEnemySpawnPoints(mission.CurrentStep));
        }

        isSpawning = false;
    }

    protected virtual List<Character> spawnEnemies(List<CharacterAsset> assets, List<ArenaSpawnPoint> spawnPoints)
    {
        var enemies = new List<Character>();
        if (!isSpawning && assets.Count > 0)
        {
            isSpawning = true;

            // Spreads assets evenly over the points. With 7 assets and 3 points, chunkSize is
            // ceil(7/3) = 3; the clamp keeps it between 1 and the asset count, and the loop stops
            // once assets is empty.
            var chunkSize = Mathf.Clamp(Mathf.CeilToInt((float)assets.Count / spawnPoints.Count), 1, assets.Count);
            foreach (var spawnPoint in spawnPoints)
            {
                if (assets.Count == 0)
                    break;

                var chunk = Utils.PopChunk(assets, chunkSize);
                enemies.AddRange(spawner.SpawnEnemies(chunk, spawnPoint.transform.position));
            }

            // All enemies from this call form one pod with no room attached.
            ArenaManager.AddPod(enemies, null);

            isSpawning = false;
        }
        return enemies;
    }

    /// <summary>
    /// Forces a spawn even if the room already has enemies. Each new character joins the running
    /// battle individually.
    /// </summary>
    public void SpawnReinforcements(Room room)
    {
        foreach (var character in spawnEnemies(mission.EnemyRoomAssets, room, true))
        {
            GameEvents.Events.instance.Raise(new GameEvents.JoinBattleEvent() { Character = character });
        }
    }

    /// <summary>
    /// Rooms that already have enemies are skipped unless overridden. The room is marked populated
    /// even if nothing spawned, and the asset list is copied before it reaches the spawner.
    /// </summary>
    protected List<Character> spawnEnemies(List<CharacterAsset> assets, Room room, bool spawnOverride = false)
    {
        if (spawnOverride || !room.HasEnemies)
        {
            var characters = spawner.SpawnEnemies(
                                            room,
                                            new List<CharacterAsset>(assets),
                                            "Enemy Spawn Point");

            if (characters != null && characters.Count > 0)
            {
                ArenaManager.AddPod(characters, room);
            }

            room.HasEnemies = true;
            return characters;
        }
        return new List<Character>();
    }

    /// <summary>
    /// Tiles the background map over the level bounds padded by 15 units horizontally and 10
    /// vertically, stepping by the map's tile counts. For bounds (0,0)-(20,10) and a 16x8 map, x
    /// runs -15, 1, 17, 33 and y runs -10, -2, 6, 14. Each copy is shifted by (-8, 4) to centre the
    /// map.
    /// </summary>
    protected void tileBackground()
    {
        if (mission != null && mission.Asset != null && mission.Asset.TileBackground != null)
        {
            var bg = new GameObject("Background");

            var bgMap = mission.Asset.TileBackground.GetComponent<TiledMap>();
            var mapOffset = new Vector2(-1 * bgMap.NumTilesWide / 2.0f, bgMap.NumTilesHigh / 2.0f);
            var mapSize = new Vector2(bgMap.NumTilesWide, bgMap.NumTilesHigh);

            var tilePos = new Vector2(LevelBounds.min.x - 15, LevelBounds.min.y - 10);
            var max = new Vector2(LevelBounds.max.x + 15, LevelBounds.max.y + 10);

            while (tilePos.y < max.y)
            {
                while (tilePos.x < max.x)
                {
                    UIUtils.InstantiatePrefab(mission.Asset.TileBackground, bg.transform, (tilePos + mapOffset));
                    tilePos.x += mapSize.x;
                }

                tilePos.y += mapSize.y;
                tilePos.x = LevelBounds.min.x - 15;
            }
        }
    }


    #region Spawn Points
    /// <summary>
    /// Picks a random unused "Loot Spawn Point" and falls back to enemy spawn points when none
    /// remain.
    /// </summary>
    ArenaSpawnPoint getLootSpawnPoint(Vector3 relativeTo)
    {
        var points = spawnPoints.Where(s => s.tag == "Loot Spawn Point").ToList();

        if (points.Count == 0)
        {
            points = getAllEnemySpawnPoints();
        }

        return getSpawnPoint(points[UnityEngine.Random.Range(0, points.Count)]);
    }

    ArenaSpawnPoint getPlayerSpawn()
    {
        var points = spawnPoints.Where(s => s.tag == "PlayerSpawnPoint").ToList();

        return getSpawnPoint(points);
    }

    /// <summary>
    /// Chooses the candidate farthest from relativeTo; for example, points 3 and 10 units away
    /// yield the 10-unit one. Enemy points are used when no unused boss points remain.
    /// </summary>
    protected virtual ArenaSpawnPoint getBossSpawn(Vector3 relativeTo)
    {
        var points = spawnPoints.Where(s => s.tag == "Boss Spawn Point").ToList();

        if (points.Count == 0)
        {
            points = getAllEnemySpawnPoints();
        }

        return getSpawnPoint((points.OrderByDescending(o => (o.transform.position - relativeTo).sqrMagnitude)).FirstOrDefault());
    }

    ArenaSpawnPoint getRandomEnemySpawn()
    {
        var points = getAllEnemySpawnPoints();

        return getSpawnPoint(points[UnityEngine.Random.Range(0, points.Count)]);
    }

    /// <summary>
    /// Ranks by squared distance, which keeps the same order as true distance without square roots.
    /// </summary>
    ArenaSpawnPoint getClosestEnemySpawn(Vector3 relativeTo)
    {
        return getSpawnPoint((getAllEnemySpawnPoints().OrderBy(o => (o.transform.position - relativeTo).sqrMagnitude)).FirstOrDefault());
    }

    ArenaSpawnPoint getBetweenEnemySpawn(Vector3 pointA, Vector3 pointB)
    {
        var between = Vector3.Lerp(pointA, pointB, 0.5f);
        return getClosestEnemySpawn(between);
    }

    List<ArenaSpawnPoint> getAllEnemySpawnPoints()
    {
        return getAllSpawnPoints("Enemy Spawn Point");
    }

    /// <summary>
    /// Prefers unused clipped points with the tag. If none exist, it tries all points with the tag,
    /// used or not, still clipped. If that is also empty, it retries without the clipped filter.
    /// </summary>
    List<ArenaSpawnPoint> getAllSpawnPoints(string tag, bool clipped = true)
    {
        var points = spawnPoints.Where(s => s.tag == tag);

        if (clipped)
        {
            points = points.Where(s => s.IsClipped);
        }

        if (points.Count() == 0)
        {
            points = _spawnPoints.Where(s => s.tag == tag).ToList();
        }
        if (clipped)
        {
            points = points.Where(s => s.IsClipped);
        }

        if (clipped && points.Count() == 0)
        {
            return getAllSpawnPoints(tag, false);
        }

        return points.ToList();
    }

    /// <summary>
    /// Returns null for a null or empty list; otherwise a random entry, which is recorded as used.
    /// </summary>
    ArenaSpawnPoint getSpawnPoint(List<ArenaSpawnPoint> points)
    {
        if (points != null && points.Count > 0)
        {
            return getSpawnPoint(Utils.GetRandom(points));
        }

        return null;
    }

    /// <summary>
    /// Records the point as used once. A null point passes through unrecorded.
    /// </summary>
    ArenaSpawnPoint getSpawnPoint(ArenaSpawnPoint point)
    {
        if (point != null && !alreadySpawnedPoints.Contains(point))
        {
            alreadySpawnedPoints.Add(point);
        }

        return point;
    }
    #endregion
    #endregion

    /// <summary>
    /// Only LightSource components on objects tagged "Light" are recoloured.
    /// </summary>
    protected void updateLightColor(Color color)
    {
        Debug.Log("update light color " + color);
        foreach (var light in GameObject.FindObjectsOfType<LightSource>())
        {
            if (light.gameObject.CompareTag("Light"))
            {
                light.Color = color;
            }
        }
    }

    protected void themeRoom(TiledMap map, Theme theme)
    {
        replaceTileMaterials(theme, map.gameObject.transform);

        enableRandomLayers(map);
    }

    /// <summary>
    /// Walks the transform tree depth-first and swaps each renderer's material when its shared
    /// material matches a swap's original. A theme without swaps leaves the whole tree untouched.
    /// </summary>
    void replaceTileMaterials(Theme theme, Transform parent)
    {
        if (theme.MaterialSwaps.Length > 0)
        {
            foreach (Transform child in parent)
            {
                var renderer = child.gameObject.GetComponent<Renderer>();
                if (renderer != null)
                {
                    foreach (var swap in theme.MaterialSwaps)
                    {
                        if (renderer.sharedMaterial == swap.Original)
                        {
                            renderer.material = swap.Replacement;
                        }
                    }
                }
                if (child.childCount > 0)
                {
                    replaceTileMaterials(theme, child);
                }
            }
        }
    }

    void enableRandomLayers(TiledMap map)
    {
        Utils.EnableRandomLayers(map.transform);
    }

    #region Cutscenes
    /// <summary>
    /// Registers the player team and, when one was spawned, the boss, so cutscenes can address them
    /// by team.
    /// </summary>
    protected void RegisterCutsceneCharacters()
    {
        GameEvents.Events.instance.Raise(new GameEvents.RegisterCutsceneCharactersEvent()
        {
            Characters = ArenaManager.GetTeam("Player"),
            Team = Cutscene.Team.Player
        });

        if (boss != null)
        {
            GameEvents.Events.instance.Raise(new GameEvents.RegisterCutsceneCharactersEvent()
            {
                Characters = new System.Collections.Generic.List<Character>() { boss },
                Team = Cutscene.Team.Boss
            });
        }
    }

    /// <summary>
    /// Raises a cutscene only when the mission has an objective and the matching ID is non-empty.
    /// Missing IDs are silently skipped.
    /// </summary>
    protected void ShowCutscene(MissionCutscene cutscene)
    {
        Debug.LogFormat("ShowCutscene has mission obj {0}", mission != null && mission.Objective != null);
        if (mission != null && mission.Objective != null)
        {
            switch (cutscene)
            {
                case MissionCutscene.Start:
                    if (!string.IsNullOrEmpty(mission.Objective.Asset.CutsceneIdStart))
                    {
                        GameEvents.Events.instance.Raise(new GameEvents.ShowCutsceneEvent() { ID = mission.Objective.Asset.CutsceneIdStart });
                    }
                    break;
                case MissionCutscene.PreBoss:
                    if (!string.IsNullOrEmpty(mission.Objective.Asset.CutsceneIdPreBoss))
                    {
                        GameEvents.Events.instance.Raise(new GameEvents.ShowCutsceneEvent() { ID = mission.Objective.Asset.CutsceneIdPreBoss });
                    }
                    break;
                case MissionCutscene.PostBoss:
                    if (!string.IsNullOrEmpty(mission.Objective.Asset.CutsceneIdPostBoss))
                    {
                        GameEvents.Events.instance.Raise(new GameEvents.ShowCutsceneEvent() { ID = mission.Objective.Asset.CutsceneIdPostBoss });
                    }
                    break;
            }
        }
    }
    #endregion

    public Mission CurrentMission { get { return mission; } }
}
