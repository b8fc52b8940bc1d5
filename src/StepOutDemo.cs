/// <summary>
/// Demo manager that creates the room at setup; on any trailer trigger it starts a battle, enters
/// every demo player and enemy into it, and unlocks the camera.
/// </summary>
public class StepOutDemo : DemoManager
{
    protected override void initialSetup()
    {
        room = createRoom(mission, map);
    }

    /// <summary>
    /// Which trailer element fired is not checked, so each trigger raises the battle events again.
    /// </summary>
    protected override void onTrailerExecute(GameEvents.TrailerExecuteEvent e)
    {
        GameEvents.Events.instance.Raise(new GameEvents.StartBattleEvent());
        foreach (var demoPlayer in demoPlayers)
        {
            GameEvents.Events.instance.Raise(new GameEvents.JoinBattleEvent() { Character = demoPlayer });
        }
        foreach (var demoEnemy in demoEnemies)
        {
            GameEvents.Events.instance.Raise(new GameEvents.JoinBattleEvent() { Character = demoEnemy });
        }
        GameEvents.Events.instance.Raise(new GameEvents.LockCameraEvent() { Locked = false });
    }
}
