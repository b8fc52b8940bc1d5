/*
 * Shows an objective's reward as a name, description, icon and credits amount, and can answer
 * hover-help requests for it. SetObjective caches the reward asset, the objective and, for class
 * rewards, the matching character class; getName, getDescription and getIcon read that cache, so
 * SetObjective must run before help is triggered. The help listener is active only while the
 * component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using TMPro;

public class ObjectiveRewardDisplay : MonoBehaviour {
	[SerializeField] Image icon;
	[SerializeField] TextMeshProUGUI nameDisplay;
	[SerializeField] TextMeshProUGUI descDisplay;
	[SerializeField] TextMeshProUGUI creditsDisplay;
	[SerializeField] bool showHelp = false;
	[SerializeField] RectTransform parent;

	ObjectiveRewardAsset asset;
	CharacterClass klass;
	Objective obj;
	
	/// <summary>
	/// Falls back to this object's own RectTransform, then adds HoverHelp to the target, whose
	/// GameObject is also the one matched against hover events.
	/// </summary>
	void Awake() {
		if(parent == null) {
			parent = GetComponent<RectTransform>();
		}
		parent.gameObject.AddComponent<HoverHelp>();
	}

	void OnEnable() {
		GameEvents.Events.instance.AddListener<GameEvents.TriggerHelpEvent>(onTriggerHelp);
	}

	void OnDisable() {
		GameEvents.Events.instance.RemoveListener<GameEvents.TriggerHelpEvent>(onTriggerHelp);
	}

	public void SetObjective(Objective obj) {
		asset = obj.RewardAsset;
		// klass is looked up only for class rewards; for other reward types it keeps whatever it
		// held before.
		if(asset.RewardType == Objective.RewardType.Class) {

			klass = AssetFinder.AllCharacterClasses.FirstOrDefault(c=>c.Class == obj.Asset.RewardClass);
		}
		this.obj = obj;
		if(nameDisplay) {
			// Credit rewards show the bonus amount as their name instead of the asset name.
			if(asset.RewardType == Objective.RewardType.Credits) {
				nameDisplay.text = obj.CompleteBonus.ToString();
			} else {
				nameDisplay.text = getName();
			}
		}
		if(descDisplay) {
			descDisplay.text = getDescription();
		}
		if(icon) {
			icon.sprite = getIcon();
		}
		if(creditsDisplay) {
			creditsDisplay.gameObject.SetActive(obj.Reward == Objective.RewardType.Credits);
			creditsDisplay.text = obj.CompleteBonus.ToString();
		}
	}

	void onTriggerHelp(GameEvents.TriggerHelpEvent e) {
		// Responds only when help is enabled here and the hovered object is this display's parent,
		// so other displays ignore the same event.
		if(showHelp && e.HoverObject == parent.gameObject) {
			GameEvents.Events.instance.Raise(new GameEvents.ShowHelpEvent() {
					Title = getName(),
					Text = getDescription(),
					Icon = getIcon(),
					GO = e.HoverObject
				});
		}
	}

	/// <summary>
	/// For an inheriting class reward whose class was found, "{class}" is replaced by the class
	/// name, e.g. "Unlock {class}" with class "Scout" gives "Unlock Scout"; every other case
	/// returns the name unchanged.
	/// </summary>
	string getName() {
		if(asset.Inherit) {
			if(asset.RewardType == Objective.RewardType.Class && klass != null) {
				return asset.Name.Replace("{class}", klass.Name);
			}
			return asset.Name;
		} else {
			return asset.Name;
		}
	}
		
	string getDescription() {
		return asset.Description;
	}
	
	/// <summary>
	/// An inheriting class reward whose class was found uses the class's large icon; everything
	/// else uses the reward asset's own icon.
	/// </summary>
	Sprite getIcon() {
		if(asset.Inherit) {
			if(asset.RewardType == Objective.RewardType.Class && klass != null) {
				return klass.IconLarge;
			} else {
				return asset.Icon;
			}
		} else {
			return asset.Icon;
		}
	}
}
