/*
 * Base for scripted demo scenes: it builds a mission with a random zone and sub, themes and lights
 * the room, spawns the configured players and enemies, sets up the board, then raises
 * SceneStartEvent. SpawnAndStart sets the order. SetupMission finishes before the scene, battle
 * and monitoring hooks fire, and light baking and a pathfinding scan follow them. Subclasses
 * supply initialSetup, which runs once the mission exists but before its map is initialized, and
 * onTrailerExecute, which is subscribed only while the component is enabled. The attack coroutine
 * scripts one exchange between two spawned characters for subclasses to use.
 */
using GameEvents;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class DemoManager : MissionManagerStatic, IMission
{
    [SerializeField]
    protected ThemeAsset theme;
    [SerializeField]
    protected WindowEffectsAsset effectsAsset;
    [SerializeField]
    protected RubbleTypeAsset rubbleAsset;
    [SerializeField]
    protected Color LightColor;
    [SerializeField]
    protected bool OverrideThemeLight;

    [SerializeField]
    protected GameObject[] playerSpawnPoints;
    [SerializeField]
    protected CharacterAsset[] playerAssets;
    [SerializeField]
    protected GameObject[] playerSpawns;
    [SerializeField]
    protected CharacterAsset[] enemyAssets;
    [SerializeField]
    protected GameObject[] enemySpawns;
    [SerializeField]
    protected GameObject characterPrefab;
    [SerializeField]
    protected GameObject enemyPrefab;

    /// <summary>
    /// Filled by SetupMission with one entry per non-null spawn object, in array order, so index 0
    /// comes from the first non-null spawn.
    /// </summary>
    protected List<Character> demoPlayers;
    protected List<Character> demoEnemies;

    protected abstract void onTrailerExecute(TrailerExecuteEvent e);
    protected abstract void initialSetup();

    protected override void OnEnable()
    {
        Events.instance.AddListener<TrailerExecuteEvent>(onTrailerExecute);

        base.OnEnable();
    }

    protected override void OnDisable()
    {
        Events.instance.RemoveListener<TrailerExecuteEvent>(onTrailerExecute);

        base.OnDisable();
    }

    private void Update()
    {
    }

    protected override IEnumerator SpawnAndStart()
    {
        spawner = FindObjectOfType<SpawnManager>();

        yield return StartCoroutine(SetupMission());

        // SetupMission has already initialized this map once; the null checks keep this second
        // call from throwing when no mission or map is set.
        if (GameState.CurrentMission != null && GameState.CurrentMission.Map != null)
        {
            GameState.CurrentMission.Map.Initialize();
        }

        yield return null;

        startScene();
        startBattle();
        StartMonitoring();

        yield return StartCoroutine(UIUtils.BakeLights());

        Events.instance.Raise(new ScanPathfindingEvent());
    }

    /// <summary>
    /// One exchange lasting delay + 1.5 s: both characters leave cover at delay/2, face each other
    /// at delay, and the attacker attacks and returns to cover 1.5 s later. With delay 2, cover
    /// drops at 1 s, the attack is at 2 s and the attacker is back in cover at 3.5 s. When death is
    /// true, the next DamageEvent on a Character is turned into a kill.
    /// </summary>
    protected IEnumerator attack(float delay, Character attacker, Character defender, bool death = true)
    {
        yield return new WaitForSeconds(delay / 2);

        Events.instance.Raise(new CoverChangeEvent()
        {
            Character = attacker,
            InCover = false
        });

        Events.instance.Raise(new CoverChangeEvent()
        {
            Character = defender,
            InCover = false
        });

        yield return new WaitForSeconds(delay / 2);

        Events.instance.Raise(new FaceDirectionEvent()
        {
            Character = defender,
            Target = attacker,
            IgnoreCover = true
        });

        Events.instance.Raise(new FaceDirectionEvent()
        {
            Character = attacker,
            Target = defender,
            IgnoreCover = true
        });

        ArenaManager.CurrentPlayer = attacker;

        Events.instance.Raise(new AttackEvent()
        {
            Attacker = attacker,
            Target = defender
        });

        // afterDamage stays subscribed until a DamageEvent with a Character target arrives, then
        // removes itself; it ignores damage to targets that are not characters.
        if(death) Events.instance.AddListener<DamageEvent>(afterDamage);

        yield return new WaitForSeconds(1.5f);

        Events.instance.Raise(new CoverChangeEvent()
        {
            Character = attacker,
            InCover = true
        });
    }

    private void afterDamage(DamageEvent e)
    {
        if(e.Target is Character)
        {
            Character c = (Character)e.Target;
            // Damage is set equal to Health, so the character has taken its full health before
            // DeathEvent is raised.
            c.Damage = c.Health;
            Events.instance.Raise(new DeathEvent()
            {
                Character = c
            });
            Events.instance.RemoveListener<DamageEvent>(afterDamage);
        }
    }

    public override IEnumerator SetupMission()
    {
        yield return new WaitForEndOfFrame();

        GameState.CurrentObjective = Objective.New(new Zone
        {
            Asset = Utils.GetRandom(AssetFinder.AllZones)
        });

        GameState.CurrentObjective.Inventory.AddSub(new Sub
        {
            Asset = Utils.GetRandom(AssetFinder.AllSubs)
        });

        // Mission type, faction, facility and outcome are fixed, and only difficulty comes from
        // the random objective. The facility is the one with ID "assembly", or null if none
        // matches.
        MissionBuilder builder = new MissionBuilder()
        {
            Difficulty = GameState.CurrentObjective.Difficulty,
            MissionType = MissionType.ArmorLoot,
            Faction = Character.Faction.Raiders,
            Facility = AssetFinder.AllFacilities.Where(f => f.ID == "assembly").FirstOrDefault(),
            ThemeAsset = theme,
            EncounterOutcome = MissionEncounter.Outcome.FindItem
        };
        
        mission = builder.Mission;

        // A serialized effects or rubble asset takes precedence; when one is left empty, effects
        // come from the None/None lookup and rubble is picked at random.
        mission.Theme.Window = new Window
        {
            EffectsAsset = effectsAsset == null ? MissionUtils.GetWindowEffect(MissionType.None, MapAreaType.None) : effectsAsset,
            RubbleAsset = rubbleAsset == null ? Utils.GetRandom(AssetFinder.AllWindowRubble) : rubbleAsset
        };
        GameState.CurrentMission = mission;

        // initialSetup sees CurrentMission already set, but the map is still uninitialized and
        // unthemed.
        initialSetup();

        mission.Map.Initialize();

        themeRoom(map, mission.Theme);

        // When OverrideThemeLight is set, LightColor is applied after theming, so it wins over the
        // theme's light.
        if(OverrideThemeLight)
        {
            updateLightColor(LightColor);
        }

        yield return null;

        Events.instance.Raise(new ScanPathfindingEvent());

        yield return null;
        yield return null;

        demoPlayers = spawnPlayers(playerSpawns, playerAssets);

        demoEnemies = spawnEnemies(enemySpawns, enemyAssets, enemyPrefab);

        yield return null;
        yield return null;

        Debug.Log("theme window");
        Events.instance.Raise(new WindowConfigEvent()
        {
            Window = mission.Theme.Window
        });

        yield return null;

        // Environment.TickCount counts milliseconds, so the logged difference is a millisecond
        // count.
        int start = System.Environment.TickCount;

        yield return StartCoroutine(BoardManager.instance.Setup());

        Debug.LogFormat("BoardManager took {0} s", System.Environment.TickCount - start);

        yield return null;

        Events.instance.Raise(new SceneStartEvent());
    }

    public override void StartMonitoring()
    {
    }

    /// <summary>
    /// Makes one enemy per non-null spawn. The asset index follows the spawn slot, and the last
    /// asset is reused once slots outnumber assets: 5 spawns and 2 assets give 0,1,1,1,1. With no
    /// assets at all, a default player character is used instead, and prefab falls back to
    /// characterPrefab.
    /// </summary>
    protected List<Character> spawnEnemies(GameObject[] spawns, CharacterAsset[] assets, GameObject prefab = null)
    {
        if (prefab == null) prefab = characterPrefab;

        List<Character> characters = new List<Character>();

        for (int i = 0; i < spawns.Length; i++)
        {
            if (spawns[i] != null)
            {
                Character ch = assets.Length > 0 ? CharacterUtils.GetEnemyCharacter(assets[Mathf.Min(i, assets.Length - 1)]) : CharacterUtils.GetPlayerCharacter(null);

                ch.Initialize();

                ArenaManager.CreateCharacter(ch, spawns[i].transform.position, prefab);

                characters.Add(ch);
            }
        }

        return characters;
    }

    /// <summary>
    /// Same slot-to-asset rule as spawnEnemies, but it builds player characters; it is virtual so
    /// subclasses can override it.
    /// </summary>
    protected virtual List<Character> spawnPlayers(GameObject[] spawns, CharacterAsset[] assets, GameObject prefab = null)
    {
        if (prefab == null) prefab = characterPrefab;

        List<Character> characters = new List<Character>();

        for (int i = 0; i < spawns.Length; i++)
        {
            if (spawns[i] != null)
            {
                Character ch = assets.Length > 0 ? CharacterUtils.GetPlayerCharacter(assets[Mathf.Min(i, assets.Length - 1)]) : CharacterUtils.GetPlayerCharacter(null);

                ch.Initialize();

                ArenaManager.CreateCharacter(ch, spawns[i].transform.position, prefab);

                characters.Add(ch);
            }
        }

        return characters;
    }

    /// <summary>
    /// Overridden as no-ops; this class spawns through the array overloads inside SetupMission.
    /// </summary>
    protected override void spawnEnemies()
    {
    }

    protected override void spawnTeam()
    {
    }

    protected override void startBattle()
    {
    }

}
