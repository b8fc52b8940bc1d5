/*
 * Builds the room and, on a trailer event, starts a battle, joins the player and enemy pods,
 * registers the enemies with ArenaManager, and marks the first enemy visible 20 seconds later.
 */
using System.Linq;
using UnityEngine;
using DG.Tweening;

public class DispersalDemo : DemoManager {

    protected override void initialSetup() {
        room = createRoom(mission, map);
    }

    /// <summary>
    /// There is no element check, so every trailer event repeats the whole start sequence.
    /// </summary>
    protected override void onTrailerExecute(GameEvents.TrailerExecuteEvent e) {
        GameEvents.Events.instance.Raise(new GameEvents.StartBattleEvent());
        
        GameEvents.Events.instance.Raise(new GameEvents.JoinBattleEvent(){Pod = demoPlayers});

        GameEvents.Events.instance.Raise(new GameEvents.JoinBattleEvent(){Pod = demoEnemies});

        ArenaManager.AddPod(demoEnemies);

        DOVirtual.DelayedCall(20f, () => {
            GameEvents.Events.instance.Raise(new GameEvents.EnemyVisibleEvent {
                Character = demoEnemies.First()
            });
        });
    }    
}
