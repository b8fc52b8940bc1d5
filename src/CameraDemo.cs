/*
 * Demo scene that needs no setup or trailer reaction and raises StartBattleEvent when monitoring
 * starts.
 */
using GameEvents;
public class CameraDemo : DemoManager
{
    public override void StartMonitoring()
    {
        Events.instance.Raise(new StartBattleEvent());
    }

    protected override void initialSetup()
    {
    }

    protected override void onTrailerExecute(TrailerExecuteEvent e)
    {
    }
}
