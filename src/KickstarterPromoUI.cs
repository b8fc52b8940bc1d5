/*
 * Promo panel with its own link and text keys, which adds the availability check to CanShow; its
 * Awake sets neither type nor mission count.
 */
using UnityEngine;

public class KickstarterPromoUI : PromoUI
{
	protected override void Awake()
	{
		base.Awake();
	}

	protected override string promoLinkKey { get { return "kickstarter_url"; } }
	public override bool CanShow()
	{
		return base.CanShow() && isPromoAvailable;
	}
	protected override string boxTitleKey { get { return "ks_box_title"; } }
	protected override string boxMessageKey { get { return "ks_box_message"; } }
}
