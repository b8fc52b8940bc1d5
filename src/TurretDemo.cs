/*
 * Demo manager that adds turrets as a second enemy group: setup creates the room and spawns turret
 * characters from their own spawn points, assets and prefab. Any trailer trigger starts a battle
 * five seconds later, entering the players, then the regular enemies, then the turrets, before
 * unlocking the camera.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TurretDemo : DemoManager
{
    [SerializeField]
    private GameObject[] turretSpawns;
    [SerializeField]
    private CharacterAsset[] turretAssets;
    [SerializeField]
    private GameObject turretPrefab;

    private List<Character> demoTurrets;

    protected override void initialSetup()
    {
        room = createRoom(mission, map);
        demoTurrets = spawnEnemies(turretSpawns, turretAssets, turretPrefab);
    }

    /// <summary>
    /// The element is not checked, so every trigger schedules another delayed battle start.
    /// </summary>
    protected override void onTrailerExecute(GameEvents.TrailerExecuteEvent e)
    {
        StartCoroutine(startBattleDelayed());
    }

    private IEnumerator startBattleDelayed()
    {
        yield return new WaitForSeconds(5f);

        GameEvents.Events.instance.Raise(new GameEvents.StartBattleEvent());

        foreach (var player in demoPlayers)
        {
            GameEvents.Events.instance.Raise(new GameEvents.JoinBattleEvent() { Character = player });
        }

        addPodToBattle(demoEnemies);
        addPodToBattle(demoTurrets);

        GameEvents.Events.instance.Raise(new GameEvents.LockCameraEvent() { Locked = false });
    }

    /// <summary>
    /// Raises one JoinBattleEvent per character, in list order.
    /// </summary>
    private void addPodToBattle(List<Character> enemyPod)
    {
        foreach (var enemy in enemyPod)
        {
            GameEvents.Events.instance.Raise(new GameEvents.JoinBattleEvent() { Character = enemy });
        }
    }
}
