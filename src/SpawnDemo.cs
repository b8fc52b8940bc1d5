/*
 * Demo manager whose only custom behaviour is player spawning: it builds five characters from the
 * first asset and hands them to the spawner, while the setup and trailer hooks are empty.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SpawnDemo : DemoManager
{
    protected override void initialSetup()
    {

    }

    protected override void onTrailerExecute(GameEvents.TrailerExecuteEvent e)
    {

    }

    protected override List<Character> spawnPlayers(GameObject[] spawns, CharacterAsset[] assets, GameObject prefab = null)
    {
        if (prefab == null)
        {
            prefab = characterPrefab;
        }

        var characters = new List<Character>();

        if (assets.Length > 0)
        {
            // Always five copies of assets[0], however many assets are given; an empty array
            // yields an empty list and no spawn.
            for (var i = 0; i < 5; ++i)
            {
                var character = CharacterUtils.GetPlayerCharacter(assets.First());
                character.Initialize();

                characters.Add(character);
            }
        }

        if (spawns.Length > 0 && characters.Count > 0)
        {
            // The characters go to points named "Enemy Spawn Point" on the map object.
            spawner.SpawnPlayers(map.gameObject, characters, "Enemy Spawn Point");
        }

        return characters;
    }
}
