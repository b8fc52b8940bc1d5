using System.IO;
using System.Linq;
using GameEvents;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// The save job: the game in play is written to its slot file (SerializedFile: WebAPI.JSON over FullSerializer, obfuscated) and
// read back; FullSerializer's processor runs the game's ISerializable hooks on every object read. And the bug report job, which
// attaches that save.
public class SaveFileTests : Scene
{
	/// <summary>
	/// Each test class has its own temp folder, so the settings tests' preferences never mix with
	/// these saves.
	/// </summary>
	static readonly string folder = Path.Combine(Path.GetTempPath(), "game-tests-saves");

	public SaveFileTests()
	{
		// xUnit builds a new instance for every test, so each test starts with no slot files and
		// no reports left by another.
		if (Directory.Exists(folder))
			Directory.Delete(folder, true);
		// Slot files and the UserReports folder read below both land under this folder.
		Application.SetPersistentDataPath(folder);
	}

	static SaveData NewGame()
	{
		var game = new SaveData { GameMode = GameMode.Easy, PlayTime = 1234f };
		// The test below reads Inventory.Team and WorldMap.CurrentZone, so the game is initialized
		// before it is saved.
		game.Initialize();
		return game;
	}

	[Fact]
	public void ASaveReadBackKeepsItsFieldsAndSharedObjectsAndItsHooksRestoreTheAssets()
	{
		var game = NewGame();
		game.AddTag("met_the_captain");
		// The same character object is now held twice; the load must keep it one object
		// (Assert.Same below), not two equal copies.
		game.DisplayQueue.Enqueue(game.Inventory.Team[0]);   // as GameState queues an unlocked recruit's notice
		// One SerializedFile writes and a fresh one reads, so nothing the writer kept in memory
		// can stand in for the file.
		new SerializedFile<SaveData> { Filename = "DOE_SaveData005_1" }.MakeCopy(game);

		var file = new SerializedFile<SaveData> { Filename = "DOE_SaveData005_1" };
		file.Load();
		var loaded = file.Data;

		// The tag never appears in the file's text as written, yet it is still read back.
		Assert.DoesNotContain("met_the_captain", File.ReadAllText(file.FilePath));
		Assert.Equal((GameMode.Easy, 1234f), (loaded.GameMode, loaded.PlayTime));
		Assert.True(loaded.HasTag("met_the_captain"));
		Assert.Equal(game.WorldMap.CurrentZone.ID, loaded.WorldMap.CurrentZone.ID);
		Assert.Same(loaded.Inventory.Team[0], loaded.DisplayQueue.Peek());
		// Equipment.OnDeserialized finds each weapon's asset again by its id
		Assert.Equal(game.Inventory.Team.Select(c => ((Equipment)c.Weapon).Asset), loaded.Inventory.Team.Select(c => ((Equipment)c.Weapon).Asset));
		Assert.All(loaded.Inventory.Team, c => Assert.NotNull(((Equipment)c.Weapon).Asset));
	}

	// a save cut short (the game stopped while writing) is listed as an empty slot, like a missing one, and the others still load
	// and show their play time in whole hours, past a day too
	[Fact]
	public void ACutShortSlotIsListedEmpty()
	{
		var good = new SerializedFile<SaveData> { Filename = "DOE_SaveData005_2" };
		var game = NewGame();
		// 25 * 3600 * 1000 = 90,000,000, which shows as "25.0 hrs" below: more than a day, still
		// counted in hours.
		game.PlayTime = 25 * 3600 * 1000f;
		good.MakeCopy(game);
		var text = File.ReadAllText(good.FilePath);
		// Slot 0 gets the first half of a good save's text; slot 1 has no file at all.
		File.WriteAllText(Path.Combine(folder, "DOE_SaveData005_0.dat"), text.Substring(0, text.Length / 2));

		var state = Make<GameState>();
		state.StartCoroutine(state.LoadSlotsAsync());
		// One step per slot and one more gives the coroutine the frames to finish reading every
		// slot.
		EngineLoop.Step(GameState.SlotCount + 1);

		// Cut short (slot 0) and missing (slot 1) both come back null; only slot 2 loads.
		Assert.Equal(new[] { false, false, true }, state.SaveSlots.Select(s => s != null));
		var slot = Make<SlotSaveData>();
		var playTime = Make<TextMeshProUGUI>();
		Wire(slot, "playTime", playTime);
		slot.SetSaveData(state.SaveSlots[2]);
		Assert.Equal("25.0 hrs", playTime.text);
	}

	[Fact]
	public void ABugReportIsWrittenWithItsFormAndTheSaveAndTheFormShowsSuccess()
	{
		Make<EventSystem>();
		Make<GameState>();
		File.WriteAllText(GameState.instance.SaveFilePath, "the save");
		var formObject = new GameObject("BugReport");
		// The form stays inactive until wired, since Unity holds back Awake on an inactive object
		// and it must see its wired fields.
		formObject.SetActive(false);
		var form = formObject.AddComponent<BugReportForm>();
		var submit = Make<UnityEngine.UI.Button>("Submit").gameObject.AddComponent<ButtonUI>();
		var summary = Make<TMP_InputField>();
		var description = Make<TMP_InputField>();
		var category = Make<TMP_Dropdown>();
		category.AddOptions(new System.Collections.Generic.List<string> { "Crash", "Gameplay" });
		var success = new GameObject("success");
		Wire(form, "SubmitButton", submit);
		Wire(form, "SummaryInput", summary);
		Wire(form, "DescriptionInput", description);
		Wire(form, "CategoryDropdown", category);
		Wire(form, "successBox", success);
		var thumbnail = Make<UnityEngine.UI.Image>();
		Wire(form, "ThumbnailViewer", thumbnail);
		formObject.SetActive(true);
		EngineLoop.Step();

		Events.instance.Raise(new OpenBugReportEvent());
		EngineLoop.Step(2);
		summary.text = "Sub won't dive";
		description.text = "After the second mission";
		// Option 1 is "Gameplay", which the report must name.
		category.value = 1;
		ExecuteEvents.Execute(submit.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
		EngineLoop.Step(2);

		// Single: exactly one report file is written for one submit.
		var report = File.ReadAllText(Directory.GetFiles(Path.Combine(folder, "UserReports")).Single());
		Assert.Contains("Sub won't dive", report);
		Assert.Contains("After the second mission", report);
		Assert.Contains("Gameplay", report);
		// The save file goes into the report as the Base64 of its UTF-8 bytes.
		Assert.Contains(System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("the save")), report);
		Assert.Single(Newtonsoft.Json.Linq.JObject.Parse(report)["Screenshots"]);   // the one the form took on opening
		Assert.NotNull(thumbnail.sprite);
		Assert.True(success.activeSelf);
	}
}
