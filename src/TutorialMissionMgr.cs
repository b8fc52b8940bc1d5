/*
 * A mission manager for the tutorial. It marks the mission as a tutorial and spawns enemies in
 * serialized pods of spawn points. It places rewards at the loot points farthest from the entry.
 * On start it raises events that begin the battle and bring every team member into it. Closing a
 * tutorial prompt raises the next mission-step event.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tiled2Unity;
using UnityEngine;
using TeamUtility.IO;
using UnityEngine.UI;

public class TutorialMissionMgr : MissionManagerStatic
{
    /// <summary>
    /// Lets the inspector hold one list of spawn points per enemy pod.
    /// </summary>
    [System.Serializable]
    private class PodSpawnPoints
    {
        public List<ArenaSpawnPoint> SpawnPoints;
    }
    [SerializeField]
    private List<PodSpawnPoints> podSpawnPoints;

    [SerializeField]
    private NPCAsset tutorialSpeaker;
    private bool open = false;
    private bool spawned = false;

    protected override void OnEnable() {
        GameEvents.Events.instance.AddListener<GameEvents.ShowTutorialEvent>(onShowTutorial);
        GameEvents.Events.instance.AddListener<GameEvents.HideTutorialEvent>(onHideTutorial);
        base.OnEnable();
        
    }

    protected override void OnDisable()
    {
        GameEvents.Events.instance.RemoveListener<GameEvents.ShowTutorialEvent>(onShowTutorial);
        GameEvents.Events.instance.RemoveListener<GameEvents.HideTutorialEvent>(onHideTutorial);
        base.OnDisable();
    }

    private void onShowTutorial(GameEvents.ShowTutorialEvent e)
    {

    }
    private void onHideTutorial(GameEvents.HideTutorialEvent e)
    {
        open = false;
        // Closing the tutorial prompt moves the mission on to its next step.
        GameEvents.Events.instance.Raise(new GameEvents.MissionStepStartEvent { Mission = mission });
    }


    protected override IEnumerator SpawnAndStart()
    {
        // The type is set to Tutorial before the base spawn sequence runs.
        mission.MissionType = MissionType.Tutorial;
        yield return base.SpawnAndStart();
    }

    public override void StartMonitoring() {
        // The exit is the entry, so the mission ends where it began.
        exitPoint = entryPoint;
        StartCoroutine(showDialog());
    }

    protected override void spawnRewards()
    {
        // Loot points are ordered farthest from the entry first, and the farthest becomes goal and
        // lootPoint. Rewards fill points in that order, so with 3 rewards and 2 points the third
        // is not spawned.
        var spawns = spawnPoints.Where(s => s.tag == "Loot Spawn Point").OrderByDescending(o => (o.transform.position - entryPoint).sqrMagnitude);
        goal = spawns.First().gameObject;
        lootPoint = spawns.First().transform.position;
        var rewardIdx = 0;
        foreach (var reward in mission.Rewards)
        {
        var s = spawns.ElementAtOrDefault(rewardIdx);
            if (s != null)
            {
                // Only the first reward spawned here becomes primary loot, and only if none was
                // set before.
                if (primaryLoot == null)
                {
                    primaryLoot = reward;
                }
                spawner.SpawnLoot(reward, s.transform.position, Utils.GetRandom<GameObject>(mission.GetLootPrefabs(Room.Type.Loot)), true);
            }
            rewardIdx++;
        }

        // The level drop always goes to the loot point nearest the entry. With no loot points,
        // First and Last throw.
        spawner.SpawnLoot(MissionRewardUtils.GetLevelDrop(), spawns.Last().Center, true);
    }

    protected override void spawnEnemies()
    {
        var enemies = new List<CharacterAsset>(mission.EnemyRoomAssets);
        // Enemies are dealt out in pod order, each pod taking one per spawn point. Example: 5
        // enemies and two pods of 3 give 3 then 2, and any later pod gets none.
        foreach (var pod in podSpawnPoints)
        {
            if (enemies.Count > 0)
            {
                Debug.LogFormat("spawn {0} enemies at {1}", enemies.Count, pod.SpawnPoints.First().gameObject.name);
                var p = spawnEnemies(enemies.Take(pod.SpawnPoints.Count).ToList(), pod.SpawnPoints);
                enemies.RemoveRange(0, Mathf.Min(pod.SpawnPoints.Count, enemies.Count));
                GameEvents.Events.instance.Raise(new GameEvents.EnemyPodSpawnedEvent { Pod = p });
            }
        }
    }

    private IEnumerator showDialog()
    {
        // After a frame it starts the battle and adds each team member not already a participant.
        open = true;
        yield return null;
        GameEvents.Events.instance.Raise(new GameEvents.StartBattleEvent { });

        foreach (var t in GameState.Team)
        {
            if (!BattleManager.Participants.Contains(t))
            {
                GameEvents.Events.instance.Raise(new GameEvents.JoinBattleEvent { Character = t });
            }
        }
    }

    protected override void startBattle()
    {
        GameEvents.Events.instance.Raise(new GameEvents.StartBattleEvent { });

        // The whole team joins as one pod. The camera then returns to zoom index 0 and is
        // unlocked.
        GameEvents.Events.instance.Raise(new GameEvents.JoinBattleEvent { Pod = GameState.Team });

        GameEvents.Events.instance.Raise(new GameEvents.MissionStepStartEvent { Mission = mission });
        GameEvents.Events.instance.Raise(new GameEvents.ChangeCameraZoomEvent { Index = 0 });
        GameEvents.Events.instance.Raise(new GameEvents.LockCameraEvent{ Locked = false});
    }
}
