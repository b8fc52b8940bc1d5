/*
 * A test flow that walks a fresh save through the objective screens, keeping exactly one of five
 * screens active. On enable it creates and initializes save data, marks the first zone's first
 * objective completed and opens the world map. Events then move it along: a Chooser screen event
 * opens that zone's objective map, a loadout event opens the loadout for the objective, and a
 * launch event opens the map of the objective's zone. Each screen is activated first and then
 * receives its data by SendMessage.
 */
using System.Linq;

using UnityEngine;

using GameEvents;

public class TestZoneMapController : MonoBehaviour
{
	#region Private Fields

	[SerializeField] private GameObject worldMap;

	[SerializeField] private GameObject objectiveMap;

	[SerializeField] private GameObject loadoutScreen;

	[SerializeField] private GameObject zoneMap;

	[SerializeField] private GameObject areaMap;

	private SaveData save;

	#endregion

	#region Monobehaviour Messages

	private void OnEnable()
	{
		Events.instance.AddListener<ShowScreenEvent<ObjectiveScreensManager.Screen>>(onShowScreen);
		Events.instance.AddListener<LoadoutObjectiveEvent>(onShowObjective);
		Events.instance.AddListener<LaunchObjectiveEvent>(onLaunchObjective);

		// A new save each time the component is enabled, so progress from an earlier enable is
		// discarded.
		save = new SaveData();
		save.Initialize();

		Zone zone = save.WorldMap.Zones.First();
		Objective objective = zone.Objectives.First();

		save.ProcessObjective(objective, Objective.Status.Completed);

		onShowWorldMap();
	}

	// stop reacting to show and load events
	private void OnDisable()
	{
		Events.instance.RemoveListener<ShowScreenEvent<ObjectiveScreensManager.Screen>>(onShowScreen);
		Events.instance.RemoveListener<LoadoutObjectiveEvent>(onShowObjective);
		Events.instance.RemoveListener<LaunchObjectiveEvent>(onLaunchObjective);
	}

	#endregion

	#region Event Handlers

	private void onShowScreen(ShowScreenEvent<ObjectiveScreensManager.Screen> e)
	{
		// Other screen values are ignored here.
		if(e.Screen == ObjectiveScreensManager.Screen.Chooser)
		{
			onShowObjectiveMap(e.Zone);
		}
	}

	private void onShowObjective(LoadoutObjectiveEvent e)
	{
		onShowLoadout(e.Objective);
	}

	private void onLaunchObjective(LaunchObjectiveEvent e)
	{
		onShowZoneMap(e.Objective.Zone);
	}

	#endregion

	#region Private Methods

	private void onShowWorldMap()
	{
		if(worldMap)
		{
			// Shown before SendMessage, since Unity does not deliver messages to inactive objects.
			show(worldMap);

			worldMap.SendMessage("SetZones", save.WorldMap.Zones);
		}
	}

	private void onShowObjectiveMap(Zone zone)
	{
		if(objectiveMap)
		{
			show(objectiveMap);

			// An empty zone triggers AddObjectives on the whole world map before the zone is
			// passed to the objective map.
			if(zone.Objectives.Count == 0)
			{
				save.WorldMap.AddObjectives();
			}

			objectiveMap.SendMessage("SetMap", zone);
		}
	}

	private void onShowLoadout(Objective objective)
	{
		if(loadoutScreen)
		{
			show(loadoutScreen);

			// The save is sent before the objective, so the loadout screen already holds the save
			// when it receives the objective.
			loadoutScreen.SendMessage("SetSaveData", save);

			loadoutScreen.SendMessage("SetObjective", objective);
		}
	}

	private void onShowZoneMap(Zone zone)
	{
		if(zoneMap)
		{
			show(zoneMap);

			zoneMap.SendMessage("SetMap", zone);
		}
	}

	private void onShowAreaMap(MapArea area)
	{
		if(areaMap)
		{
			show(areaMap);

			areaMap.SendMessage("SetMap", area);
		}
	}

	/// <summary>
	/// Activates the target and deactivates the rest by reference comparison. Unlike the callers,
	/// it dereferences all five fields, so each must be assigned.
	/// </summary>
	private void show(GameObject toShow)
	{
		worldMap.SetActive(worldMap == toShow);
		objectiveMap.SetActive(objectiveMap == toShow);
		zoneMap.SetActive(zoneMap == toShow);
		areaMap.SetActive(areaMap == toShow);
		loadoutScreen.SetActive(loadoutScreen == toShow);
	}

	#endregion
}
