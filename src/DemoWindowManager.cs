/*
 * Answers each window-config event by creating the window prefab for the configured type under
 * parent, but only if no window object is held yet. It then sends that object the type and the
 * event's window by message, so later events reuse the same instance.
 */
using UnityEngine;

#pragma warning disable CS0649
public class DemoWindowManager : UnityEngine.MonoBehaviour 
{
	[SerializeField] private Window.Type type;
	[SerializeField] private Transform parent;
	[SerializeField] private GameObject windowGo;

	private void OnEnable()
	{
		GameEvents.Events.instance.AddListener<GameEvents.WindowConfigEvent>(onCreateWindow);
	}

	private void OnDisable()
	{
		GameEvents.Events.instance.RemoveListener<GameEvents.WindowConfigEvent>(onCreateWindow);
	}

	private void onCreateWindow(GameEvents.WindowConfigEvent e)
	{
		if (!this.windowGo)
		{
			this.windowGo = UIUtils.InstantiatePrefab(e.Window.GetWindowPrefab(this.type), this.parent, e.Window.WindowLocation);
		}
		this.windowGo.SendMessage("SetWindowType", this.type);
		this.windowGo.SendMessage("SetWindow", e.Window);
	}
}
