/*
 * Places the left and right end pieces at x = ∓(scale.x + 1) / 2, e.g. ±2 when scale.x is 3, then
 * applies base scaling and sizes the collider to scale.
 */
using UnityEngine;

public class BotRack : ScalingTexture
{
    [SerializeField]
    private Transform leftSide;
    [SerializeField]
    private Transform rightSide;

    protected override void scaleObject()
    {
        if (leftSide != null) { leftSide.localPosition = new Vector3((scale.x + 1) / 2 * -1, 0, 0); }
        if (rightSide != null) { rightSide.localPosition = new Vector3((scale.x + 1) / 2, 0, 0); }
        base.scaleObject();
        if (col != null) { col.size = scale; }
    }
}
