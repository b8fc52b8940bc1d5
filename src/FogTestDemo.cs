/*
 * Builds the room and logs whether a mission is set; startBattle starts the battle, then joins
 * each player and then each enemy one at a time, and trailer events do nothing.
 */
using UnityEngine;
using DG.Tweening;

public class FogTestDemo : DemoManager {
    
    protected override void initialSetup() {
        Debug.LogFormat("have mission? {0}", mission != null);
        room = createRoom(mission, map);
    }

    protected override void startBattle() {
        GameEvents.Events.instance.Raise(new GameEvents.StartBattleEvent());
        
        foreach(Character pc in demoPlayers){
            GameEvents.Events.instance.Raise(new GameEvents.JoinBattleEvent(){Character = pc});
        }

        foreach(Character enemy in demoEnemies)
        {
            GameEvents.Events.instance.Raise(new GameEvents.JoinBattleEvent(){Character = enemy});
        }
    }

    protected override void onTrailerExecute(GameEvents.TrailerExecuteEvent e) {
    }
}
