/*
 * Shows one sub as an icon with rental, cost and special-ability markers, or an empty placeholder
 * when no sub is set. setSubDisplay switches between the two views and runs both when the
 * component is enabled and whenever a sub is assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SubDisplay : MonoBehaviour {
	[SerializeField] Image iconSmall;
	[SerializeField] GameObject mercIcon;
	[SerializeField] GameObject costHolder;
	[SerializeField] GameObject special;
	[SerializeField] TextMeshProUGUI costDisplay;
	[SerializeField] GameObject emptyDisplay;
	[SerializeField] GameObject subDisplay;

	Sub sub;

	void OnEnable() {
		setSubDisplay();
	}

	void setSubDisplay() {
		if(subDisplay){
			subDisplay.SetActive(sub != null);
		}
		if(emptyDisplay) {
			emptyDisplay.SetActive(sub == null);
		}
		
	}

	public void SetDisplayItem(IDisplay item) {
		if(item is Sub) {
			SetSub((Sub)item);
		}
	}

	/// <summary>
	/// Rental state drives both the mercenary icon and the cost holder; the special marker shows
	/// for any ability other than None.
	/// </summary>
	public void SetSub(Sub sub) {
		this.sub = sub;
		setSubDisplay();

		if(iconSmall) {
			iconSmall.sprite = sub.PlayerIcon;
		}
		if(mercIcon) {
			mercIcon.SetActive(sub.IsRented);
		}
		if(costHolder) {
			costHolder.SetActive(sub.IsRented);
		}
		if(special) {
			special.SetActive(sub.Special != Sub.SpecialAbility.None);
		}
		// The cost text is written only while its label is active in the hierarchy, which depends
		// on the active states set just above.
		if(costDisplay && costDisplay.gameObject.activeInHierarchy) {
			costDisplay.text = sub.CostRent.ToString();
		}
	}
}
