/*
 * Stages a scripted cutscene as a mission: SetupMission makes this manager's mission the current
 * one, spawns player, enemy, boss and NPC characters, then runs the base setup. Each team goes
 * through spawnCharacters(team), which chooses that team's spawn points, assets and prefab,
 * announces the group with RegisterCutsceneCharactersEvent and marks them in battle. Subclasses
 * supply animate, which runs whenever a CutsceneAnimateEvent arrives while the component is
 * enabled. StartMonitoring shows the cutscene instead of watching for battle results. OnDisable
 * puts back the mission that was current before setup.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using FogSystem;
using GameEvents;

public abstract class CutsceneMissionManager : MissionManagerStatic
{
    [SerializeField] private GameObject[] playerSpawnPoints = null;
    [SerializeField] private GameObject[] npcSpawnPoints = null;
    [SerializeField] private GameObject[] bossSpawnPoints = null;
    [SerializeField] private GameObject[] enemySpawnPoints = null;
    [SerializeField] private CharacterAsset[] playerAssets = null;
    [SerializeField] private CharacterAsset[] bossAssets = null;
    [SerializeField] private CharacterAsset[] enemyAssets = null;
    [SerializeField] private CharacterAsset[] npcAssets = null;
    [SerializeField] private GameObject playerPrefab = null;
    [SerializeField] private GameObject bossPrefab = null;
    [SerializeField] private GameObject enemyPrefab = null;
    [SerializeField] private GameObject npcPrefab = null;
    /// <summary>
    /// When false, NPCs are still spawned and registered but their CharacterBattle is never flagged
    /// as in battle.
    /// </summary>
    [SerializeField] private bool activateNPC = true;

    protected List<Character> players;
    protected List<Character> bosses;
    protected List<Character> enemies;
    protected List<Character> npc;
    // the cutscene's own mission is the current one while its scene lasts; the one before comes back after
    private Mission previousMission;

    protected override void Awake()
    {
        base.Awake();
        players = new List<Character>();
        bosses = new List<Character>();
        enemies = new List<Character>();
        npc = new List<Character>();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        Events.instance.AddListener<CutsceneAnimateEvent>(onCutsceneAnimate);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        Events.instance.RemoveListener<CutsceneAnimateEvent>(onCutsceneAnimate);
        // previousMission is only set in SetupMission; if that never ran, this sets the current
        // mission to null.
        GameState.CurrentMission = previousMission;
    }

    protected abstract void animate(string value);

    public override IEnumerator SetupMission()
    {
        // Capture must come before the overwrite, or the restore in OnDisable would bring back
        // this cutscene's own mission.
        previousMission = GameState.CurrentMission;
        GameState.CurrentMission = mission;
        // All four teams are spawned before the base setup is awaited, so the team lists are
        // filled by the time it runs.
        players.AddRange(spawnCharacters(Cutscene.Team.Player));
        enemies.AddRange(spawnCharacters(Cutscene.Team.Enemy));
        bosses.AddRange(spawnCharacters(Cutscene.Team.Boss));
        npc.AddRange(spawnCharacters(Cutscene.Team.NPC));
        yield return StartCoroutine(base.SetupMission());
    }

    public override void StartMonitoring()
    {
        Events.instance.Raise(new ShowCutsceneEvent() { Mission = this.mission });
    }

    // no battle starts; the crew joins the cutscene's own mission once the board is set up, as in MissionManager.startBattle
    protected override void startBattle()
    {
        // ToList hands the event its own copy, so later changes to players do not alter what was
        // sent.
        Events.instance.Raise(new JoinBattleEvent() { Pod = players.ToList() });
    }
    /// <summary>
    /// Both are emptied out; cutscene characters are spawned only through SetupMission.
    /// </summary>
    protected override void spawnEnemies() { }
    protected override void spawnTeam() { }

    protected virtual void initializeCamera()
    {
        // With no NPCs the camera is left where it is; otherwise it centres on the first NPC
        // spawned.
        if (npc.Count > 0)
        {
            Events.instance.Raise(new FocusOnEvent()
            {
                Location = npc.First().Object.transform.position
            });
        }
    }

    private void onCutsceneAnimate(CutsceneAnimateEvent e)
    {
        animate(e.Value);
    }

    protected List<Character> spawnCharacters(Cutscene.Team team, bool skipAssets = false)
    {
        var characters = new List<Character>();
        switch (team)
        {
            case Cutscene.Team.Enemy:
                characters.AddRange(spawnCharacters(enemySpawnPoints, enemyAssets, enemyPrefab));
                break;
            case Cutscene.Team.Boss:
                characters.AddRange(spawnCharacters(bossSpawnPoints, bossAssets, bossPrefab));
                break;
            case Cutscene.Team.NPC:
                characters.AddRange(spawnCharacters(npcSpawnPoints, npcAssets, npcPrefab));
                break;
            default:
                // Players fall back in order: configured assets unless skipAssets, then the saved
                // team capped at two members, then two characters built from player index 0. All
                // characters from the last two branches start at the first player spawn point.
                if (!skipAssets && playerAssets != null && playerAssets.Length > 0)
                {
                    characters.AddRange(spawnCharacters(playerSpawnPoints, playerAssets, playerPrefab));
                }
                else if (GameState.instance != null && GameState.instance.SaveData != null && GameState.instance.SaveData.Inventory.Team != null && GameState.instance.SaveData.Inventory.Team.Count > 0)
                {
                    Debug.LogFormat("cutscene add {0} members from save inventory", GameState.instance.SaveData.Inventory.Team.Count);
                    foreach (var c in GameState.instance.SaveData.Inventory.Team.Take(2))
                    {
                        characters.Add(spawnCharacter(Cutscene.Team.Player, c));
                    }
                }
                else
                {
                    Debug.Log("cutscene add one time players");
                    characters.Add(spawnCharacter(Cutscene.Team.Player, CharacterUtils.GetPlayerCharacter(0)));
                    characters.Add(spawnCharacter(Cutscene.Team.Player, CharacterUtils.GetPlayerCharacter(0)));
                }
                break;
        }
        // Raised even when the list is empty, for example when a team has no assets configured.
        Events.instance.Raise(new RegisterCutsceneCharactersEvent() { Characters = characters, Team = team });
        activateCharacters(team, characters);
        return characters;
    }

    protected bool shouldActivate(Cutscene.Team team)
    {
        return team != Cutscene.Team.NPC || activateNPC;
    }

    protected void activateCharacters(Cutscene.Team team, IEnumerable<Character> characters)
    {
        if (shouldActivate(team))
        {
            foreach (var character in characters)
            {
                character.Object.GetComponent<CharacterBattle>().IsInBattle = true;
            }
        }
    }

    protected List<Character> spawnCharacters(GameObject[] spawns, CharacterAsset[] assets, GameObject prefab = null)
    {
        var characters = new List<Character>();
        // No assets means nothing spawns, whatever spawn points exist.
        if (assets == null || assets.Length == 0) return characters;
        for (int i = 0; i < spawns.Length; i++)
        {
            // One character per spawn point, reusing the last asset when spawns outnumber assets:
            // with 4 spawns and 2 assets, spawns 2 and 3 both get asset 1; assets beyond the spawn
            // count are ignored.
            var detail = CharacterUtils.GetPlayerCharacter(assets[Mathf.Min(i, assets.Length - 1)]);
            spawnCharacter(spawns[i], detail, prefab);
            characters.Add(detail);
        }
        return characters;
    }

    protected IEnumerable<Character> spawnCharacters(Cutscene.Team team, IEnumerable<Character> characters, GameObject prefab = null)
    {
        switch (team)
        {
            case Cutscene.Team.Enemy:
                return spawnCharacters(enemySpawnPoints, characters, prefab);
            case Cutscene.Team.Boss:
                return spawnCharacters(bossSpawnPoints, characters, prefab);
            case Cutscene.Team.NPC:
                return spawnCharacters(npcSpawnPoints, characters, prefab);
            default:
                return spawnCharacters(playerSpawnPoints, characters, prefab);
        }
    }

    /// <summary>
    /// Returns the input unchanged, so a character placed at several spawn points appears once in
    /// the result.
    /// </summary>
    protected IEnumerable<Character> spawnCharacters(GameObject[] spawns, IEnumerable<Character> characters, GameObject prefab = null)
    {
        for (int i = 0; i < spawns.Length; i++)
        {
            // Clamping works as with assets; with an empty sequence the index becomes -1,
            // ElementAtOrDefault yields null and that spawn is skipped.
            var c = characters.ElementAtOrDefault(Mathf.Min(i, characters.Count() - 1));
            if (c != null)
            {
                spawnCharacter(spawns[i], c, prefab);
            }
        }
        return characters;
    }

    /// <summary>
    /// Only the team's first spawn point is used; the spawner is asked for the actual position near
    /// it.
    /// </summary>
    protected Character spawnCharacter(Cutscene.Team team, Character character, GameObject prefab = null)
    {
        GameObject spawnPoint = null;
        switch (team)
        {
            case Cutscene.Team.Enemy:
                spawnPoint = enemySpawnPoints.FirstOrDefault();
                break;
            case Cutscene.Team.Boss:
                spawnPoint = bossSpawnPoints.FirstOrDefault();
                break;
            case Cutscene.Team.NPC:
                spawnPoint = npcSpawnPoints.FirstOrDefault();
                break;
            default:
                spawnPoint = playerSpawnPoints.FirstOrDefault();
                break;
        }
        return spawnCharacter(spawnPoint, character, prefab);
    }

    protected Character spawnCharacter(GameObject spawnPoint, Character character, GameObject prefab = null)
    {
        // Initialize runs before the scene object is created for the character.
        character.Initialize();

        var pos = spawner.getNextInstantiationPoint(spawnPoint.transform.position);
        // Without a prefab the Player character type is used for creation, whatever team the
        // character belongs to.
        if (prefab == null) ArenaManager.CreateCharacter(character, pos, ArenaManager.CharacterType.Player);
        else ArenaManager.CreateCharacter(character, pos, prefab);
        return character;
    }

    /// <summary>
    /// Works on every IFogClipped component under each character, so each character needs its
    /// Object spawned first.
    /// </summary>
    protected void hideCharacters(List<Character> characters)
    {
        foreach (var sr in characters.SelectMany(c => c.Object.GetComponentsInChildren<IFogClipped>()))
        {
            sr.IsClipped = true;
        }
    }

    protected void revealCharacters(List<Character> characters)
    {
        foreach (var sr in characters.SelectMany(c => c.Object.GetComponentsInChildren<IFogClipped>()))
        {
            sr.IsClipped = false;
        }
    }
}
