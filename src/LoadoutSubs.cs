/*
 * Passes a list of subs to the grid child, then registers this panel for input. Cancelling
 * unregisters the panel and raises an event that asks for the Loadout screen. Disabling also
 * unregisters the panel.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class LoadoutSubs : MonoBehaviour
{
	[SerializeField] GameObject subsGrid;
	UIPanel panel;

	void Awake()
	{
		panel = UIUtils.GetOrAddComponent<UIPanel>(gameObject);
	}

	void OnEnable()
	{
		panel.OnCancelEvent += onCancel;
	}

	void OnDisable()
	{
		InputConsolidated.RemovePanel(panel);
		panel.OnCancelEvent -= onCancel;
	}

	public void SetSubs(List<Sub> subs)
	{
		if (subsGrid)
		{
			subsGrid.SendMessage("SetSubs", subs);
		}

		InputConsolidated.AddPanel(panel);
	}

	void onCancel(UIPanel obj)
	{
		InputConsolidated.RemovePanel(panel);
		GameEvents.Events.instance.Raise(new GameEvents.ShowScreenEvent<ObjectiveLoadoutPanel.Screen> { Screen = ObjectiveLoadoutPanel.Screen.Loadout });
	}
}
