/*
 * Runs a final fight with up to two fixed bosses, each at its own assigned spawn object and each
 * with its own escort. Turrets fill every enemy spawn point. An optional theme replaces the
 * mission's theme, and no rewards are spawned.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FinalBattleManager : BossManager
{
    [SerializeField] GameObject bossASpawn, bossBSpawn;
    [SerializeField] CharacterAsset bossA, bossB;
    [SerializeField] ThemeAsset theme;
    public override IEnumerator SetupMission()
    {
        if(theme != null && mission != null)
        {
            // This is set before the base setup runs, so themeMission there applies this theme.
            mission.Theme.Asset = this.theme;
        }

        yield return StartCoroutine(base.SetupMission());
    }

    protected override void spawnEnemies()
    {
        if(bossASpawn && bossA != null)
        {
            spawnBoss(bossA, bossASpawn.transform);
        }
        if (bossBSpawn && bossB != null)
        {
            spawnBoss(bossB, bossBSpawn.transform);
        }

        var turretSpawns = spawnPoints.Where(s => s.gameObject.CompareTag("Enemy Spawn Point"));

        //Turret Spawns always do so right away
        spawnEnemies(new List<CharacterAsset>(mission.TurretRoomAssets), turretSpawns.ToList());
    }

    protected override void spawnRewards()
    {
        //Don't hand out rewards, player has to win the fight.
    }
}
