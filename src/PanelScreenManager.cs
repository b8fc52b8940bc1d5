// The panels of the base and the zone map (mission loadout, objectives, team chooser, level up); None closes them.
public class PanelScreenManager : ScreenManager<PanelScreenManager.Screen>
{
	public enum Screen
	{
		None,
		LoadoutMission,
		Objectives,
		TeamChooser,
		LevelUp
	}

	UIPanel panel;

	protected override void Awake()
	{
		base.Awake();
		panel = UIUtils.GetOrAddComponent<UIPanel>(gameObject);
		panel.OnCancelEvent += onCancel;
	}

	protected override void startupScreen(Screen screen)
	{
		sendScreenData();
		if (screen == Screen.None)
		{
			InputConsolidated.RemovePanel(panel);
		}
		else
		{
			InputConsolidated.AddPanel(panel);
		}
	}

	void onCancel(UIPanel p)
	{
		showScreen(Screen.None);
	}
}
