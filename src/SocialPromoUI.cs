/*
 * Promo panel with two buttons that each open a fixed external social page, plus its own text keys
 * and a mission count of 4. The enable, disable and start overrides only call PromoUI.
 */
using UnityEngine;
using UnityEngine.UI;

public class SocialPromoUI : PromoUI
{
	[SerializeField]
	private Button facebookButton = null;

	[SerializeField]
	private Button twitterButton = null;

	protected override void Awake()
	{
		base.Awake();

		if (facebookButton)
		{
			// The listener is added only if the button is assigned, once per Awake.
			facebookButton.onClick.AddListener(() => {

				Application.OpenURL("https://social-one.example/game?utm_source=game");
			});
		}
		if(twitterButton)
		{
			twitterButton.onClick.AddListener(() => {

				Application.OpenURL("https://social-two.example/game?utm_source=game");
			});
		}
		this.missionCnt = 4;
	}

	protected override void OnEnable()
	{
		base.OnEnable();
	}

	protected override void OnDisable()
	{
		base.OnDisable();
	}

	protected override void Start()
	{
		base.Start();
	}

	protected override string promoLinkKey { get { return "";} }

	protected override string boxTitleKey { get { return "social_box_title"; } }
	protected override string boxMessageKey { get { return "social_box_message"; } }
}
