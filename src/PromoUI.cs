/*
 * Base for promo dialogs that show a title and message from settings and open a link from
 * settings. Subclasses supply the three setting keys; Awake wires the remind, never and promo
 * buttons, and Start fills the texts. The static Open flag is set on enable and cleared on
 * disable, and CanShow combines a mission count with GameState's own check.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;

public abstract class PromoUI : MonoBehaviour {
	/// <summary>
	/// Static, so it is shared by every PromoUI and reflects whichever one was last enabled or
	/// disabled.
	/// </summary>
	public static bool Open = false;
	public PromoType Type = PromoType.None;
	
	[SerializeField] TextMeshProUGUI boxTitleDisplay;
	[SerializeField] TextMeshProUGUI boxMessageDisplay;
	[SerializeField] ButtonUI remindButton;
	[SerializeField] ButtonUI neverButton;
	[SerializeField] protected Button promoButton;
	protected abstract string promoLinkKey { get; }
	protected abstract string boxTitleKey { get; }
	protected abstract string boxMessageKey { get; }
	
	protected virtual void Awake() {
		if(remindButton) {
			remindButton.OnClick = () => {gameObject.SetActive(false);};
		}
		if(neverButton) {
			neverButton.OnClick = () => {
				// "Never" raises an event carrying this promo's Type before hiding, while "remind"
				// only hides.
				GameEvents.Events.instance.Raise(new GameEvents.ClearPromoModalEvent() { Type = Type});
				gameObject.SetActive(false);
			};
		}
		if(promoButton) {
			promoButton.onClick.AddListener(onClickPromo);
		}
	}
	
	protected virtual void OnEnable() {
		Open = true;
	}

	protected virtual void OnDisable() {
		Open = false;
	}
	
	protected virtual void Start() {
		if(boxTitleDisplay) {
			// The current label text serves as the default when the setting is missing.
			boxTitleDisplay.text = GameState.instance.GetSetting(boxTitleKey, boxTitleDisplay.text);
		}
		if(boxMessageDisplay) {
			boxMessageDisplay.text = GameState.instance.GetSetting(boxMessageKey, boxMessageDisplay.text);
		}
	}

	void onClickPromo() {
		// No link is opened when the setting is missing or empty.
		var url = GameState.instance.GetSetting(promoLinkKey, "");

		if(!string.IsNullOrEmpty(url)) {
			Application.OpenURL(url);
		}
	}

	/// <summary>
	/// True only when both the key and the setting it names are non-empty.
	/// </summary>
	protected bool isPromoAvailable {
		get {
			return !string.IsNullOrEmpty(promoLinkKey) && !string.IsNullOrEmpty(GameState.instance.GetSetting(promoLinkKey, ""));
		}
	}

	protected int missionCnt = 2;

    /// <summary>
    /// True once the player has at least missionCnt missions and GameState also allows this promo
    /// type.
    /// </summary>
    public virtual bool CanShow()
    {
        return GameState.instance.Stats.Missions >= missionCnt && GameState.instance.CanShow(Type, 1, 2);
    }

    public enum PromoType {
        None,
        Signup,
        Social,
        Rating,
        Greenlight,
        Kickstarter,
        Buy,
        Upgrade
    };
}
