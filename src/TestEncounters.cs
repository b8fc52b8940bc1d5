/*
 * A debug screen that builds a random hard mission and raises a ShowEncounterEvent with it when
 * the button is clicked. The zone, mission type and faction are chosen at random, leaving out the
 * excluded mission types and the None faction. If an objective id is typed, the matching objective
 * asset is attached for the chosen zone. The encounter is generated before the event is raised.
 */
using UnityEngine;
using TMPro;
using System.Linq;
using System.Collections.Generic;

public class TestEncounters : MonoBehaviour
{
	#region Private Fields

	[SerializeField] private ButtonUI button;

	[SerializeField] private TMP_InputField objectiveId;

	[SerializeField] private TMP_InputField encounterIdRaw;

	// some mission types are too complex to start building first so avoid randomly giving them
	private List<MissionType> missionTypeExlusions = new List<MissionType>()
	{ MissionType.Exit, MissionType.Start, MissionType.Final, MissionType.OutOfFuel, MissionType.Tutorial, MissionType.Tutorial};

	#endregion

	#region Monobehaviour Messages

	private void Awake()
	{
		// The button field must be assigned, since it is used without a null check.
		button.OnClick = onClickLoad;
	}

	#endregion

	#region Event Handlers

	private void onClickLoad()
	{
		GameEvents.ShowEncounterEvent e = new GameEvents.ShowEncounterEvent()
		{
			Mission = createMission()
		};

		GameEvents.Events.instance.Raise(e);
	}

	#endregion

	#region Private Methods

	private Mission createMission()
	{
		Zone zone = new Zone()
		{
			Asset = Utils.GetRandom(AssetFinder.AllZones)
		};

		Objective objective = null;

		// create an objective here if someone tries to create a pass objective mission
		if (!string.IsNullOrEmpty(objectiveId.text))
		{
			// The id must match exactly. When no ID matches, FirstOrDefault yields null and the
			// objective is created with no asset.
			ObjectiveAsset goalAsset = AssetFinder.AllObjectives.FirstOrDefault(i => i.ID == objectiveId.text);

			objective = new Objective()
			{
				Asset = goalAsset,
				Zone = zone
			};
		}

		// The same zone object is shared by the objective, the mission and the encounter. The
		// mission is read back from the builder's Mission property.
		Mission mission = new MissionBuilder()
		{
			Difficulty = Mission.Difficulty.Hard,
			MissionType = Utils.GetRandom(AssetFinder.AllMissionTypes.Where(m => !missionTypeExlusions.Contains(m.MissionType))).MissionType,
			Faction = Utils.GetRandom(AssetFinder.AllFactions.Where(f => f.Faction != Character.Faction.None)).Faction,
			Objective = objective,
			Zone = zone
		}.Mission;

		Debug.LogFormat("show mission {0} faction {1} ", mission.MissionType, mission.Faction);

		// make the encounter
		mission.Encounter = MissionEncounter.New(mission, zone);

		// The returned mission already has its encounter.
		return mission;
	}

	#endregion
}
