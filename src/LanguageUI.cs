/*
 * Language chooser modal that rebuilds its grid of language buttons on every enable and applies
 * the chosen language. Languages go to a human- or machine-translated section, and others are
 * skipped. Choosing one sets the localization manager, saves it to Settings and broadcasts
 * LanguageUpdatedEvent. Closing by button or panel cancel raises CloseModalEvent for this object.
 */
using System.Linq;
using UnityEngine;

public class LanguageUI : ItemGrid
{
  [SerializeField] private ButtonUI button;
  [SerializeField] private GameObject encounterParent;
  [SerializeField] private Transform humanParent;
  [SerializeField] private Transform machineParent;
  [SerializeField] private GameObject machineTitle;

  private UIPanel panel;

  protected override void Awake()
  {
    base.Awake();

    panel = UIUtils.GetOrAddComponent<UIPanel>(gameObject);
    panel.OnCancelEvent += onClickClose;

    if (button)
    {
      button.OnClick = onClickClose;
    }
  }

  private void onClickClose(UIPanel p)
  {
    onClickClose();
  }

  private void onClickClose()
  {
    GameEvents.Events.instance.Raise(new GameEvents.CloseModalEvent()
    {
      Modal = gameObject,
    });
  }

  void OnEnable()
  {
    if (humanParent)
    {
      UIUtils.ClearChildren(humanParent);
    }
    if (machineParent)
    {
      UIUtils.ClearChildren(machineParent);
    }

    // The human list is checked first, so a language in both lists goes to the human section; if
    // humanParent is missing, such a language falls through to the machine check.
    foreach (var langKey in I2.Loc.LocalizationManager.GetAllLanguages(true))
    {
      if (humanParent && Language.HumanTranslated.Contains(langKey))
      {
        parent = humanParent;
      }
      else if (machineParent && Language.MachineTranslated.Contains(langKey))
      {
        parent = machineParent;
      }
      else
      {
        continue;
      }

      var go = addToGrid();
      if (go)
      {
        go.GetComponent<LanguageButton>().SetLanguage(langKey, I2.Loc.LocalizationManager.CurrentLanguage);
      }
    }

    GameEvents.Events.instance.AddListener<GameEvents.ChooseLanguageEvent>(onChooseLanguage);
  }

  void OnDisable()
  {
    GameEvents.Events.instance.RemoveListener<GameEvents.ChooseLanguageEvent>(onChooseLanguage);
  }

  void onChooseLanguage(GameEvents.ChooseLanguageEvent e)
  {
    I2.Loc.LocalizationManager.CurrentLanguage = e.Language;

    Settings.Language = e.Language;

    // The event carries the language read back from the manager rather than the requested one.
    GameEvents.Events.instance.Raise(new GameEvents.LanguageUpdatedEvent()
    {
      Language = I2.Loc.LocalizationManager.CurrentLanguage,
    });
  }
}
