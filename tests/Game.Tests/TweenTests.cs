using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The start splash (StartUI) is a DOTween Sequence: the game waits for it to finish (GameManager.StartComplete) before the title.
public class TweenTests : Scene
{
	// the GameManager the splash reports to, without its own scene loading (its object stays inactive)
	static GameManager Manager()
	{
		// Inactive before AddComponent, so Awake and OnEnable do not run on the GameManager.
		var go = new GameObject("GameManager");
		go.SetActive(false);
		// Set by hand because the GameManager's own Awake never runs here, and StartUI reports to
		// this instance.
		GameManager.instance = go.AddComponent<GameManager>();
		return GameManager.instance;
	}

	static Image Splash(StartUI start)
	{
		var logo = new GameObject("logo").AddComponent<Image>();
		Wire(start, "logo", logo);
		Wire(start, "coName", new GameObject("coName").AddComponent<Image>());
		return logo;
	}

	[Fact]
	public void StartSplashSequenceEndsAtFourSecondsAndCompletesTheStart()
	{
		var manager = Manager();
		var start = Make<StartUI>();
		var logo = Splash(start);

		// Midway, 120 steps in, the start must still be pending.
		EngineLoop.Step(60 * 2);
		Assert.False(manager.StartComplete);
		Assert.InRange(logo.rectTransform.localScale.x, 0.5f, 1f);

		// That makes 252 steps in all; the 12 past 240 are slack beyond the sequence's end.
		EngineLoop.Step(60 * 2 + 12);
		Assert.True(manager.StartComplete);
		Assert.Equal(0f, logo.color.a, 2);
	}

	[Fact]
	public void ConfirmSkipsTheSplashAndKillsItsSequence()
	{
		var manager = Manager();
		Make<InputConsolidated>();
		var start = Make<StartUI>();
		var logo = Splash(start);
		// The sequence must already be running when Confirm arrives.
		EngineLoop.Step(30);

		Rewired.ReInput.Feed.Press("Confirm");
		EngineLoop.Step(2);
		Assert.True(manager.StartComplete);

		// the killed sequence no longer moves the logo
		var scale = logo.rectTransform.localScale;
		EngineLoop.Step(60);
		Assert.Equal(scale, logo.rectTransform.localScale);
	}
}
