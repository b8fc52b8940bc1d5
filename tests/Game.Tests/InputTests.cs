/*
 * Drives InputConsolidated through the Rewired test feed and the engine loop, then checks what it
 * reports. The constructor resets the feed, makes a fresh InputConsolidated and steps one frame,
 * so each test starts on the Game layer with mouse and keyboard. Each test presses buttons, steps
 * frames and reads IsButtonDown or IsButtonUp for a layer. They also check that stacked panels,
 * keyboard use, scene loads and loading screens change CurrentInputLayer or hold input back. A
 * press given to the feed is only seen after the next step.
 */
using GameEvents;
using Rewired;
using UnityEngine;
using Xunit;
using Layer = InputConsolidated.InputLayer;

public class InputTests : Scene
{
	public InputTests()
	{
		// The feed is reset before InputConsolidated is made, so the step below reads only what
		// this test feeds.
		ReInput.Feed.Reset();
		Make<InputConsolidated>();
		EngineLoop.Step();
	}

	[Fact]
	public void ConfirmIsDownForExactlyTheFrameItIsPressed()
	{
		Assert.Equal(Layer.Game, InputConsolidated.CurrentInputLayer);
		ReInput.Feed.Press("Confirm");
		// Not down yet: the press is only read on the next step.
		Assert.False(InputConsolidated.IsButtonDown("Confirm", Layer.Game));

		EngineLoop.Step();
		Assert.True(InputConsolidated.IsButtonDown("Confirm", Layer.Game));
		// The press counts only on the current layer, and only for the button that was pressed.
		Assert.False(InputConsolidated.IsButtonDown("Confirm", Layer.Modal));
		Assert.False(InputConsolidated.IsButtonDown("Cancel", Layer.Game));

		EngineLoop.Step();
		// Down holds for one frame; on the following step the same button reports Up.
		Assert.False(InputConsolidated.IsButtonDown("Confirm", Layer.Game));
		Assert.True(InputConsolidated.IsButtonUp("Confirm", Layer.Game));
	}

	[Fact]
	public void APanelOnTheStackMovesInputToTheModalLayerAndTheKeyboardOverridesBoth()
	{
		var panel = Make<UIPanel>("Panel");
		var over = Make<UIPanel>("Over");
		InputConsolidated.AddPanel(panel);
		// The panel added last becomes the current one, and a panel on the stack puts input on the
		// Modal layer.
		InputConsolidated.AddPanel(over);
		EngineLoop.Step();
		Assert.Equal(Layer.Modal, InputConsolidated.CurrentInputLayer);
		Assert.Same(over, InputConsolidated.CurrentPanel);

		ReInput.Feed.Press("Confirm");
		EngineLoop.Step();
		Assert.False(InputConsolidated.IsButtonDown("Confirm", Layer.Game));
		Assert.True(InputConsolidated.IsButtonDown("Confirm", Layer.Modal));

		// Keyboard use outranks the Modal layer; it is set back so that later steps fall back to
		// the panels.
		InputConsolidated.IsKeyboardInUse = true;
		EngineLoop.Step();
		Assert.Equal(Layer.Keyboard, InputConsolidated.CurrentInputLayer);
		InputConsolidated.IsKeyboardInUse = false;

		// Cancelling the top panel pops it at once, without a step, and exposes the one beneath.
		over.OnCancel(null);
		Assert.Same(panel, InputConsolidated.CurrentPanel);
		// After a scene load and a step, input is back on Game, though the lower panel was never
		// cancelled.
		Events.instance.Raise(new SceneWasLoadedEvent { Name = "Base" });
		EngineLoop.Step();
		Assert.Equal(Layer.Game, InputConsolidated.CurrentInputLayer);
	}

	[Fact]
	public void TheLastControllerUsedSetsTheInputMethod()
	{
		Assert.Equal(InputConsolidated.InputType.MouseKeyboard, InputConsolidated.CurrentInputMethod);
		var pad = ReInput.Feed.ConnectJoystick("Pad", System.Guid.NewGuid());
		Assert.True(InputConsolidated.IsControllerConnected);
		var switches = new System.Collections.Generic.List<InputConsolidated.InputType>();
		Events.instance.AddListener<SwitchInputEvent>(e => switches.Add(e.InputType));

		ReInput.Feed.Press("Confirm", pad);
		EngineLoop.Step();
		Assert.True(InputConsolidated.IsControllerInUse);
		Assert.True(InputConsolidated.IsButtonDown("Confirm", Layer.Game));
		ReInput.Feed.Press("Cancel");
		// A press with no joystick comes from mouse and keyboard; switches then holds one event
		// per change, Controller then MouseKeyboard, and none for the starting method.
		EngineLoop.Step(2);
		ReInput.Feed.DisconnectJoystick(pad);
		Assert.False(InputConsolidated.IsControllerConnected);
		Assert.Equal(new[] { InputConsolidated.InputType.Controller, InputConsolidated.InputType.MouseKeyboard }, switches);
	}

	[Fact]
	public void OpenMainMenuOpensTheMenuOverTheGameAndClosesItAgain()
	{
		UnityEngine.SceneManagement.SceneManager.SetActiveSceneByName("Arena");
		var menu = new GameObject("MenuUIModal");
		menu.SetActive(false);
		var window = new GameObject("Window");
		window.transform.SetParent(menu.transform);
		window.SetActive(false);
		var main = new GameObject("MainMenu");
		main.transform.SetParent(window.transform);
		foreach (var name in System.Enum.GetNames(typeof(MainMenu.Screen)))
		{
			new GameObject(name).transform.SetParent(main.transform);
		}
		main.AddComponent<MainMenu>();
		menu.AddComponent<MenuUIModal>();
		// Activated only now, after both components are added, so they wake with the screen
		// objects already under MainMenu.
		menu.SetActive(true);
		EngineLoop.Step();

		ReInput.Feed.Press("Open Main Menu");
		EngineLoop.Step(2);
		Assert.True(MainMenu.IsOpen);
		Assert.True(main.transform.Find("Team").gameObject.activeSelf);
		Assert.Equal(Layer.Modal, InputConsolidated.CurrentInputLayer);

		ReInput.Feed.Press("Open Main Menu");
		EngineLoop.Step(2);
		Assert.False(MainMenu.IsOpen);
		Assert.False(window.activeSelf);
		Assert.Equal(Layer.Game, InputConsolidated.CurrentInputLayer);
	}

	[Fact]
	public void NoButtonIsDownWhileLoading()
	{
		Events.instance.Raise(new ShowLoadingEvent());
		ReInput.Feed.Press("Confirm");
		EngineLoop.Step();
		Assert.False(InputConsolidated.IsButtonDown("Confirm", Layer.Game));
		Events.instance.Raise(new ClearLoadingEvent());
		// Clearing the loading screen lets the held press show as Down at once, without a step.
		Assert.True(InputConsolidated.IsButtonDown("Confirm", Layer.Game));
	}
}
