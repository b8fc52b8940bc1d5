using GameEvents;
using Rewired;
using UnityEngine;
using Xunit;
using Layer = InputConsolidated.InputLayer;

public class InputTests : Scene
{
	public InputTests()
	{
		ReInput.Feed.Reset();
		Make<InputConsolidated>();
		EngineLoop.Step();
	}

	[Fact]
	public void ConfirmIsDownForExactlyTheFrameItIsPressed()
	{
		Assert.Equal(Layer.Game, InputConsolidated.CurrentInputLayer);
		ReInput.Feed.Press("Confirm");
		Assert.False(InputConsolidated.IsButtonDown("Confirm", Layer.Game));

		EngineLoop.Step();
		Assert.True(InputConsolidated.IsButtonDown("Confirm", Layer.Game));
		Assert.False(InputConsolidated.IsButtonDown("Confirm", Layer.Modal));
		Assert.False(InputConsolidated.IsButtonDown("Cancel", Layer.Game));

		EngineLoop.Step();
		Assert.False(InputConsolidated.IsButtonDown("Confirm", Layer.Game));
		Assert.True(InputConsolidated.IsButtonUp("Confirm", Layer.Game));
	}

	[Fact]
	public void APanelOnTheStackMovesInputToTheModalLayerAndTheKeyboardOverridesBoth()
	{
		var panel = Make<UIPanel>("Panel");
		var over = Make<UIPanel>("Over");
		InputConsolidated.AddPanel(panel);
		InputConsolidated.AddPanel(over);
		EngineLoop.Step();
		Assert.Equal(Layer.Modal, InputConsolidated.CurrentInputLayer);
		Assert.Same(over, InputConsolidated.CurrentPanel);

		ReInput.Feed.Press("Confirm");
		EngineLoop.Step();
		Assert.False(InputConsolidated.IsButtonDown("Confirm", Layer.Game));
		Assert.True(InputConsolidated.IsButtonDown("Confirm", Layer.Modal));

		InputConsolidated.IsKeyboardInUse = true;
		EngineLoop.Step();
		Assert.Equal(Layer.Keyboard, InputConsolidated.CurrentInputLayer);
		InputConsolidated.IsKeyboardInUse = false;

		over.OnCancel(null);
		Assert.Same(panel, InputConsolidated.CurrentPanel);
		Events.instance.Raise(new SceneWasLoadedEvent { Name = "Base" });
		EngineLoop.Step();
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
		Assert.True(InputConsolidated.IsButtonDown("Confirm", Layer.Game));
	}
}
