/*
 * At battleOnePoint, gives the first enemy the configured weapon and, if found, the sight item,
 * reinitializes it, then tags the first player "Enemy" and has the first enemy select it.
 */
using UnityEngine;
using System.Linq;

public class FiringDemo : DemoManager {
    
    [SerializeField] private EquipmentAsset weapon;
    [SerializeField] private TrailerCameraPoint battleOnePoint;

    private void Update () {
        
    }

    protected override void initialSetup() {
        
    }

    protected override void onTrailerExecute(GameEvents.TrailerExecuteEvent e) {
        if (e.Element == battleOnePoint) {
            if (weapon != null) {
                // An instance of the assigned asset is built with no gender.
                IEquipment weaponInstance = Utils.CreateEquipmentInstance(weapon, CharacterBody.GenderType.None);
                GameEvents.Events.instance.Raise(new GameEvents.ReplaceEquipmentEvent {
                    Character = demoEnemies[0],
                    ToAdd = weaponInstance,
                });
                // FirstOrDefault yields null when no asset has this ID; the null check below
                // covers the case where no instance results.
                IEquipment visorInstance = Utils.CreateEquipmentInstance( 
                    AssetFinder.AllEquipment.Where(i => i.ID == "equipment_visual_sight").FirstOrDefault(),
                    CharacterBody.GenderType.None
                );
                if (visorInstance != null)
                {
                    GameEvents.Events.instance.Raise(new GameEvents.ReplaceEquipmentEvent {
                        Character = demoEnemies[0],
                        ToAdd = visorInstance,
                    });
                }
                // The same weapon instance is raised a second time, after the sight item.
                GameEvents.Events.instance.Raise(new GameEvents.ReplaceEquipmentEvent {
                    Character = demoEnemies[0],
                    ToAdd = weaponInstance,
                });
                // Initialize runs after every equipment event has been raised.
                demoEnemies[0].Initialize();
                // The enemy's WeaponType changes only when the weapon is Usable; otherwise it
                // keeps its current value.
                if (weaponInstance.Type == EquipmentType.Usable) {
                    demoEnemies[0].WeaponType = EquipmentType.Usable;
                }
            }
            // The player's GameObject is retagged before the first enemy selects it.
            demoPlayers[0].Object.tag = "Enemy";
            GameEvents.Events.instance.Raise(new GameEvents.SelectEvent {
                Selector = demoEnemies[0],
                Selected = demoPlayers[0],
            });
        }
    }
}
