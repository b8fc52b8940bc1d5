/*
 * Shows a base inventory's level, credits, team size and sub count in optional text fields. The
 * inventory passed to SetBaseInventory is kept so enabling the object again redraws it from
 * current values.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BaseInventoryUI : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI levelDisplay;
    [SerializeField]
    private TextMeshProUGUI creditsDisplay;
    [SerializeField]
    private TextMeshProUGUI teamCountDisplay;
    [SerializeField]
    private TextMeshProUGUI subCountDisplay;

    private BaseInventory inventory;
    private void OnEnable()
    {
        // Nothing is drawn before SetBaseInventory has been called once; after that, each enable
        // refreshes the texts from the stored inventory.
        if (inventory != null)
        {
            SetBaseInventory(inventory);
        }
    }
    public void SetBaseInventory(BaseInventory inventory)
    {
        this.inventory = inventory;
        // Each display is optional and is skipped when unassigned.
        if (levelDisplay)
        {
            // Example: a stats level of 5 shows "Level 5".
            levelDisplay.text = string.Format("Level {0}", inventory.Stats.Level);
        }
        if (creditsDisplay)
        {
            creditsDisplay.text = inventory.Credits.ToString();
        }
        if (teamCountDisplay)
        {
            teamCountDisplay.text = inventory.Team.Count.ToString();
        }
        if (subCountDisplay)
        {
            subCountDisplay.text = inventory.Subs.Count.ToString();
        }
    }

}
