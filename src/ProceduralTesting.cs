/*
 * Test scene for procedurally generated missions. Awake seeds Unity's random generator.
 * SetupMission builds a mission from the inspector settings, picks a random zone and sub for the
 * global objective, assigns a window, and publishes the mission as GameState.CurrentMission. It
 * then waits for the base setup before raising the scene start and camera unlock events. Start
 * only announces that the scene was loaded, and team spawning is left empty.
 */
using System;
using System.Collections;
using UnityEngine;

public class ProceduralTesting : MissionManagerStatic
{
    [SerializeField]
    private int seed;
    [SerializeField]
    private RoomSetAsset roomSet;
    [SerializeField]
    private ThemeAsset theme;
    [SerializeField]
    private WindowAsset windowAsset;
    [SerializeField]
    private WindowEffectsAsset effectsAsset;
    [SerializeField]
    private RubbleTypeAsset rubbleAsset;
    [SerializeField]
    private SubAsset subAsset;
    [SerializeField]
    private Character.Faction faction;
    [SerializeField]
    private MissionType missionType;
    [SerializeField]
    private Mission.Difficulty difficulty;
    [SerializeField]
    private FacilityAsset facility;
    [SerializeField]
    private MissionEncounter.Outcome Outcome;



    [SerializeField]
    private MissionAsset MissionAsset;


    /// <summary>
    /// Set seed if not set in editor
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        // Zero means unset: the current UTC ticks, truncated to int, become the seed and are
        // stored back in the field; a non-zero inspector value makes UnityEngine.Random repeat the
        // same sequence each run.
        if (seed == 0)
        {
            seed = (int)DateTime.UtcNow.Ticks;
        }

        UnityEngine.Random.InitState(seed);
    }

    /// <summary>
    /// Overrides the base Start without calling it, so raising SceneWasLoadedEvent is all that
    /// happens here.
    /// </summary>
    protected override void Start()
    {
        GameEvents.Events.instance.Raise(new GameEvents.SceneWasLoadedEvent());
    }

    /// <summary>
    /// Setup a mission and its window, then start the scene
    /// </summary>
    /// <returns></returns>
    public override IEnumerator SetupMission()
    {
        // A difficulty of None is replaced by Hard before the builder sees it.
        if (difficulty == Mission.Difficulty.None)
        {
            difficulty = Mission.Difficulty.Hard;
        }

        // The zone and the sub are picked at random from the full asset lists.
        GameState.CurrentObjective = Objective.New(new Zone() { Asset = Utils.GetRandom<ZoneAsset>(AssetFinder.AllZones) });
        GameState.CurrentObjective.Inventory.AddSub(new Sub() { Asset = Utils.GetRandom<SubAsset>(AssetFinder.AllSubs) });

        var missionBuilder = new MissionBuilder() { Difficulty = difficulty, MissionType = missionType, Faction = faction, Facility = facility, ThemeAsset = theme, EncounterOutcome = Outcome, Asset = this.MissionAsset };
        this.mission = missionBuilder.Mission;

        // Final missions get a fresh Objective in place of whatever the builder set.
        if (missionType == MissionType.Final)
        {
            this.mission.Objective = new Objective();
        }

        // Each window part uses the inspector asset when one is set, otherwise a default: a random
        // frame from the theme, the window effect for no mission type and map area, and a random
        // rubble asset. Without a theme, the frame is read from the mission's existing window.
        this.mission.Theme.Window = new Window()
        {
            WindowAsset = theme != null ? Utils.GetRandom(theme.Frames) : mission.Theme.Window.WindowAsset,
            EffectsAsset = effectsAsset == null ? MissionUtils.GetWindowEffect(MissionType.None, MapAreaType.None) : effectsAsset,
            RubbleAsset = rubbleAsset == null ? Utils.GetRandom(AssetFinder.AllWindowRubble) : rubbleAsset
        };

        GameState.CurrentMission = this.mission;
        Debug.Log("mission " + mission.NameDisplay);

        // The base setup runs to completion before the scene start and camera unlock events are
        // raised.
        yield return StartCoroutine(base.SetupMission());
        GameEvents.Events.instance.Raise(new GameEvents.SceneStartEvent());

        GameEvents.Events.instance.Raise(new GameEvents.LockCameraEvent() { Locked = false });
    }

    /// <summary>
    /// Empty override, so this scene spawns no team of its own.
    /// </summary>
    protected override void spawnTeam()
    {
    }

    /// <summary>
    /// Raises the battle start and a second camera unlock; SetupMission already raised one.
    /// </summary>
    protected override void startBattle()
    {
        GameEvents.Events.instance.Raise(new GameEvents.StartBattleEvent());
        GameEvents.Events.instance.Raise(new GameEvents.LockCameraEvent() { Locked = false });
    }
}
