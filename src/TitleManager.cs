/*
 * Runs the title-screen scene as a staged, idle mission instead of a battle. After the scene loads
 * it waits for the pool, loads the temp save, themes the map and spawns a sub and a small team at
 * random player spawn points. StartMonitoring then sets the team patrolling and sends the runner
 * transform wandering between spawn positions, for the camera to follow. Each hop asks A* for a
 * path, tweens the runner along it, waits two seconds and picks the next point. Opening the menu
 * pauses the runner's tweens and closing it resumes them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using DG.Tweening;
using Pathfinding;
using Tiled2Unity;
using UnityEngine;
using Random = UnityEngine.Random;
using Debug = UnityEngine.Debug;

public class TitleManager : MissionManagerStatic
{
    /// <summary>
    /// Only one instance stays alive; a second TitleManager destroys its own GameObject in Awake.
    /// </summary>
    private static TitleManager instance;
    [SerializeField]
    private MissionAsset asset;
    [SerializeField]
    private Transform runner;
    [SerializeField]
    private GameObject playerPrefab;
    [SerializeField]
    private ThemeAsset themeAsset;
    /// <summary>
    /// Exposes the runner for other code to follow; it is null while no instance exists.
    /// </summary>
    public static Transform Target => instance != null ? instance.runner : null;
    
    private Transform[] playerSpawnPoints;
    private Transform subSpawnPoint;

    /// <summary>
    /// Points where team members were actually placed. SetupMission fills it, and it is the first
    /// pool of wander targets.
    /// </summary>
    private List<Transform> spawnedAtPoints;
    /// <summary>
    /// Remaining wander targets; each chosen target is removed, and the list is rebuilt when it
    /// runs low.
    /// </summary>
    private List<Vector3> points;
    /// <summary>
    /// The last chosen target, left out of the next pick so the same point is not chosen twice in a
    /// row.
    /// </summary>
    private Vector3 target; 
    private List<Character> team;
    protected override void Awake()
    {      
        if (instance == null) {
            instance = this;
        } else if (instance != this) {
            // A duplicate returns before it initializes any state or runs base.Awake.
            Destroy(gameObject);
            return;
        }
        spawnedAtPoints = new List<Transform>();
        var locs = FindObjectsOfType<ArenaSpawnPoint>();
        // These points are gathered once. Their count caps how many team members SetupMission can
        // place.
        playerSpawnPoints = locs.Where(s => s.CompareTag("PlayerSpawnPoint")).Select(s => s.transform).ToArray();
        map = FindObjectOfType<TiledMap>();
        base.Awake();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        GameEvents.Events.instance.AddListener<GameEvents.ShowMenuEvent>(onShowMenu);
        GameEvents.Events.instance.AddListener<GameEvents.HideMenuEvent>(onHideMenu);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        GameEvents.Events.instance.RemoveListener<GameEvents.ShowMenuEvent>(onShowMenu);
        GameEvents.Events.instance.RemoveListener<GameEvents.HideMenuEvent>(onHideMenu);
    }

    private void onShowMenu(GameEvents.ShowMenuEvent e)
    {
        // DOPause pauses every tween on the runner, freezing it mid-path until the menu hides.
        runner.DOPause();
    }

    private void onHideMenu(GameEvents.HideMenuEvent e)
    {
        runner.DOPlay();
    }

    private void moveToNextLocation()
    {
        // Example with 3 members placed and at least 3 spawn points. The first pick comes from the
        // 3 placed positions and leaves 2. At 2 the next check rebuilds the list from all player
        // spawn points. From then on it is rebuilt each time it falls to 2.
        if (points == null || points.Count == 1) points = spawnedAtPoints.Select(s => s.transform.position).ToList();
        if (points == null || points.Count <= 2) points = playerSpawnPoints.Select(s => s.transform.position).ToList();
        if (points.Count > 0)
        {
            var availablePoints = points.Where(p => p != target);
            target = availablePoints.GetRandom();
            points.Remove(target);
            if (runner.gameObject != null)
            {
                // A* finds the path asynchronously, and the callback starts the tween.
                AstarPath.StartPath(Pathfinding.ABPath.Construct(runner.position, target, (p) =>
                {
                    int lastReachedIdx = 0;
                    // The first vertex is skipped because the tween starts from the runner's
                    // current position. The duration is 0.3 s per unit of path, so a 20-unit path
                    // takes 6 s at constant speed.
                    runner.DOPath(p.vectorPath.Skip(1).ToArray(), p.GetTotalLength() * 0.3f, DG.Tweening.PathType.Linear).SetEase(Ease.Linear)
                        .OnUpdate(() =>
                        {
                            // The waypoint index advances once the runner is within 1 unit of the
                            // next vertex in 2D. The bound check stops it at the last vertex.
                            if (lastReachedIdx + 1 < p.vectorPath.Count)
                            {
                                var player = runner.position;
                                var nextPoint = p.vectorPath[lastReachedIdx + 1];
                                if (Vector2.Distance(player, nextPoint) < 1)
                                {
                                    lastReachedIdx++; // you reached the current way point index, now go for next one
                                }
                            }
                        }
                        ).OnComplete(() =>
                        {
                            // Each arrival schedules the next hop after 2 s, so the loop goes on
                            // for as long as paths complete.
                            DOVirtual.DelayedCall(2, () => moveToNextLocation());
                        });
                }));
            }
        }
        else
        {
            Debug.LogError("no points to pan camera to");
        }
    }

    /// <summary>
    /// Left empty so these steps start no battle and spawn no enemies or team; SetupMission places
    /// the team itself.
    /// </summary>
    protected override void startBattle()
    {

    }

    protected override void spawnEnemies()
    {

    }

    protected override void spawnTeam()
    {

    }

    protected override void onSceneWasLoaded(GameEvents.SceneWasLoadedEvent e)
    {
        StartCoroutine(SpawnAndStart());
    }

    protected override IEnumerator SpawnAndStart()
    {
        // Waits one frame before reading the current mission.
        yield return null;
        mission = GameState.CurrentMission;
        var watch = new Stopwatch(); watch.Start();
        while (!PoolManager.PoolPopulated)
        {
            yield return null;
        }

        yield return StartCoroutine(SetupMission());

        spawnEnemies();

        if (AstarPath.active != null)
        {
            // Pathfinding is rescanned only when an A* instance exists, before StartMonitoring
            // asks for the first path.
            GameEvents.Events.instance.Raise(new GameEvents.ScanPathfindingEvent());
        }

        startScene();

        StartMonitoring();
        watch.Stop();
        Debug.LogFormat("LoadingBM SpawnAndStart {0} ms", watch.ElapsedMilliseconds);
    }

    public override IEnumerator SetupMission()
    {
        this.mission = null;
        while (!PoolManager.PoolPopulated) yield return null;
        yield return null;
        // The temp save is requested before BaseInventory is read for the sub and team below.
        GameEvents.Events.instance.Raise(new GameEvents.LoadTempSaveEvent());
        updateLightColor(Utils.GetHexColor("9195E88E"));
        yield return null;
        GameObject subPrefab = null;
        // A random owned sub is used when the base inventory has one; otherwise the first entry of
        // AssetFinder.AllSubs.
        if (GameState.BaseInventory != null && GameState.BaseInventory.Subs != null && GameState.BaseInventory.Subs.Count > 0)
        {
            subPrefab = GameState.BaseInventory.Subs.GetRandom().SubPrefab;
        }
        else
        {
            subPrefab = AssetFinder.AllSubs.First().Prefab;
        }

        if (themeAsset != null)
        {
            // The window gets the rubble asset with ID "coral" (null if none matches) and the
            // window effect for no mission type or area.
            var theme = new Theme
            {
                Asset = themeAsset,
                Window = new Window
                {
                    RubbleAsset = AssetFinder.AllWindowRubble.Where(r => r.ID == "coral").FirstOrDefault(),
                    EffectsAsset = MissionUtils.GetWindowEffect(MissionType.None, MapAreaType.None)
                }
            };

            themeRoom(map, theme);

            if (theme.Window != null)
            {
                GameEvents.Events.instance.Raise(new GameEvents.WindowConfigEvent{ Window = theme.Window});
            }
        }

        spawner = FindObjectOfType<SpawnManager>();

        // The sub spawns only when subSpawnPoint is set.
        if (subSpawnPoint != null)
            spawner.SpawnElement(subPrefab, subSpawnPoint.position);

        yield return null;
        
        // Reseeds Unity's random generator from the tick count, so placement and wander targets
        // vary per run. The cast keeps only the low 32 bits.
        Random.InitState((int)System.DateTime.UtcNow.Ticks);
        team = new List<Character>();
         if (GameState.BaseInventory != null && GameState.BaseInventory.Team != null && GameState.BaseInventory.Team.Count > 0)
        {
            // An owned team is capped at the number of player spawn points; with no owned team,
            // three mercs are generated.
            team = GameState.BaseInventory.Team.Take(playerSpawnPoints.Length).ToList();
        } else {
            team = CharacterUtils.GetMercs(3);
        }

        var teamIdx = 0;
        var unassignedPoints = new List<Transform>(playerSpawnPoints);
        // Each member takes a random point popped from a copy of the spawn list, and the loop
        // stops when the copy is empty. Example: 3 members and 5 points leave 2 points free.
        foreach (var teamMember in team)
        {
            if (unassignedPoints.Count == 0) break;
            var point = unassignedPoints.PopRandom<Transform>();
            spawnedAtPoints.Add(point);
            ArenaManager.CreateCharacter(teamMember, point.position, playerPrefab);
            teamIdx++;
        }

        yield return null;
        
        // The camera switches to zoom index 1 and follows the runner even over manual control.
        GameEvents.Events.instance.Raise(new GameEvents.ChangeCameraZoomEvent{ Index = 1});
        if (runner != null)
        {
            GameEvents.Events.instance.Raise(new GameEvents.FocusOnEvent{ Target = runner, OverrideManual = true});
        }
        System.GC.Collect();
        yield return null;
        yield return null;
    }

    public override void StartMonitoring()
    {
        // team must already be filled by SetupMission. SendMessage does not fail when a member has
        // no SetPatrolling receiver.
        foreach (var t in team)
        {
            t.Object.SendMessage("SetPatrolling", true, SendMessageOptions.DontRequireReceiver);
            t.Initialize();
        }

        moveToNextLocation();
    }
}
