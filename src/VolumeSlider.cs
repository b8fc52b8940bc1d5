/*
 * Binds a 0 to 10 whole-number slider to one volume setting, chosen by SliderType, and shows it as
 * a percentage.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using GameEvents;

public class VolumeSlider : SettingUI {

	[SerializeField]
	private UpdateVolumeEvent.Type SliderType;

	[SerializeField]
	private Slider slider;

	[SerializeField]
	private TextMeshProUGUI display;

	void Awake() {
		if (slider == null) {
			slider = GetComponentInChildren<Slider>();
		}
	}

	void OnEnable() {
		if (slider) {
			slider.minValue = 0;
			slider.maxValue = 10;
			// Each change raises UpdateVolumeEvent with the value scaled to 0..1 and updates the
			// label, so slider value 7 sends 0.7 and shows 70%.
			slider.onValueChanged.AddListener(delegate(float value) {
				Events.instance.Raise(new UpdateVolumeEvent(){
					VolumeType = this.SliderType,
					Volume = value / 10f
				});
				setDisplayValue(value / 10f);
			});
			slider.value = getCurrentValue() * 10f;
			slider.wholeNumbers = true;
			setDisplayValue(getCurrentValue());
		}
	}

	/// <summary>
	/// Slider types not listed read as 0.
	/// </summary>
	float getCurrentValue() {
		switch (SliderType) {
			case UpdateVolumeEvent.Type.Music:
			    return Settings.MusicVolume;
			case UpdateVolumeEvent.Type.Sound:
			    return Settings.SoundFXVolume;
			case UpdateVolumeEvent.Type.Voice:
			    return Settings.VoiceVolume;					
			case UpdateVolumeEvent.Type.UISound:
			    return Settings.SoundFXUIVolume;		    
		}
		return 0;
	}

	void setDisplayValue(float volume) {
		if (display) {
			display.text = Mathf.Round(volume * 100f) + "%";
		}
	}

}
