using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The start as the program runs it: boot the "Start" scene, let the splash run, press Confirm, reach the title.
public class BootTests : Scene
{
	[Fact]
	public void BootReachesTheTitleWhoseManagerSpawnsTheCrewAndSetsTheRunnerWandering()
	{
		// Each run gets its own data folder, so no save or setting from an earlier run is read.
		// The finally block deletes it.
		string data = Path.Combine(Path.GetTempPath(), "boot-" + System.Guid.NewGuid().ToString("N"));
		try
		{
			Player.Boot(data);
			// 120 frames let the splash run before Confirm is pressed. The scene must still be
			// Start at that point.
			EngineLoop.Step(120);
			Assert.Equal("Start", SceneManager.GetActiveScene().name);
			Assert.True(Rewired.ReInput.Feed.Press("Confirm"));
			EngineLoop.Step();
			// Waits up to 600 steps for both the Title scene and its spawned characters, since the
			// scene can be active before the crew exists.
			EngineLoop.StepUntil(() => SceneManager.GetActiveScene().name == "Title" && Object.FindObjectsOfType<CharacterBattle>().Length > 0, 600);

			Assert.Equal("Title", SceneManager.GetActiveScene().name);
			Assert.NotNull(Object.FindObjectOfType<TitleManager>());
			// the kiosk's idle timer is the kiosk build's only
			Assert.Null(Object.FindObjectOfType<ConventionManager>());
			// the crew: three mercs, each a character on one of the title's spawn points
			var crew = Object.FindObjectsOfType<CharacterBattle>().Where(c => c.CompareTag("Player")).ToArray();
			Assert.Equal(3, crew.Length);
			// the runner leaves its place for a spawn point, along a path
			Transform runner = TitleManager.Target;
			Vector3 from = runner.position;
			EngineLoop.Step(120);
			Assert.NotEqual(from, runner.position);
		}
		finally
		{
			// Runs whether or not an assertion failed, so the next test does not inherit this
			// boot's loop.
			EngineLoop.Reset();
			Directory.Delete(data, true);
		}
	}
}
