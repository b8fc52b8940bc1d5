using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The save job: the game in play is written to its slot file (SerializedFile: WebAPI.JSON over FullSerializer, obfuscated) and
// read back when the slot is continued; FullSerializer's processor runs the game's ISerializable hooks on every saved object.
public class SaveFileTests : Scene
{
	static readonly string folder = Path.Combine(Path.GetTempPath(), "game-tests-saves");

	public SaveFileTests()
	{
		if (Directory.Exists(folder))
			Directory.Delete(folder, true);
		Application.SetPersistentDataPath(folder);
	}

	[Fact]
	public void ASavedGameReadBackKeepsItsFieldsAndItsObjectsAreRestoredByTheirHooks()
	{
		var game = new SaveData { GameMode = GameMode.Easy, PlayTime = 1234f };
		game.Initialize();
		game.AddTag("met_the_captain");
		game.FoundItems.Add("harpoon");
		new SerializedFile<SaveData> { Filename = "DOE_SaveData005_1" }.MakeCopy(game);

		var file = new SerializedFile<SaveData> { Filename = "DOE_SaveData005_1" };
		file.Load();
		var loaded = file.Data;

		System.Console.WriteLine(File.ReadAllText(file.FilePath).Substring(0, 80));
		System.Console.WriteLine(WebAPI.JSON.Serialize(typeof(SaveData), game).Substring(0, 3000));
		Assert.NotSame(game, loaded);
		Assert.Equal(GameMode.Easy, loaded.GameMode);
		Assert.Equal(1234f, loaded.PlayTime);
		Assert.True(loaded.HasTag("met_the_captain"));
		Assert.Equal(new[] { "harpoon" }, loaded.FoundItems);
		Assert.Equal(game.WorldMap.CurrentZone.ID, loaded.WorldMap.CurrentZone.ID);
		Assert.Equal(game.Inventory.Team.Select(c => c.Name), loaded.Inventory.Team.Select(c => c.Name));
		Assert.Equal(game.SubRentals.Select(s => s.Asset), loaded.SubRentals.Select(s => s.Asset));
	}
}
