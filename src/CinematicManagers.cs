/*
 * Turns game events into achievement and stat calls, raises events when the battle alert level
 * changes, and plays queued cinematics one at a time. AchievementsManager listens on
 * GameEvents.Events and maps level-ups, mission summaries, purchases, objectives and explicit
 * achievement events to achievement ids and stat names. It sends them through its public delegate
 * fields, which Awake binds to logging lambdas, and a repair event re-derives achievements and the
 * casualties stat from the loaded save. AlertLevelManager polls BattleManager.AlertLevel once a
 * second and raises alert-level and map-refresh events only when it differs from the stored level.
 * CinematicManager queues each CinematicEvent's Cinematic and, after a scene starts, drains the
 * queue in a coroutine that hides the HUD, raises start, spotlight, message, focus and end events
 * around each cinematic, and shows the HUD again when the queue is empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Singleton that survives scene loads; every achievement and stat report below goes through
/// TriggerAchievement and TrackAchievementStat, so rebinding those fields changes where all checks
/// report.
/// </summary>
public class AchievementsManager : MonoBehaviour
{
    private delegate void APIConnection();
    public delegate void TriggerAchievementDelegate(string apiName);
    public delegate void TrackAchievementStatDelegate(string statApiName, int statDelta);
    public delegate void AchivementsDelegate();
    public static AchievementsManager instance;
    public uint AppId;
    public string gogClientId;
    public string gogClientSecret;
    private bool isInitialized = false;
    /// <summary>
    /// Update calls this one every frame and OnDestroy calls the next one once, so both must be
    /// bound before those run, which Awake does through nullBindDelegates.
    /// </summary>
    private APIConnection updateAPIConnection;
    private APIConnection destroyAPIConnection;
    /// <summary>
    /// Public so other code can invoke or rebind them; processObjective is the only caller here
    /// that checks TriggerAchievement for null before calling it.
    /// </summary>
    public AchievementsManager.TriggerAchievementDelegate TriggerAchievement;
    public AchievementsManager.TrackAchievementStatDelegate TrackAchievementStat;
    public AchievementsManager.AchivementsDelegate ResetAchivementsAndStats;
    public AchievementsManager.AchivementsDelegate CheckAchievementList;

    private void Awake()
    {
        // The first instance to wake becomes the singleton and is kept across scene loads; any
        // later copy destroys its own GameObject and returns before binding delegates.
        if (AchievementsManager.instance == (UnityEngine.Object)null)
        {
            AchievementsManager.instance = this;
            UnityEngine.Object.DontDestroyOnLoad((UnityEngine.Object)this.gameObject);
        }
        else if (AchievementsManager.instance != (UnityEngine.Object)this)
        {
            UnityEngine.Object.Destroy((UnityEngine.Object)this.gameObject);
            return;
        }
        UnityEngine.Debug.LogWarning((object)"No preprocessor conditonal detected for Achievements API. This should only happen for Itch.");
        // Must run before the first Update, which calls updateAPIConnection with no null check.
        this.nullBindDelegates();
    }

    private void Update() => this.updateAPIConnection();

    private void OnDestroy() => this.destroyAPIConnection();

    /// <summary>
    /// Logs and hands off to a coroutine so the checks run a frame after the level-up event.
    /// </summary>
    private void checkLevelUpAchievements(GameEvents.LevelUpEvent e)
    {
        UnityEngine.Debug.Log((object)string.Concat((object)"checkLevelUpAchievements ", (object)e.NewClass, (object)"   ", (object)e.StatsChange.Class));
        this.StartCoroutine(this.checkLevelUpAsync(e));
    }

    private IEnumerator checkLevelUpAsync(GameEvents.LevelUpEvent e)
    {
        // Waits one frame before reading the character, so the checks see its stats as they stand
        // on the next frame rather than at the moment the event is raised.
        yield return (object)null;
        this.checkCharacterStatAchievements(e.Character);
        // Picks the achievement suffix from the class of the stats change; Swashbuckler uses
        // SWASH, and any class type not listed here triggers no class achievement.
        switch (e.StatsChange.Class)
        {
            case Character.ClassType.Assault:
                this.checkClassAchievements("ASSAULT", e.Character, e.NewClass);
                break;
            case Character.ClassType.Deadeye:
                this.checkClassAchievements("DEADEYE", e.Character, e.NewClass);
                break;
            case Character.ClassType.Saboteur:
                this.checkClassAchievements("SABOTEUR", e.Character, e.NewClass);
                break;
            case Character.ClassType.Soldier:
                this.checkClassAchievements("SOLDIER", e.Character, e.NewClass);
                break;
            case Character.ClassType.Warden:
                this.checkClassAchievements("WARDEN", e.Character, e.NewClass);
                break;
            case Character.ClassType.Wildcat:
                this.checkClassAchievements("WILDCAT", e.Character, e.NewClass);
                break;
            case Character.ClassType.Wrecker:
                this.checkClassAchievements("WRECKER", e.Character, e.NewClass);
                break;
            case Character.ClassType.Butcher:
                this.checkClassAchievements("BUTCHER", e.Character, e.NewClass);
                break;
            case Character.ClassType.Swashbuckler:
                this.checkClassAchievements("SWASH", e.Character, e.NewClass);
                break;
        }
    }

    private void checkClassAchievements(string className, Character character, bool isNewClass)
    {
        className = className.ToUpper();
        // Unlock needs both a newly gained class and at least one class point. Example: isNewClass
        // true with ClassPoints 5 fires CLASS_UNLOCK_X and then CLASS_MAX_X; isNewClass false with
        // ClassPoints 3 fires neither.
        if (isNewClass && character.Stats.ClassPoints > 0)
            this.TriggerAchievement("CLASS_UNLOCK_" + className);
        int classPoints = character.Stats.ClassPoints;
        // Together these conditions return for any value below 5, so the max achievement needs
        // ClassPoints of 5 or more.
        if (classPoints <= 0 || classPoints < 5)
            return;
        this.TriggerAchievement("CLASS_MAX_" + className);
    }

    /// <summary>
    /// Each of the five stats is tested on its own, so one level-up can fire several STAT_MAX ids.
    /// </summary>
    private void checkCharacterStatAchievements(Character character)
    {
        if (this.isCharacterStatMaxed(character, PlayerStat.Type.Constitution))
            this.TriggerAchievement("STAT_MAX_CONSTITUTION");
        if (this.isCharacterStatMaxed(character, PlayerStat.Type.Awareness))
            this.TriggerAchievement("STAT_MAX_AWARENESS");
        if (this.isCharacterStatMaxed(character, PlayerStat.Type.Reaction))
            this.TriggerAchievement("STAT_MAX_REACTION");
        if (this.isCharacterStatMaxed(character, PlayerStat.Type.Speed))
            this.TriggerAchievement("STAT_MAX_SPEED");
        if (!this.isCharacterStatMaxed(character, PlayerStat.Type.Grit))
            return;
        this.TriggerAchievement("STAT_MAX_GRIT");
    }

    /// <summary>
    /// A stat counts as maxed at 5 or above; the repair pass reuses this same threshold.
    /// </summary>
    private bool isCharacterStatMaxed(Character character, PlayerStat.Type stat) => character.GetStatValue(stat) >= 5;

    private void checkStatAchievements(GameEvents.MissionSummaryEvent e)
    {
        // Missions flagged SkipStats contribute nothing, including the survivor achievements
        // below.
        if (e.SkipStats)
            return;
        Debug.Log((object)"checkStatAchievements");
        this.TrackAchievementStat("enemy_kills", e.Kills);
        this.TrackAchievementStat("hat_tricks", e.HatTricks);
        this.TrackAchievementStat("casualties", e.PlayersLost);
        this.TrackAchievementStat("damage_dealt", e.Damage);
        // Any positive Win counts as one win; zero or a negative value counts as one loss.
        if (e.Win > 0)
            this.TrackAchievementStat("mission_wins", 1);
        else
            this.TrackAchievementStat("mission_losses", 1);
        // Survivor achievements need a win with exactly one survivor. Example: three lost and one
        // survived with a win gives LAST_ONE_STANDING; none lost and one survived with a win gives
        // SOLO_COMMANDO.
        if (e.PlayersSurvived != 1 || e.Win <= 0)
            return;
        if (e.PlayersLost == 0)
            this.TriggerAchievement("SOLO_COMMANDO");
        else
            this.TriggerAchievement("LAST_ONE_STANDING");
    }

    private void checkAchievementsForPurchase(GameEvents.BuyPurchaseableEvent e)
    {
        // Only a purchased Character whose IsMerc is false counts; other purchaseables return
        // early.
        if (!(e.Purchaseable is Character purchaseable) || purchaseable.IsMerc)
            return;
        this.TriggerAchievement("FREE_SLAVE_X_ONE");
    }

    /// <summary>
    /// Upper-cases the event id so it matches the upper-case achievement ids used throughout this
    /// class.
    /// </summary>
    private void checkAchievementEvent(GameEvents.GameAchievementEvent e) => this.TriggerAchievement(e.eventId.ToUpper());

    private void onObjectiveCompleted(GameEvents.ObjectiveCompletedEvent e) => this.processObjective(e.Objective, e.Status);

    private void processObjective(Objective objective, Objective.Status status)
    {
        // Only completed objectives count; onRepairAchievements also feeds saved objectives
        // through here and relies on this filter.
        if (status != Objective.Status.Completed)
            return;
        // Story ids use the objective asset's ZoneLevel, while Plasma and Sub use the zone's
        // UnlockLevel. Example: a completed Plasma objective in a zone with UnlockLevel 3 triggers
        // PLASMA_3; other reward types trigger nothing.
        switch (objective.Asset.Reward)
        {
            case Objective.RewardType.Story:
                if (this.TriggerAchievement == null)
                    break;
                this.TriggerAchievement(string.Format("OBJ_{0}", (object)objective.Asset.ZoneLevel));
                break;
            case Objective.RewardType.Plasma:
                if (this.TriggerAchievement == null)
                    break;
                this.TriggerAchievement(string.Format("PLASMA_{0}", (object)objective.Zone.UnlockLevel));
                break;
            case Objective.RewardType.Sub:
                if (this.TriggerAchievement == null)
                    break;
                this.TriggerAchievement(string.Format("SUB_{0}", (object)objective.Zone.UnlockLevel));
                break;
        }
    }

    private void onRepairAchievements(GameEvents.RepairAchievementsEvent e)
    {
        if (GameState.BaseInventory == null)
            return; // no save loaded (a convention or balance mission): nothing to repair from
        List<Character> team = GameState.BaseInventory.Team;
        // Union drops duplicates, so a character lost in both the base inventory and the current
        // objective is counted once.
        IEnumerable<Character> collection = GameState.BaseInventory.Lost;
        if (GameState.CurrentObjective != null)
            collection = collection.Union<Character>((IEnumerable<Character>)GameState.CurrentObjective.Inventory.Lost);
        // Raises the casualties stat up to the local lost count when the reported value is lower;
        // repairStat never sends a negative change.
        this.repairStat("casualties", collection.Count<Character>());
        // Checks each team member and each lost character once; every repairAchievement call
        // evaluates its lambda at once, before the next character is taken.
        foreach (Character character in team.Union<Character>(collection))
        {
            Character localCharacter = character;
            this.repairAchievement("STAT_MAX_CONSTITUTION", (Func<bool>)(() => this.isCharacterStatMaxed(localCharacter, PlayerStat.Type.Constitution)));
            this.repairAchievement("STAT_MAX_AWARENESS", (Func<bool>)(() => this.isCharacterStatMaxed(localCharacter, PlayerStat.Type.Awareness)));
            this.repairAchievement("STAT_MAX_REACTION", (Func<bool>)(() => this.isCharacterStatMaxed(localCharacter, PlayerStat.Type.Reaction)));
            this.repairAchievement("STAT_MAX_SPEED", (Func<bool>)(() => this.isCharacterStatMaxed(localCharacter, PlayerStat.Type.Speed)));
            this.repairAchievement("STAT_MAX_GRIT", (Func<bool>)(() => this.isCharacterStatMaxed(localCharacter, PlayerStat.Type.Grit)));
            // The class checks read GetStatValue for the class type with the same threshold of 5,
            // rather than the ClassPoints value the level-up path reads.
            this.repairAchievement("CLASS_MAX_ASSAULT", (Func<bool>)(() => localCharacter.GetStatValue(Character.ClassType.Assault) >= 5));
            this.repairAchievement("CLASS_MAX_DEADEYE", (Func<bool>)(() => localCharacter.GetStatValue(Character.ClassType.Deadeye) >= 5));
            this.repairAchievement("CLASS_MAX_SABOTEUR", (Func<bool>)(() => localCharacter.GetStatValue(Character.ClassType.Saboteur) >= 5));
            this.repairAchievement("CLASS_MAX_SOLDIER", (Func<bool>)(() => localCharacter.GetStatValue(Character.ClassType.Soldier) >= 5));
            this.repairAchievement("CLASS_MAX_WARDEN", (Func<bool>)(() => localCharacter.GetStatValue(Character.ClassType.Warden) >= 5));
            this.repairAchievement("CLASS_MAX_WILDCAT", (Func<bool>)(() => localCharacter.GetStatValue(Character.ClassType.Wildcat) >= 5));
            this.repairAchievement("CLASS_MAX_WRECKER", (Func<bool>)(() => localCharacter.GetStatValue(Character.ClassType.Wrecker) >= 5));
            this.repairAchievement("CLASS_MAX_SWASH", (Func<bool>)(() => localCharacter.GetStatValue(Character.ClassType.Swashbuckler) >= 5));
            this.repairAchievement("CLASS_MAX_BUTCHER", (Func<bool>)(() => localCharacter.GetStatValue(Character.ClassType.Butcher) >= 5));
        }
        // Each link of the save chain is null-checked, so a missing save, world map or objective
        // list skips the objective replay.
        if ((UnityEngine.Object)GameState.instance != (UnityEngine.Object)null && GameState.instance.SaveData != null && (GameState.instance.SaveData.WorldMap != null && GameState.instance.SaveData.WorldMap.PreviousObjectives != null))
        {
            // Replays saved objectives through processObjective, which triggers the reward
            // achievement for completed ones without consulting IsAchieved.
            foreach (Objective previousObjective in GameState.instance.SaveData.WorldMap.PreviousObjectives)
                this.processObjective(previousObjective, previousObjective.ObjectiveStatus);
        }
    }

    private void repairAchievement(string achievementId, Func<bool> shouldHaveAchieved)
    {
        // Short-circuits, so the predicate is not evaluated for an achievement already reported as
        // achieved.
        if (this.IsAchieved(achievementId) || !shouldHaveAchieved())
            return;
        this.TriggerAchievement(achievementId);
    }

    private void repairStat(string statId, int localValue)
    {
        // Sends only the difference. Example: local 7 against a reported 4 tracks +3; a local
        // value of 4 or less sends nothing.
        int stat = this.GetStat(statId);
        if (localValue <= stat)
            return;
        this.TrackAchievementStat(statId, localValue - stat);
    }

    private void OnEnable()
    {
        // Each listener added here has a matching RemoveListener in OnDisable, which passes a new
        // delegate for the same method, so keep both lists in step when adding handlers.
        GameEvents.Events.instance.AddListener<GameEvents.LevelUpEvent>(new GameEvents.Events.EventDelegate<GameEvents.LevelUpEvent>(this.checkLevelUpAchievements));
        GameEvents.Events.instance.AddListener<GameEvents.MissionSummaryEvent>(new GameEvents.Events.EventDelegate<GameEvents.MissionSummaryEvent>(this.checkStatAchievements));
        GameEvents.Events.instance.AddListener<GameEvents.GameAchievementEvent>(new GameEvents.Events.EventDelegate<GameEvents.GameAchievementEvent>(this.checkAchievementEvent));
        GameEvents.Events.instance.AddListener<GameEvents.BuyPurchaseableEvent>(new GameEvents.Events.EventDelegate<GameEvents.BuyPurchaseableEvent>(this.checkAchievementsForPurchase));
        GameEvents.Events.instance.AddListener<GameEvents.RepairAchievementsEvent>(new GameEvents.Events.EventDelegate<GameEvents.RepairAchievementsEvent>(this.onRepairAchievements));
        GameEvents.Events.instance.AddListener<GameEvents.ObjectiveCompletedEvent>(new GameEvents.Events.EventDelegate<GameEvents.ObjectiveCompletedEvent>(this.onObjectiveCompleted));
    }

    private void OnDisable()
    {
        GameEvents.Events.instance.RemoveListener<GameEvents.LevelUpEvent>(new GameEvents.Events.EventDelegate<GameEvents.LevelUpEvent>(this.checkLevelUpAchievements));
        GameEvents.Events.instance.RemoveListener<GameEvents.MissionSummaryEvent>(new GameEvents.Events.EventDelegate<GameEvents.MissionSummaryEvent>(this.checkStatAchievements));
        GameEvents.Events.instance.RemoveListener<GameEvents.GameAchievementEvent>(new GameEvents.Events.EventDelegate<GameEvents.GameAchievementEvent>(this.checkAchievementEvent));
        GameEvents.Events.instance.RemoveListener<GameEvents.BuyPurchaseableEvent>(new GameEvents.Events.EventDelegate<GameEvents.BuyPurchaseableEvent>(this.checkAchievementsForPurchase));
        GameEvents.Events.instance.RemoveListener<GameEvents.RepairAchievementsEvent>(new GameEvents.Events.EventDelegate<GameEvents.RepairAchievementsEvent>(this.onRepairAchievements));
        GameEvents.Events.instance.RemoveListener<GameEvents.ObjectiveCompletedEvent>(new GameEvents.Events.EventDelegate<GameEvents.ObjectiveCompletedEvent>(this.onObjectiveCompleted));
    }

    public bool ValidateAchievementId(string Id)
    {
        // Linear scan with case-sensitive string equality; returns false when no asset ID matches,
        // including when there are no assets.
        foreach (AchievementAsset allAchievement in AssetFinder.AllAchievements)
        {
            if (allAchievement.ID == Id)
                return true;
        }
        return false;
    }

    public void DebugListStats()
    {
    }

    private int GetStat(string statId) => 0;

    private bool IsAchieved(string achievementId) => false;

    private void nullBindDelegates()
    {
        // Update invokes this every frame, so it does nothing instead of logging.
        this.updateAPIConnection = (APIConnection)(() => {});
        this.destroyAPIConnection = (APIConnection)(() => UnityEngine.Debug.Log((object)"NullAchievements: Destroy API Connection"));
        // Trigger and stat calls only log the id and value; nothing is stored, so repeated
        // triggers log again each time.
        this.TriggerAchievement = (AchievementsManager.TriggerAchievementDelegate)(id => UnityEngine.Debug.Log((object)("NullAchievements: Trigger Achievement '" + id + "'")));
        this.TrackAchievementStat = (AchievementsManager.TrackAchievementStatDelegate)((id, val) => UnityEngine.Debug.Log((object)("NullAchievements: Track Stat '" + id + "' val: " + (object)val)));
        this.ResetAchivementsAndStats = (AchievementsManager.AchivementsDelegate)(() => UnityEngine.Debug.Log((object)"NullAchievements: Reset"));
        this.CheckAchievementList = (AchievementsManager.AchivementsDelegate)(() => UnityEngine.Debug.Log((object)"NullAchievements: Check Achievement List"));
    }
}

public class AlertLevelManager : MonoBehaviour
{
    /// <summary>
    /// Static, so shared by all instances and kept across scenes; it is written only by
    /// onAlertLevelChanged.
    /// </summary>
    public static AlertLevel currentLevel;

    private void Start() => this.StartCoroutine(this.watchAlertLevel());

    private IEnumerator watchAlertLevel()
    {
        // One WaitForSeconds is reused for every poll; the loop never ends on its own.
        WaitForSeconds delay = new WaitForSeconds(1f);
        while (true)
        {
            this.setAlertLevel(BattleManager.AlertLevel);
            yield return (object)delay;
        }
    }

    private void setAlertLevel(AlertLevel level)
    {
        // Compares against the stored level but does not write it; the raised event, once it
        // reaches this component's own listener, stores the level, and that stops the same change
        // from being raised again on the next poll.
        if (AlertLevelManager.currentLevel == level)
            return;
        GameEvents.Events.instance.Raise(new GameEvents.AlertLevelChangedEvent()
        {
            AlertLevel = level
        });
        // A map grid refresh follows every alert level change.
        GameEvents.Events.instance.Raise(new GameEvents.MapGridRefreshEvent());
    }

    private void OnEnable() => GameEvents.Events.instance.AddListener<GameEvents.AlertLevelChangedEvent>(new GameEvents.Events.EventDelegate<GameEvents.AlertLevelChangedEvent>(this.onAlertLevelChanged));

    private void OnDisable() => GameEvents.Events.instance.RemoveListener<GameEvents.AlertLevelChangedEvent>(new GameEvents.Events.EventDelegate<GameEvents.AlertLevelChangedEvent>(this.onAlertLevelChanged));

    private void onAlertLevelChanged(GameEvents.AlertLevelChangedEvent e) => AlertLevelManager.currentLevel = e.AlertLevel;
}

public class CinematicManager : MonoBehaviour
{
    /// <summary>
    /// Not kept across scene loads, unlike AchievementsManager; a duplicate destroys itself in
    /// Awake.
    /// </summary>
    private static CinematicManager instance;
    /// <summary>
    /// Filled by onCinematic and drained in arrival order by runCinematic.
    /// </summary>
    private Queue<GameEvents.Cinematic> cinematicQueue;
    private bool isStarted = false;
    private CameraFollow cam;
    /// <summary>
    /// Tracks whether this manager hid the HUD, so it is hidden once per queue drain and shown
    /// again only if it was hidden here.
    /// </summary>
    private bool isUiHidden = false;

    /// <summary>
    /// Set true while a queued cinematic plays and false after each drain, in Awake and in
    /// OnDisable; the loop also waits while it is true, so a value set through the public setter
    /// holds playback back.
    /// </summary>
    public static bool IsRunning { get; set; }

    private Vector3 cameraPosition => new Vector3(Camera.main.transform.position.x, Camera.main.transform.position.y, 0.0f);

    private void Awake()
    {
        if (CinematicManager.instance == (UnityEngine.Object)null)
        {
            CinematicManager.instance = this;
        }
        else if ((UnityEngine.Object)CinematicManager.instance != (UnityEngine.Object)this)
        {
            UnityEngine.Object.Destroy((UnityEngine.Object)this.gameObject);
            return;
        }
        // Looked up once; the refocus wait below checks it for null.
        this.cam = UnityEngine.Object.FindObjectOfType<CameraFollow>();
        this.cinematicQueue = new Queue<GameEvents.Cinematic>();
        CinematicManager.IsRunning = false;
    }

    private void OnEnable()
    {
        GameEvents.Events.instance.AddListener<GameEvents.SceneStartEvent>(new GameEvents.Events.EventDelegate<GameEvents.SceneStartEvent>(this.onSceneStart));
        GameEvents.Events.instance.AddListener<GameEvents.CinematicEvent>(new GameEvents.Events.EventDelegate<GameEvents.CinematicEvent>(this.onCinematic));
        GameEvents.Events.instance.AddListener<GameEvents.TacticalCompletedEvent>(new GameEvents.Events.EventDelegate<GameEvents.TacticalCompletedEvent>(this.onTacticalCompleted));
        GameEvents.Events.instance.AddListener<GameEvents.CinematicDialogStartEvent>(new GameEvents.Events.EventDelegate<GameEvents.CinematicDialogStartEvent>(this.onCinematicDialogStart));
        GameEvents.Events.instance.AddListener<GameEvents.CinematicDialogEndEvent>(new GameEvents.Events.EventDelegate<GameEvents.CinematicDialogEndEvent>(this.onCinematicDialogEnd));
    }

    private void OnDisable()
    {
        CinematicManager.IsRunning = false;
        GameEvents.Events.instance.RemoveListener<GameEvents.SceneStartEvent>(new GameEvents.Events.EventDelegate<GameEvents.SceneStartEvent>(this.onSceneStart));
        GameEvents.Events.instance.RemoveListener<GameEvents.CinematicEvent>(new GameEvents.Events.EventDelegate<GameEvents.CinematicEvent>(this.onCinematic));
        GameEvents.Events.instance.RemoveListener<GameEvents.TacticalCompletedEvent>(new GameEvents.Events.EventDelegate<GameEvents.TacticalCompletedEvent>(this.onTacticalCompleted));
        GameEvents.Events.instance.RemoveListener<GameEvents.CinematicDialogStartEvent>(new GameEvents.Events.EventDelegate<GameEvents.CinematicDialogStartEvent>(this.onCinematicDialogStart));
        GameEvents.Events.instance.RemoveListener<GameEvents.CinematicDialogEndEvent>(new GameEvents.Events.EventDelegate<GameEvents.CinematicDialogEndEvent>(this.onCinematicDialogEnd));
    }

    private void Start()
    {
    }

    private void onSceneStart(GameEvents.SceneStartEvent e)
    {
        this.isStarted = true;
        // Each SceneStartEvent starts another runCinematic coroutine.
        this.StartCoroutine(this.runCinematic());
    }

    private void onTacticalCompleted(GameEvents.TacticalCompletedEvent e)
    {
    }

    private void onCinematic(GameEvents.CinematicEvent e) => this.cinematicQueue.Enqueue(e.Cinematic);

    /// <summary>
    /// Dialog cutscenes raise start and end events with no Cinematic set, unlike those raised by
    /// runCinematic, and touch neither IsRunning nor the queue.
    /// </summary>
    private void onCinematicDialogStart(GameEvents.CinematicDialogStartEvent e) => this.playCutscene();

    private void onCinematicDialogEnd(GameEvents.CinematicDialogEndEvent e) => this.endCutscene();

    private void playCutscene() => GameEvents.Events.instance.Raise(new GameEvents.CinematicStartEvent());

    private void endCutscene() => GameEvents.Events.instance.Raise(new GameEvents.CinematicEndEvent());

    private IEnumerator runCinematic()
    {
        yield return (object) new WaitForSeconds(2f);
        while (true)
        {
            // Blocks while a run is marked active or the main menu is open; cinematics enqueued
            // meanwhile wait in the queue.
            while (CinematicManager.IsRunning || MainMenu.IsOpen)
                yield return (object) null;
            while (this.cinematicQueue.Count > 0)
            {
                GameEvents.Cinematic cinematic = this.cinematicQueue.Dequeue();
                // A skipped cinematic gets no start, spotlight, message or focus events and does
                // not hide the HUD; OnSkipComplete runs in place of OnComplete when set, so only
                // one of the two is called.
                if (cinematic.Skip != null && cinematic.Skip())
                {
                    Debug.Log((object) string.Format("Skip {0} cinematic with {1}", (object)cinematic.CinematicType, (object)cinematic.Message));
                    if (cinematic.OnSkipComplete != null)
                        cinematic.OnSkipComplete();
                    else if (cinematic.OnComplete != null)
                        cinematic.OnComplete();
                    GameEvents.Events.instance.Raise(new GameEvents.CinematicEndEvent()
                    {
                        Cinematic = cinematic
                    });
                }
                else
                {
					Debug.LogFormat("Show {0} cinematic with {1} and focus {2}", new object[] { cinematic.CinematicType, cinematic.Message, cinematic.FocusOn});
                    CinematicManager.IsRunning = true;
                    // The HUD is hidden only for the first shown cinematic of a drain and stays
                    // hidden until the queue empties.
                    if (!this.isUiHidden)
                    {
                        this.isUiHidden = true;
                        GameEvents.Events.instance.Raise(new GameEvents.HideHUDEvent()
                        {
                            Visible = false
                        });
                    }
                    GameEvents.Events.instance.Raise(new GameEvents.CinematicStartEvent()
                    {
                        Cinematic = cinematic
                    });
                    if (cinematic.OnStart != null)
                        cinematic.OnStart();
                    // Spotlights go on the origin and on each target; the matching
                    // SpotlightOffEvents are raised after OnComplete.
                    if (cinematic.SpotlightsOn && cinematic.Origin != null)
                        GameEvents.Events.instance.Raise(new GameEvents.SpotlightOnEvent()
                        {
                            Target = cinematic.Origin
                        });
                    if (cinematic.SpotlightsOn && cinematic.Targets != null)
                    {
                        foreach (IEntity target in cinematic.Targets)
                            GameEvents.Events.instance.Raise(new GameEvents.SpotlightOnEvent()
                            {
                                Target = target
                            });
                    }
                    GameEvents.Events.instance.Raise(new GameEvents.CinematicShowMessageEvent()
                    {
                        Cinematic = cinematic
                    });
                    // Only the two enemy-sighting types shake, for 0.5 s at strength 0.1.
                    if (cinematic.CinematicType == GameEvents.Cinematic.Type.EnemySpotted || cinematic.CinematicType == GameEvents.Cinematic.Type.NewEnemySighted)
                        GameEvents.Events.instance.Raise(new GameEvents.FireRumbleEvent()
                        {
                            RumbleDuration = 0.5f,
                            RumbleStrength = 0.1f
                        });
                    switch (cinematic.FocusOn)
                    {
                        // Both needs OriginLocation to have a value, since Value on an empty
                        // nullable throws; an empty TargetLocations gives Vector3.zero through
                        // FirstOrDefault.
                        case GameEvents.Cinematic.Focus.Both:
                            GameEvents.Events.instance.Raise(new GameEvents.FocusOnTargetEvent()
                            {
                                Origin = cinematic.OriginLocation.Value,
                                Target = cinematic.TargetLocations.FirstOrDefault<Vector3>(),
                                PanTime = cinematic.PanTime
                            });
                            yield return (object) new WaitForSeconds(cinematic.PanTime);
                            break;
                        case GameEvents.Cinematic.Focus.Origin:
                            // Origin pans and waits only when the location is set and visible in
                            // the current mission; otherwise there is no focus event and no wait.
                            if (cinematic.OriginLocation.HasValue)
                            {
                                if (GameState.CurrentMission.IsVisible(cinematic.OriginLocation.Value))
                                {
                                    GameEvents.Events.instance.Raise(new GameEvents.FocusOnEvent()
                                    {
                                        Location = new Vector3?(cinematic.OriginLocation.Value),
                                        PanTime = new float?(cinematic.PanTime),
                                        VisibleOnly = cinematic.VisibleOnly
                                    });
                                    yield return (object) new WaitForSeconds(cinematic.PanTime);
                                }
                            }
                            break;
                        case GameEvents.Cinematic.Focus.Target:
                            // Target uses First, so TargetLocations must hold at least one
                            // location; the wait adds 0.25 s to the pan, so PanTime 1 waits 1.25 s
                            // before logging where the camera actually is.
                            GameEvents.Events.instance.Raise(new GameEvents.FocusOnEvent()
                            {
                                Location = new Vector3?(cinematic.TargetLocations.First<Vector3>()),
                                PanTime = new float?(cinematic.PanTime),
                                VisibleOnly = cinematic.VisibleOnly
                            });
                            yield return (object) new WaitForSeconds(cinematic.PanTime + 0.25f);
                            Debug.LogFormat("cinematic focus on {0} and actual {1} after {2} s", new object[]
                            {
              (object) cinematic.TargetLocations.First<Vector3>(),
              (object) this.cam.transform.position,
              (object) cinematic.PanTime
                            });
                            break;
                    }
                    // WaitUntil is polled once per frame and gates OnFocus.
                    if (cinematic.WaitUntil != null)
                    {
                        while (!cinematic.WaitUntil())
                            yield return (object) null;
                    }
                    if (cinematic.OnFocus != null)
                        cinematic.OnFocus();
                    // YieldUntil, when set, replaces the fixed Delay as the hold time for the
                    // message.
                    if (cinematic.YieldUntil != null)
                    {
                        while (!cinematic.YieldUntil())
                            yield return (object) null;
                    }
                    else
                        yield return (object) new WaitForSeconds(cinematic.Delay);
                    // A main menu opened during the hold delays OnComplete and the teardown until
                    // it closes.
                    while (MainMenu.IsOpen)
                        yield return (object) null;
                    if (cinematic.OnComplete != null)
                        cinematic.OnComplete();
                    GameEvents.Events.instance.Raise(new GameEvents.CinematicHideMessageEvent()
                    {
                        Cinematic = cinematic
                    });
                    if (cinematic.SpotlightsOn && cinematic.Origin != null)
                        GameEvents.Events.instance.Raise(new GameEvents.SpotlightOffEvent()
                        {
                            Target = cinematic.Origin
                        });
                    if (cinematic.SpotlightsOn && cinematic.Targets != null)
                    {
                        foreach (IEntity target in cinematic.Targets)
                            GameEvents.Events.instance.Raise(new GameEvents.SpotlightOffEvent()
                            {
                                Target = target
                            });
                    }
                    // Refocus happens only after the last queued cinematic; this runs after
                    // OnComplete, so a cinematic enqueued by that callback skips it.
                    if (this.cinematicQueue.Count == 0)
                    {
                        Vector3? nullable = new Vector3?();
                        Character target = cinematic != null && cinematic.Targets != null && (cinematic.Targets.Count > 0 && cinematic.Targets.First<IEntity>() is Character) ? cinematic.Targets.First<IEntity>() as Character : (Character) null;
                        // No refocus when the first target is a character below HealthMax that has
                        // the Mend special; otherwise focus goes to the visible current attacker,
                        // else to the origin location, else nowhere.
                        if (target == null || target.Health >= target.HealthMax || !target.HasSpecial(UsableSpecial.Mend))
                        {
                            if (BattleManager.CurrentAttacker != null && BattleManager.CurrentAttacker.IsVisible)
                            {
                                GameEvents.Events.instance.Raise(new GameEvents.FocusOnEvent()
                                {
                                    Character = BattleManager.CurrentAttacker
                                });
                                nullable = new Vector3?(BattleManager.CurrentAttacker.Position);
                            }
                            else if (cinematic.OriginLocation.HasValue)
                            {
                                GameEvents.Events.instance.Raise(new GameEvents.FocusOnEvent()
                                {
                                    Location = cinematic.OriginLocation
                                });
                                nullable = cinematic.OriginLocation;
                            }
                        }
                        if (nullable.HasValue && this.cam != (UnityEngine.Object)null)
                        {
                            // Waits 0.5 s, or 2 s when the new focus point is more than 30 units
                            // from the centre of the camera's visible bounds, so a point 40 units
                            // away waits 2 s; with no focus point or camera there is no wait.
                            float seconds = 0.5f;
                            if ((double)Vector3.Distance(nullable.Value, this.cam.CameraVisibleBounds.center) > 30.0)
                                seconds = 2f;
                            yield return (object) new WaitForSeconds(seconds);
                        }
                    }
                    GameEvents.Events.instance.Raise(new GameEvents.CinematicEndEvent()
                    {
                        Cinematic = cinematic
                    });
                    // One frame passes between consecutive cinematics.
                    yield return (object) null;
                }
            }
            // After the queue empties, one frame passes, the HUD is shown again if this drain hid
            // it, and IsRunning is cleared; with an empty queue this pass repeats every two
            // frames.
            yield return (object) null;
            if (this.isUiHidden)
            {
                this.isUiHidden = false;
                GameEvents.Events.instance.Raise(new GameEvents.HideHUDEvent()
                {
                    Visible = true
                });
            }
            CinematicManager.IsRunning = false;
            yield return (object) null;
        }
    }
}
