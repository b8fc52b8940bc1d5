using TMPro;
using UnityEngine;

// A language of the language list: shows its name, is selected while it is the current language, chooses it when clicked.
public class LanguageButton : ButtonUI
{
	[SerializeField] TextMeshProUGUI label;

	string language;

	protected override void Awake()
	{
		base.Awake();
		if (label == null)
		{
			label = GetComponentInChildren<TextMeshProUGUI>();
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		GameEvents.Events.instance.AddListener<GameEvents.LanguageUpdatedEvent>(onLanguageUpdated);
	}

	protected override void OnDisable()
	{
		GameEvents.Events.instance.RemoveListener<GameEvents.LanguageUpdatedEvent>(onLanguageUpdated);
		base.OnDisable();
	}

	public void SetLanguage(string langKey, string currentLanguage)
	{
		language = langKey;
		if (label)
		{
			label.text = langKey;
		}
		Selected = langKey == currentLanguage;
	}

	protected override void onClick()
	{
		GameEvents.Events.instance.Raise(new GameEvents.ChooseLanguageEvent { Language = language });
	}

	void onLanguageUpdated(GameEvents.LanguageUpdatedEvent e)
	{
		Selected = language == e.Language;
	}
}
