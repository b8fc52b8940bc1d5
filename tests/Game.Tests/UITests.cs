/*
 * Builds the credits grid, the confirm modal, the main menu, ButtonUI and PanelScreenManager by
 * hand, sets their private fields with Wire and steps the engine loop to check what each shows and
 * how it answers clicks and cancels. The constructor gives every test a fresh input feed and
 * InputConsolidated, so panels and modals opened in one test start on an empty input stack.
 * Confirm tests check both the answer passed to the caller and which panel is current afterwards.
 */
using System.Linq;
using GameEvents;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class UITests : Scene
{
	/// <summary>
	/// One step lets the new InputConsolidated start before a test adds panels to it.
	/// </summary>
	public UITests()
	{
		Rewired.ReInput.Feed.Reset();
		Make<InputConsolidated>();
		EngineLoop.Step();
	}

	/// <summary>
	/// Tests look objects up by these names, so the name given here is the one later Find and
	/// dictionary lookups use.
	/// </summary>
	static GameObject child(GameObject parent, string name)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform);
		return go;
	}

	static T ui<T>(GameObject parent, string name) where T : Component => child(parent, name).AddComponent<T>();

	[Fact]
	public void TheCreditsGridListsEachCreditedTrackOnceEachTimeItOpens()
	{
		var prefab = new GameObject("CreditItem");
		Wire(prefab.AddComponent<CreditsLinksButton>(), "displayTrack", ui<TextMeshProUGUI>(prefab, "Track"));
		prefab.SetActive(false);
		var grid = new GameObject("Credits");
		// The grid stays inactive until its prefab is wired, so its enable code never runs with an
		// empty gridItemPrefab.
		grid.SetActive(false);
		Wire(grid.AddComponent<CreditLinksGrid>(), "gridItemPrefab", prefab);

		// Opening it twice checks that a second opening lists each track once, not twice.
		grid.SetActive(true);
		grid.SetActive(false);
		grid.SetActive(true);
		EngineLoop.Step();

		// Both lists are sorted so only their contents are compared; NotEmpty keeps the test from
		// passing on two empty lists.
		var credited = AssetFinder.AllMusic.Where(m => m.ShowCredit).Select(m => m.Name).OrderBy(n => n);
		Assert.NotEmpty(credited);
		var shown = grid.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text).OrderBy(n => n);
		Assert.Equal(credited, shown);
	}

	// The shared confirm modal, as the scene holds it under the ModalManager.
	static (GameObject window, ButtonUI yes) confirmModal()
	{
		var manager = new GameObject("Modals");
		var modal = child(manager, "ConfirmModal");
		// The modal starts hidden; the assertions check its Window child, which opening should
		// activate.
		modal.SetActive(false);
		var window = child(modal, "Window");
		var confirm = modal.AddComponent<ConfirmModal>();
		var yes = ui<Button>(window, "Yes").gameObject.AddComponent<ButtonUI>();
		Wire(confirm, "confirmYes", yes);
		Wire(confirm, "confirmNo", ui<Button>(window, "No").gameObject.AddComponent<ButtonUI>());
		Wire(confirm, "confirmMessage", ui<TextMeshProUGUI>(window, "Message"));
		Wire(confirm, "confirmYesMessage", ui<TextMeshProUGUI>(window, "YesText"));
		Wire(confirm, "confirmNoMessage", ui<TextMeshProUGUI>(window, "NoText"));
		manager.AddComponent<ModalManager>();
		EngineLoop.Step();
		return (window, yes);
	}

	[Fact]
	public void AConfirmOpensOnTheInputStackAndItsAnswerClosesItOff()
	{
		var basePanel = Make<UIPanel>("Base");
		InputConsolidated.AddPanel(basePanel);
		var (window, yes) = confirmModal();

		bool? answer = null;
		// Action gets true for yes and false for a cancel, which the two halves of this test check
		// in turn.
		Events.instance.Raise(new OpenConfirmEvent { Message = "Quit?", Action = ok => answer = ok });
		EngineLoop.Step();
		Assert.True(window.activeInHierarchy);
		Assert.Same(window, InputConsolidated.CurrentPanel.gameObject);
		Assert.Equal(InputConsolidated.InputLayer.Modal, InputConsolidated.CurrentInputLayer);

		click(yes);
		EngineLoop.Step();
		Assert.True(answer);
		Assert.False(window.activeInHierarchy);
		Assert.Same(basePanel, InputConsolidated.CurrentPanel);

		Events.instance.Raise(new OpenConfirmEvent { Message = "Again?", Action = ok => answer = ok });
		EngineLoop.Step();
		// The current panel is the modal's window here, so cancelling it answers false and pops
		// back to basePanel.
		InputConsolidated.CurrentPanel.OnCancel(null);
		EngineLoop.Step();
		Assert.False(answer);
		Assert.False(window.activeInHierarchy);
		Assert.Same(basePanel, InputConsolidated.CurrentPanel);
	}

	[Fact]
	public void QuittingFromTheMenuWaitsForTheConfirm()
	{
		var (window, yes) = confirmModal();
		var menu = new GameObject("MainMenu");
		menu.SetActive(false);
		Wire(menu.AddComponent<MainMenu>(), "quitButton", ui<ButtonUI>(menu, "Quit"));
		menu.SetActive(true);
		EngineLoop.Step();
		int quits = 0;
		Events.instance.AddListener<QuitEvent>(e => quits++);

		click(menu.transform.Find("Quit"));
		EngineLoop.Step();
		Assert.True(window.activeInHierarchy);
		Assert.Equal(0, quits);
		// No step comes between the click and the count, so the QuitEvent has to be raised during
		// the yes click itself.
		click(yes);
		Assert.Equal(1, quits);
	}

	[Fact]
	public void AButtonRunsItsOnClickOnlyWhenInteractable()
	{
		var plain = Make<ButtonUI>("Plain");
		var withButton = new GameObject("WithButton");
		withButton.AddComponent<Button>();
		var wrapped = withButton.AddComponent<ButtonUI>();
		EngineLoop.Step();
		int clicks = 0;
		plain.OnClick = () => clicks++;
		// Adding 1 and 10 makes the total show which buttons ran: 11 means each ran once.
		wrapped.OnClick = () => clicks += 10;

		click(plain);
		click(wrapped);
		Assert.Equal(11, clicks);

		plain.Interactable = false;
		wrapped.Interactable = false;
		click(plain);
		click(wrapped);
		Assert.Equal(11, clicks);
		// The disabled colour is only expected after a step, not at the moment Interactable is
		// set.
		EngineLoop.Step();
		Assert.Equal(GameColors.disabledColor, plain.Color);
	}

	/// <summary>
	/// Put on every screen object, it records the objective it is given and how many times Startup
	/// runs.
	/// </summary>
	class ScreenRecorder : MonoBehaviour
	{
		public Objective Objective;
		public int Startups;
		void SetObjective(Objective objective) => Objective = objective;
		void Startup() => Startups++;
	}

	[Fact]
	public void AShowScreenEventShowsThatScreenAloneWithItsDataAndCancelClosesIt()
	{
		var manager = new GameObject("Panels");
		// Each Screen value gets a child of the same name, so a screen can be checked by its name.
		foreach (var name in System.Enum.GetNames(typeof(PanelScreenManager.Screen)))
		{
			child(manager, name).AddComponent<ScreenRecorder>();
		}
		var screens = manager.GetComponent<Transform>().Cast<Transform>().ToDictionary(t => t.name, t => t.gameObject);
		var panels = manager.AddComponent<PanelScreenManager>();
		EngineLoop.Step();

		var objective = new Objective();
		Events.instance.Raise(new ShowScreenEvent<PanelScreenManager.Screen> { Screen = PanelScreenManager.Screen.Objectives, Objective = objective });
		Assert.Equal(new[] { "Objectives" }, screens.Where(s => s.Value.activeSelf).Select(s => s.Key));
		var shown = screens["Objectives"].GetComponent<ScreenRecorder>();
		Assert.Same(objective, shown.Objective);
		Assert.Equal(1, shown.Startups);
		EngineLoop.Step();
		Assert.Same(panels.gameObject, InputConsolidated.CurrentPanel.gameObject);

		InputConsolidated.CurrentPanel.OnCancel(null);
		// Cancel leaves only the screen named None active.
		Assert.Equal(new[] { "None" }, screens.Where(s => s.Value.activeSelf).Select(s => s.Key));
	}
}
