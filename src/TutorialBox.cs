using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using YamlDotNet.Serialization;

// A tutorial pop-up: the lines of text (and the action whose glyph is shown) read from a YAML text asset in Tutorials/,
// keyed by the asset's name. A box the player has closed is remembered in the save (SaveData.HiddenTutorials).
public class TutorialBox
{
	[YamlMember(typeof(string[]), Alias = "Lines")] public string[] Lines { get; set; }
	[YamlMember(typeof(string), Alias = "Glyph")] public string Glyph { get; set; }
	// Shown by the tutorial mission (TutorialManager) rather than by a game event.
	[YamlMember(typeof(bool), Alias = "TutorialScene")] public bool TutorialScene { get; set; }

	[YamlIgnore] public string Key { get; set; }
	[YamlIgnore] public RectTransform RelativeTo { get; set; }
	[YamlIgnore] public BoxAutoPosition.Settings Settings { get; set; }
	[YamlIgnore] public float Delay { get; set; }
	[YamlIgnore] public bool ShowModal { get; set; }

	static Dictionary<string, TutorialBox> boxes;

	public bool HasBeenCleared
	{
		get
		{
			return GameState.instance != null && GameState.instance.SaveData != null
				&& GameState.instance.SaveData.HiddenTutorials != null && GameState.instance.SaveData.HiddenTutorials.Contains(Key);
		}
	}

	public static TutorialBox[] TutorialSceneBoxes
	{
		get
		{
			Load();
			return boxes.Values.Where(b => b.TutorialScene).ToArray();
		}
	}

	public static void Load()
	{
		if (boxes != null)
		{
			return;
		}
		boxes = new Dictionary<string, TutorialBox>();
		foreach (TextAsset asset in AssetFinder.AllTutorials)
		{
			TutorialBox box = Utils.DeserializeResource<TutorialBox>(asset) ?? new TutorialBox();
			box.Key = asset.name;
			if (box.Lines == null)
			{
				box.Lines = new string[0];
			}
			boxes[box.Key] = box;
		}
		GameEvents.Events.instance.AddListener<GameEvents.HideTutorialBoxEvent>(onHideTutorialBox);
	}

	// A fresh copy each time, so the settings of one showing don't carry over to the next.
	public static TutorialBox GetBox(string key)
	{
		Load();
		TutorialBox box;
		if (key == null || !boxes.TryGetValue(key, out box))
		{
			return null;
		}
		return new TutorialBox { Key = box.Key, Lines = box.Lines, Glyph = box.Glyph, TutorialScene = box.TutorialScene, Delay = box.Delay };
	}

	// Closing a box hides it for good in this save.
	static void onHideTutorialBox(GameEvents.HideTutorialBoxEvent e)
	{
		if (string.IsNullOrEmpty(e.Key) || GameState.instance == null || GameState.instance.SaveData == null)
		{
			return;
		}
		SaveData save = GameState.instance.SaveData;
		if (save.HiddenTutorials == null)
		{
			save.HiddenTutorials = new List<string>();
		}
		if (!save.HiddenTutorials.Contains(e.Key))
		{
			save.HiddenTutorials.Add(e.Key);
		}
	}
}
