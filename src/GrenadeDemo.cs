/*
 * On any trailer event, gives the first player each configured item, reinitializes it 0.1 s later,
 * starts the battle with every character joined, and unlocks the camera. spawnPlayers builds
 * generated characters of the set class and tier instead of using assets. Each character gets a
 * matching weapon and can optionally be switched to AI.
 */
using System.Linq;
using UnityEngine;

public class GrenadeDemo : DemoManager {
    
    [SerializeField] private EquipmentAsset[] equipments;
    [SerializeField] private Character.ClassType Class;
    /// <summary>
    /// A tier of 0 or below skips the weapon lookup in spawnPlayers.
    /// </summary>
    [SerializeField] private int tier = 3;
    [SerializeField] private bool aiPlayers;

    protected override void initialSetup() {
        room = createRoom(mission, map);
    }

    protected override void onTrailerExecute(GameEvents.TrailerExecuteEvent e) {
        foreach (EquipmentAsset item in equipments) {
            IEquipment itemInstance = Utils.CreateEquipmentInstance(item, CharacterBody.GenderType.None);
            GameEvents.Events.instance.Raise(new GameEvents.ReplaceEquipmentEvent {
                Character = demoPlayers[0],
                ToAdd = itemInstance,
            });
        }
        // Initialize is deferred 0.1 s with DOTween, so it runs after the battle events below.
        DG.Tweening.DOVirtual.DelayedCall(.1f, () => {
            demoPlayers[0].Initialize();
        });

        GameEvents.Events.instance.Raise(new GameEvents.StartBattleEvent());
        foreach(Character pc in demoPlayers){
            GameEvents.Events.instance.Raise(new GameEvents.JoinBattleEvent(){Character = pc});
        }
        foreach(Character enemy in demoEnemies)
        {
            GameEvents.Events.instance.Raise(new GameEvents.JoinBattleEvent(){Character = enemy});
        }
        GameEvents.Events.instance.Raise(new GameEvents.LockCameraEvent {
            Locked = false,
        });
    }

    /// <summary>
    /// The assets argument is ignored; exactly one generated character is made per spawn point, and
    /// a null prefab falls back to characterPrefab.
    /// </summary>
    protected override System.Collections.Generic.List<Character> spawnPlayers(GameObject[] spawns, CharacterAsset[] assets, GameObject prefab = null) {
        if (prefab == null) {
            prefab = characterPrefab;
        }
        System.Collections.Generic.List<Character> spawnedPlayers = new System.Collections.Generic.List<Character>();
        for (int i = 0; i < spawns.Length; ++i) {
           Character character = CharacterUtils.GetPlayerCharacter(Class, tier);
           if (tier > 0) {
               // Picks the first weapon whose class is among the character's weapon classes and
               // whose tier matches exactly; when none matches, no equipment event is raised.
               EquipmentAsset usableAsset =
                   AssetFinder.AllEquipment.Where(
                           e => e.Type == EquipmentType.Weapon &&
                           character.WeaponClassAssets.Select(a => a.Class).Contains(e.Class) &&
                           e.Tier == tier)
                       .FirstOrDefault();
               if (usableAsset != null) {
                   GameEvents.Events.instance.Raise(new GameEvents.ReplaceEquipmentEvent {
                       Character = character,
                       ToAdd = Utils.CreateEquipmentInstance(usableAsset, CharacterBody.GenderType.None),
                   });
               }
           }
           // Initialize runs after any weapon change and before the character is placed at its
           // spawn position.
           character.Initialize();
           ArenaManager.CreateCharacter(character, spawns[i].transform.position, prefab);
           spawnedPlayers.Add(character);
           if (aiPlayers) {
               AI.AIUtil.SwitchOnAI(character);
           }
        }
        return spawnedPlayers;

    }
}
