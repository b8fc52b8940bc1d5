/*
 * Settings entry that shows the active language name and opens the language chooser. Clicking
 * raises ShowLanguageModalEvent. The label follows the live language on enable and the chosen one
 * on ChooseLanguageEvent, and is reapplied on LanguageUpdatedEvent.
 */
using UnityEngine;

public class LanguageSetting : MonoBehaviour
{
  [SerializeField] private ButtonUI button;
  [SerializeField] private I2.Loc.Localize langName;

  private string currentLang;

  void Awake()
  {
    // Unassigned references fall back to the first matching child, so the prefab works without
    // inspector wiring.
    if (!button)
    {
      button = GetComponentInChildren<ButtonUI>();
    }
    if (button)
    {
      button.OnClick = onClickOpen;
    }
    if (!langName && button)
    {
      langName = button.gameObject.GetComponentInChildren<I2.Loc.Localize>();
    }
  }

  void OnEnable()
  {
    GameEvents.Events.instance.AddListener<GameEvents.ChooseLanguageEvent>(onChooseLanguage);
    GameEvents.Events.instance.AddListener<GameEvents.LanguageUpdatedEvent>(onLangUpdated);

    updateLangDisplay(I2.Loc.LocalizationManager.CurrentLanguage);
  }

  void OnDisable()
  {
    GameEvents.Events.instance.RemoveListener<GameEvents.ChooseLanguageEvent>(onChooseLanguage);
    GameEvents.Events.instance.RemoveListener<GameEvents.LanguageUpdatedEvent>(onLangUpdated);
  }

  void onChooseLanguage(GameEvents.ChooseLanguageEvent e)
  {
    updateLangDisplay(e.Language);
  }

  void onLangUpdated(GameEvents.LanguageUpdatedEvent e)
  {
    updateLangDisplay();
  }

  void onClickOpen()
  {
    GameEvents.Events.instance.Raise(new GameEvents.ShowLanguageModalEvent());
  }

  void updateLangDisplay(string lang)
  {
    currentLang = lang;
    updateLangDisplay();
  }

  /// <summary>
  /// With no argument the stored name is reapplied, which onLangUpdated uses so the label refreshes
  /// after the language switch.
  /// </summary>
  void updateLangDisplay()
  {
    if (langName)
    {
      langName.Term = currentLang;
    }
  }
}
