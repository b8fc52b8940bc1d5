// The objective screens of the zone map: the chooser of a zone's objectives and the loadout of the chosen one.
public class ObjectiveScreensManager : ScreenManager<ObjectiveScreensManager.Screen>
{
	public enum Screen
	{
		None,
		Chooser,
		Loadout
	}

	protected override void startupScreen(Screen screen)
	{
		if (screen == Screen.Chooser && lastEvent != null && lastEvent.Objectives == null && lastEvent.Zone != null && openScreen != null)
		{
			openScreen.SendMessage("SetObjectives", GameState.Objectives.FindAll(o => o.Zone == lastEvent.Zone), UnityEngine.SendMessageOptions.DontRequireReceiver);
		}
		sendScreenData();
	}
}
