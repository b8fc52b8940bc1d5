/*
 * Spawns a boss at a random boss spawn point, then fills the enemy spawn points that can see it
 * with the mission's room enemies.
 */
using System.Linq;

public class BossManager : MissionManagerStatic
{
    protected override void spawnBoss() => spawnBoss(mission.BossRoomAsset, spawnPoints.Where(s => s.CompareTag("Boss Spawn Point")).Select(s => s.transform).GetRandom());

    protected void spawnBoss(CharacterAsset bossAsset, UnityEngine.Transform spawnPoint)
    {
        spawnEnemy(bossAsset, spawnPoint, true);
        // Only points with a line of sight to the boss qualify, so the escort gathers around it.
        var validSpawns = spawnPoints.Where(s => s.CompareTag("Enemy Spawn Point") && BoardUtility.CanSee(s.transform.position, spawnPoint.position));
        spawnEnemies(new System.Collections.Generic.List<CharacterAsset>(mission.EnemyRoomAssets), validSpawns.ToList());
    }
}
