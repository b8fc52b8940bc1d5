/*
 * Checks that the loading modal shows and hides its modal object on the show and clear loading
 * events, and ignores them once its own object is disabled.
 */
using GameEvents;
using UnityEngine;
using Xunit;

public class EngineTests : Scene
{
	[Fact]
	public void LoadingModalFollowsTheLoadingEventsItListensToFromOnEnable()
	{
		var modal = new GameObject("modal");
		var loading = new GameObject("LoadingModal");
		loading.SetActive(false);
		Wire(loading.AddComponent<LoadingModal>(), "modal", modal);
		// Activated only after the wiring, so OnEnable finds the modal already set.
		loading.SetActive(true);
		EngineLoop.Step();

		Events.instance.Raise(new ShowLoadingEvent());
		Assert.True(modal.activeSelf);
		Events.instance.Raise(new ClearLoadingEvent());
		Assert.False(modal.activeSelf);

		loading.SetActive(false);
		Events.instance.Raise(new ShowLoadingEvent());
		Assert.False(modal.activeSelf);
	}
}
