/*
 * Promo panel with two buttons that each open a fixed external web page, plus its own text keys
 * and a mission count of 5. The lifecycle overrides only pass through to PromoUI.
 */
using UnityEngine;
using UnityEngine.UI;

public class RatingPromoUI : PromoUI
{
	[SerializeField]
	private Button gamejoltButton;

	[SerializeField]
	private Button itchButton;

	protected override void Awake()
	{
		base.Awake();

		if (gamejoltButton)
		{
			// A listener is added only when the button is assigned in the inspector. Awake runs
			// once per instance, so each button gets one listener.
			gamejoltButton.onClick.AddListener(() => {

				Application.OpenURL("https://games-portal.example/game?utm_source=game");
			});
		}

		if(itchButton)
		{
			itchButton.onClick.AddListener(() => {

				Application.OpenURL("https://studio-store.example/game?utm_source=game");
			});
		}
		this.missionCnt = 5;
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

	protected override string promoLinkKey { get { return ""; } }

	protected override string boxTitleKey { get { return "rating_box_title"; } }
	protected override string boxMessageKey { get { return "rating_box_message"; } }
}
