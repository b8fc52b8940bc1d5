/*
 * Test component that loads a map area from a freshly initialized save and drives a mission
 * through its lifecycle events. OnEnable subscribes to the mission events, builds a new SaveData,
 * picks a zone and area, and sends SetMapArea to this GameObject. It remembers the mission from
 * the last SetCurrentMissionNodeEvent and forwards encounter start, outcome and after-mission
 * events only for that mission. Showing the mission loadout screen counts as finishing the
 * mission, which chains MissionCompleted into ExecuteAfterMission.
 */
using System.Linq;
using UnityEngine;

public class TestAreaMap : MonoBehaviour
{
	[SerializeField]
	private Character.Faction faction = 0;

	[SerializeField]
	private MapAreaType mapAreaType = 0;

	private Mission CurrentMission;

	private void OnEnable()
	{
        GameEvents.Events.instance.AddListener<GameEvents.SetCurrentMissionNodeEvent>(onSetCurrentMissionNode);
		GameEvents.Events.instance.AddListener<GameEvents.StartEncounterEvent>(onStartEncounter);
		GameEvents.Events.instance.AddListener<GameEvents.ExecuteEncounterOutcomeEvent>(onExecuteEncounterOutcome);
		GameEvents.Events.instance.AddListener<GameEvents.ShowScreenEvent<PanelScreenManager.Screen>>(onShowLoadout);
		GameEvents.Events.instance.AddListener<GameEvents.MissionCompletedEvent>(onMissionCompleted);
		GameEvents.Events.instance.AddListener<GameEvents.ExecuteAfterMissionEvent>(onExecuteAfterMission);
		GameEvents.Events.instance.AddListener<GameEvents.CompleteNodeEvent>(onCompleteNode);

		SaveData save = new SaveData();
		save.Initialize();
		// Prefers the first zone of the configured faction, and otherwise takes any random zone.
		Zone z = save.WorldMap.Zones.FirstOrDefault(zone => zone.Faction == faction);
		if(z == null)
		{
			z = save.WorldMap.Zones.GetRandom();
		}
		// Takes a random area of the configured type; if that yields null, any area of the zone is
		// used.
		MapArea area = z.MapAreas.Where(mapArea => mapArea.MapAreaType == mapAreaType).GetRandom();
		if(area == null)
		{
			area = z.MapAreas.GetRandom();
		}

		// A component on this GameObject must handle SetMapArea.
		gameObject.SendMessage("SetMapArea", area);
	}

	private void OnDisable()
	{
		GameEvents.Events.instance.RemoveListener<GameEvents.SetCurrentMissionNodeEvent>(onSetCurrentMissionNode);
		GameEvents.Events.instance.RemoveListener<GameEvents.StartEncounterEvent>(onStartEncounter);
		GameEvents.Events.instance.RemoveListener<GameEvents.ExecuteEncounterOutcomeEvent>(onExecuteEncounterOutcome);
		GameEvents.Events.instance.RemoveListener<GameEvents.ShowScreenEvent<PanelScreenManager.Screen>>(onShowLoadout);
		GameEvents.Events.instance.RemoveListener<GameEvents.MissionCompletedEvent>(onMissionCompleted);
		GameEvents.Events.instance.RemoveListener<GameEvents.ExecuteAfterMissionEvent>(onExecuteAfterMission);
		GameEvents.Events.instance.RemoveListener<GameEvents.CompleteNodeEvent>(onCompleteNode);
	}

	private void onSetCurrentMissionNode(GameEvents.SetCurrentMissionNodeEvent e)
	{
		CurrentMission = e.Mission;
	}

	private void onStartEncounter(GameEvents.StartEncounterEvent e)
	{
		if(e.Mission == CurrentMission)
		{
			// The encounter start is forwarded with a null argument.
			e.Mission.OnStartEncounter(null);
		}
	}

	private void onExecuteEncounterOutcome(GameEvents.ExecuteEncounterOutcomeEvent e)
	{
		if(e.Mission == CurrentMission)
		{
			e.Mission.OnExecuteEncounterOutcome(e.Encounter.FinalScriptOutcome);
		}
	}

	private void onShowLoadout(GameEvents.ShowScreenEvent<PanelScreenManager.Screen> e)
	{
		if (e.Screen == PanelScreenManager.Screen.LoadoutMission)
		{
			// Clears Failed and reports the current mission as complete. CurrentMission must
			// already be set by an earlier node event.
			CurrentMission.Failed = false;
			GameEvents.Events.instance.Raise(new GameEvents.MissionCompletedEvent() { Mission = CurrentMission});
		}
	}

	private void onMissionCompleted(GameEvents.MissionCompletedEvent e)
	{
		if(e.Mission == CurrentMission)
		{
            // Marks the tactical part done, then raises the after-mission step, which
            // onExecuteAfterMission handles for the same mission.
            CurrentMission.TacticalCompleted = true;
			GameEvents.Events.instance.Raise(new GameEvents.ExecuteAfterMissionEvent() { Mission = CurrentMission});
		}
	}

	private void onExecuteAfterMission(GameEvents.ExecuteAfterMissionEvent e)
	{
		if(e.Mission == CurrentMission)
		{
			e.Mission.OnExecuteEncounterAfter();
		}
	}

	private void onCompleteNode(GameEvents.CompleteNodeEvent e)
	{
        // Unlike the other handlers, this completes any Mission node, not only the current one.
        if (e.Node is Mission)
		{
            ((Mission)e.Node).CompleteNode();
		}
	}
}
