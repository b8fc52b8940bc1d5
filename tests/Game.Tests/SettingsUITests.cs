using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// The settings screen: a volume slider sets its sounds' volume (SoundManager, through UpdateVolumeEvent) and keeps it for the
// next start (PlayerPrefs); the row holding the keyboard/controller selection shows its highlight.
public class SettingsUITests : Scene
{
	static readonly string folder = Path.Combine(Path.GetTempPath(), "game-tests-settings");

	public SettingsUITests()
	{
		if (Directory.Exists(folder))
			Directory.Delete(folder, true);
		Application.SetPersistentDataPath(folder);
	}

	/// <summary>
	/// A SoundSource holding one AudioSource, wired into the named SoundManager field, so its
	/// volume can be read back.
	/// </summary>
	static AudioSource Source(SoundManager manager, string field)
	{
		var audio = new GameObject(field).AddComponent<AudioSource>();
		var source = new SoundManager.SoundSource();
		Wire(source, "sources", new[] { audio });
		Wire(manager, field, source);
		return audio;
	}

	[Fact]
	public void MovingTheSoundSliderSetsTheEffectsVolumeAndKeepsIt()
	{
		var sound = Make<SoundManager>();
		var effects = Source(sound, "effectsSource");
		var ambient = Source(sound, "ambientSource");
		var row = new GameObject("SoundVolume");
		// The row stays inactive until SliderType and display are wired, so VolumeSlider starts
		// with them set.
		row.SetActive(false);
		var volume = row.AddComponent<VolumeSlider>();
		var slider = new GameObject("Slider").AddComponent<Slider>();
		slider.transform.SetParent(row.transform);
		var display = Make<TextMeshProUGUI>();
		Wire(volume, "SliderType", GameEvents.UpdateVolumeEvent.Type.Sound);
		Wire(volume, "display", display);
		row.SetActive(true);
		EngineLoop.Step();
		// With a fresh preferences folder the sound volume starts at 20%.
		Assert.Equal("20%", display.text);

		// 7.4 on the slider reads as a volume of 0.7 and "70%".
		slider.value = 7.4f;

		Assert.Equal(0.7f, Settings.SoundFXVolume, 3);
		// The Sound slider sets both the effects and the ambient source.
		Assert.Equal((0.7f, 0.7f), (effects.volume, ambient.volume));
		Assert.Equal("70%", display.text);
		Application.SetPersistentDataPath(folder);   // the next start reads the saved preferences
		Assert.Equal(0.7f, Settings.SoundFXVolume, 3);
	}

	// on a display no bigger than the smallest windowed size (1024x576) the resolution manager still starts and picks a window size
	[Fact]
	public void OnASmallDisplayTheResolutionManagerStartsAndPicksAWindowSize()
	{
		var errors = errorsLogged();
		// Screen is shared by all tests, so the finally puts back 1920x1080 even when the manager
		// throws.
		Screen.SetResolution(1024, 576, true);
		try
		{
			Make<ScreenResolutionManager>();
			EngineLoop.Step(10);
		}
		finally
		{
			Screen.SetResolution(1920, 1080, true);
		}
		Assert.Empty(errors);
		Assert.Equal((1024, 576), (Settings.WindowedWidth, Settings.WindowedHeight));
	}

	[Fact]
	public void SelectingASettingsRowMovesTheHighlightToIt()
	{
		var events = Make<EventSystem>();
		(GameObject row, GameObject highlight) Row(string name)
		{
			var highlight = new GameObject(name + " highlight");
			// The highlight starts off, so an active highlight proves the selection turned it on.
			highlight.SetActive(false);
			var row = Make<SettingUI>(name);
			Wire(row, "highlight", highlight);
			return (row.gameObject, highlight);
		}
		var music = Row("Music");
		var voice = Row("Voice");

		events.SetSelectedGameObject(music.row);
		Assert.True(music.highlight.activeSelf);
		events.SetSelectedGameObject(voice.row);
		// Selecting the second row turns the first one's highlight off.
		Assert.Equal((false, true), (music.highlight.activeSelf, voice.highlight.activeSelf));
	}
}
