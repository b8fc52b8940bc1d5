/*
 * Fills a panel with an objective's bonuses, name, description, difficulty, faction, zone, rewards
 * and new flag. Missions, screen nodes and display items all reach SetObjective. The last
 * objective is kept so a language change redraws the texts in the new language. Every display is
 * optional and skipped when unassigned.
 */
using System.Linq;
using TMPro;
using UnityEngine;

public class ObjectiveDisplay : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI totalBonusDisplay;
        [SerializeField]
        private TextMeshProUGUI startBonusDisplay;
        [SerializeField]
        private TextMeshProUGUI completeBonusDisplay;
        [SerializeField]
        private TextMeshProUGUI objName;
        [SerializeField]
        private TextMeshProUGUI shortDesc;
        [SerializeField]
        private GameObject difficultyDisplay;
        [SerializeField]
        private GameObject rewardDisplay;
        [SerializeField]
        private GameObject factionDisplay;
        [SerializeField]
        private GameObject zoneDisplay;
        [SerializeField]
        private GameObject newDisplay;


    /// <summary>
    /// Cached for onLanguageUpdated; null until the first SetObjective.
    /// </summary>
    private Objective objective;
    private void OnEnable()
    {
        GameEvents.Events.instance.AddListener<GameEvents.LanguageUpdatedEvent>(onLanguageUpdated);
    }
    private void OnDisable()
    {
        GameEvents.Events.instance.RemoveListener<GameEvents.LanguageUpdatedEvent>(onLanguageUpdated);
    }
    private void onLanguageUpdated(GameEvents.LanguageUpdatedEvent e)
    {
        if (objective != null)
        {
            SetObjective(objective);
        }
        
    }

    /// <summary>
    /// A node that is not a Mission is ignored and leaves the display unchanged.
    /// </summary>
    public void SetNode(IScreenNode node)
    {
        if (node is Mission)
        {
            SetMission((Mission)node);
        }
    }
    public void SetMission(Mission mission)
    {
        // A mission with no objective leaves the previous contents in place.
        if (mission.Objective != null)
        {
            SetObjective(mission.Objective);
        }
    }
    public void SetObjective(Objective objective)
    {
        this.objective = objective;
        if (totalBonusDisplay)
        {
            // Shows the sum of both bonuses; for example a start bonus of 100 and a complete bonus
            // of 250 show 350.
            totalBonusDisplay.text = (objective.StartBonus + objective.CompleteBonus).ToString();
        }
        if (startBonusDisplay)
        {
            startBonusDisplay.text = objective.StartBonus.ToString();
        }
        if (completeBonusDisplay)
        {
            completeBonusDisplay.text = objective.CompleteBonus.ToString();
        }
        if (objName)
        {
            objName.text = objective.NameDisplay;
        }
        if (difficultyDisplay)
        {
            // Sends the first difficulty asset whose level matches the balancing result, or null
            // if none matches.
            difficultyDisplay.SendMessage("SetDisplayItem", AssetFinder.AllDiffifulties.FirstOrDefault(d => d.Difficulty == Balancing.GetMissionDifficulty(objective)));
        }
        if (shortDesc)
        {
            shortDesc.text = objective.ShortDesc;
        }
        if (zoneDisplay)
        {
            zoneDisplay.SendMessage("SetZone", objective.Zone);
        }
        if (rewardDisplay)
        {
            rewardDisplay.SendMessage("SetObjective", objective);
        }
        if (factionDisplay)
        {
            // Uses First, so an objective whose faction has no asset throws rather than sending
            // null.
            factionDisplay.SendMessage("SetDisplayItem", AssetFinder.AllFactions.First(f => f.Faction == objective.Faction));
        }
        if (newDisplay)
        {
            // Shown only for new objectives and hidden for others, so a reused display does not
            // keep a stale flag.
            newDisplay.SetActive(objective.IsNew);
        }
    }
    public void SetDisplayItem(IDisplay item)
    {
        if (item is Objective)
        {
            SetObjective((Objective)item);
        }
    }
}
