/*
 * Runs a cutscene scene that loads the Base scene when its cinematic dialog ends or whenever
 * Advance is pressed. Setup builds an easy mission from the asset that matches the current scene
 * name, sets the light colour and runs base setup. It then waits half a second before initializing
 * the camera. StartMonitoring shows the "prolog2" cutscene, and animate ignores every cue.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

#pragma warning disable CS0649
/// <summary>
/// Manager for scene that appears after a new game is started
/// </summary>
public class PrologTwoManager : CutsceneMissionManager
{
	[SerializeField] private ThemeAsset themeAsset;

	/// <summary>
	/// Adds 20 to each map axis, so a 30 by 20 map becomes 50 by 40.
	/// </summary>
	protected override Vector2 mapSizeBuffer => new Vector2(mapSize.x + 20.0f, mapSize.y + 20.0f);

	private void Update()
	{
		if (InputConsolidated.IsButtonDown("Advance", InputConsolidated.InputLayer.Game))
		{
			this.onEndCinematic();
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		GameEvents.Events.instance.AddListener<GameEvents.CinematicDialogEndEvent>(onCinematicDialogEnd);
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		GameEvents.Events.instance.RemoveListener<GameEvents.CinematicDialogEndEvent>(onCinematicDialogEnd);
	}

	private void onCinematicDialogEnd(GameEvents.CinematicDialogEndEvent e)
	{
		this.onEndCinematic();
	}

	private void onEndCinematic()
	{
		GameEvents.Events.instance.Raise(new GameEvents.LoadSceneEvent() { Name = "Base" });
	}

	public override void StartMonitoring()
	{
		GameEvents.Events.instance.Raise(new GameEvents.ShowCutsceneEvent() { ID = "prolog2" });
	}

	public override IEnumerator SetupMission()
	{
		this.mission = new MissionBuilder
		{
			ThemeAsset = this.themeAsset,
			Asset = AssetFinder.AllMissions.FirstOrDefault(m => m.Scene.Name == GameManager.CurrentSceneName),
		}.Mission;

		this.mission.DifficultyLevel = Mission.Difficulty.Easy;
		this.updateLightColor(Utils.GetHexColor("9195E88E"));

		yield return StartCoroutine(base.SetupMission());

		yield return new WaitForSeconds(0.5f);

		this.initializeCamera();
	}

	protected override void animate(string value)
	{
	}
}
