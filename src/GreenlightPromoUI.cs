/*
 * Promo panel that sets its promo type and a mission count of 3 in Awake. It can show only when
 * the base checks pass and the promo is marked available.
 */
using UnityEngine;

public class GreenlightPromoUI : PromoUI
{
    protected override void Awake()
    {
        base.Awake();
        Type = PromoUI.PromoType.Greenlight;
        this.missionCnt = 3;
    }

    protected override string promoLinkKey { get { return "greenlight_url"; } }
    public override bool CanShow()
    {
        return base.CanShow() && isPromoAvailable;
    }
    protected override string boxTitleKey { get { return "greenlight_box_title"; } }
    protected override string boxMessageKey { get { return "greenlight_box_message"; } }
}
