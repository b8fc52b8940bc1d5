using UnityEngine;
using System.Linq;

public class TestZoneMap : MonoBehaviour
{
	#region Public Fields
	
	[SerializeField] private int zoneLevel = 1;

	#endregion

	#region Monobehaviour Messages

	/// <summary>
	/// Builds a fresh world map and opens the first zone whose unlock level equals zoneLevel; First
	/// throws if none does.
	/// </summary>
	private void Start()
	{
		WorldMap map = new WorldMap();

		// select zone id or level
		Zone zone = map.Zones.First(z => z.UnlockLevel == zoneLevel);

		map.CurrentZone = zone;

		// add an objective
		Objective objective = map.AddObjective();

		// set this as the current objective
		map.SetActiveObjective(objective);

		GameState.CurrentObjective = objective;

		// GoalMapArea may be null and is then logged as Not Found.
		Debug.LogFormat("objective is {0}", map.CurrentObjective.GoalMapArea != null ? map.CurrentObjective.GoalMapArea.NameDisplay : "Not Found");

		gameObject.SendMessage("SetMap", zone);
	}

	#endregion
}
