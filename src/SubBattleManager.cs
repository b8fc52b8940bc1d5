/*
 * A mission manager that puts enemies only at points tagged "Enemy Spawn Point". It spawns the
 * current objective's sub at the first "Setpiece Spawn" point and spawns no rewards.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SubBattleManager : MissionManagerStatic
{
    protected override void spawnEnemies()
    {
        var spawns = spawnPoints.Where(s => s.gameObject.CompareTag("Enemy Spawn Point"));
        spawnEnemies(new List<CharacterAsset>(mission.EnemyRoomAssets), spawns.ToList());
    }

    protected override void spawnSub()
    {
        var spawns = spawnPoints.Where(s => s.CompareTag("Setpiece Spawn"));
        // With no setpiece point the sub is skipped; with several, only the first one found is
        // used.
        if (spawns.Count() > 0)
        {
            spawner.SpawnElement(GameState.CurrentObjective.Inventory.Sub.SubPrefab, spawns.First().transform.position);
        }
    }

    protected override void spawnRewards()
    {

    }
}
