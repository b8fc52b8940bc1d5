/*
 * Keeps an alert display in step with the current alert level and the HUD's visibility. While
 * enabled it listens for alert-level changes and HUD hide events. On each real change of level, or
 * when the HUD reappears, it sends the battle alert asset to the display object. The refresh reads
 * the asset from BattleManager rather than the stored level, so the stored level only decides
 * whether a refresh happens.
 */
using GameEvents;
using UnityEngine;

public class AlertLevelUI : MonoBehaviour
{
    [SerializeField] private GameObject element;
    [SerializeField] private GameObject alertDisplayUI;

    private AlertLevel _currentAlertLevel;
    /// <summary>
    /// Assigning a value equal to the stored one does nothing; only a different level triggers a
    /// display refresh.
    /// </summary>
    private AlertLevel currentAlertLevel
{
        get { return _currentAlertLevel; }
        set
        {
            if (value != _currentAlertLevel)
            {
                updateAlertLevel();

                _currentAlertLevel = value;
            }
        }
    }

    private void OnEnable()
    {
        Events.instance.AddListener<HideHUDEvent>(onHideHud);
        Events.instance.AddListener<AlertLevelChangedEvent>(onAlertLevelChanged);

        // Picks up any level change that happened while the listeners were removed.
        currentAlertLevel = AlertLevelManager.currentLevel;
    }

    private void OnDisable()
    {
        Events.instance.RemoveListener<HideHUDEvent>(onHideHud);
        Events.instance.RemoveListener<AlertLevelChangedEvent>(onAlertLevelChanged);
    }

    private void Start()
    {
    }

    private void onAlertLevelChanged(AlertLevelChangedEvent e)
    {
        currentAlertLevel = e.AlertLevel;
    }

    private void onHideHud(HideHUDEvent e)
    {
        if (element)
        {
            element.SetActive(e.Visible);

            // The refresh is skipped while the display is inactive in the hierarchy, so it is
            // repeated once the HUD becomes visible again.
            if(e.Visible)
            {
                updateAlertLevel();
            }
        }
    }

    private void updateAlertLevel()
    {
        // The display object must be present and active in the hierarchy, and an alert asset must
        // be set; otherwise nothing is sent.
        if (alertDisplayUI && alertDisplayUI.activeInHierarchy && BattleManager.AlertAsset != null)
        {
            alertDisplayUI.SendMessage("SetDisplayItem", BattleManager.AlertAsset);
        }
    }
}
