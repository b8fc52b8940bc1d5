/*
 * Places a box beside a UI target, or beside the point UIUtils.GetMousePosition gives when the
 * target is missing or stretched, and picks the side from where that point falls within the
 * parent. The automatic New overload chooses Corner or Edge mode. The full overload builds an
 * instance and calls SetPosition, and another overload just pins the box at a fixed anchored
 * position. SetPosition reads the point once through the cached position. From it, relativeAnchor
 * picks a side of the target, placementAnchor picks the matching box pivot, and boxOffset gives
 * the distance between them plus a gap. The box then goes back under parent.
 */
using UnityEngine;

public class BoxAutoPosition
{
    /// <summary>
    /// Extra gap between target and box, added along one axis by boxOffset; the automatic New
    /// overload passes 5.
    /// </summary>
    public float offset = 5f;
    /// <summary>
    /// In Corner mode, chooses whether the box sits above or below the target (Y) or to its left or
    /// right (X), and so which axis gets the gap.
    /// </summary>
    public enum BoxPosition
    {
        Y,
        X
    }
    public BoxPosition boxPosition;
    /// <summary>
    /// Corner lines up a box corner with a target corner; Edge centres the box on one side of the
    /// target, and is chosen for targets near the parent's middle.
    /// </summary>
    public enum BoxPivot
    {
        Corner,
        Edge
    }
    public BoxPivot boxPivot;

    public RectTransform relativeTo;
    public RectTransform box;
    public RectTransform parent;

    private Vector2 relativeAnchorOriginal;

    /// <summary>
    /// Only carries the anchored position used by the Settings overload of New.
    /// </summary>
    public class Settings
    {
        public Vector2 AnchorPosition;
    }

    /// <summary>
    /// Fixed placement: centres the pivot and sets anchoredPosition against the box's current
    /// parent, then reparents with worldPositionStays so the box keeps that spot on screen under
    /// parent.
    /// </summary>
    public static void New(RectTransform box, RectTransform parent, Settings settings)
    {
        Canvas.ForceUpdateCanvases();

        box.pivot = new Vector2(0.5f, 0.5f);
        box.anchoredPosition = settings.AnchorPosition;

        box.transform.SetParent(parent, true);
    }

    /// <summary>
    /// Bands of ±1/6 of parent size around the parent's local origin pick the mode: Edge when x is
    /// in the middle band, or when x is outside it and y is inside, otherwise Corner. Example,
    /// 1200×600 parent: the bands are x in (-200, 200) and y in (-100, 100), so a target at (-400,
    /// 50) gets Edge, at (-400, 250) Corner, and at x exactly -200 Edge, since the strict
    /// comparisons fall to the else branch. Stretched targets keep Y and Corner.
    /// </summary>
    public static void New(RectTransform relativeTo, RectTransform box, RectTransform parent)
    {
        var boxPosition = BoxPosition.Y;
        var boxPivot = BoxPivot.Corner;

        if (!relativeTo.IsStretched()) //is an icon next to the mouse
        {
            var position = parent.InverseTransformPoint(relativeTo.position);

            //if it's too close to the middle we use the pivot version of auto positioning
            if (position.x < parent.rect.size.x * -1 / 6)
            {
                if (position.y > parent.rect.size.y * -1 / 6 && position.y < parent.rect.size.y / 6)
                {
                    boxPivot = BoxPivot.Edge;
                }
            }
            else if (position.x > parent.rect.size.x / 6)
            {
                if (position.y > parent.rect.size.y * -1 / 6 && position.y < parent.rect.size.y / 6)
                {
                    boxPivot = BoxPivot.Edge;
                }
            }
            else
            {
                boxPivot = BoxPivot.Edge;
            }
        }

        New(relativeTo, box, parent, boxPosition, boxPivot, 5);
    }

    /// <summary>
    /// Each call builds a fresh instance, so the cached position is read anew for every placement.
    /// </summary>
    public static void New(RectTransform relativeTo, RectTransform box, RectTransform parent, BoxPosition boxPosition, BoxPivot boxPivot, float offset)
    {
        new BoxAutoPosition
        {
            offset = offset,
            boxPosition = boxPosition,
            boxPivot = boxPivot,
            relativeTo = relativeTo,
            box = box,
            parent = parent
        }.SetPosition();
    }

    /// <summary>
    /// Order matters. The box first moves under relativeTo without keeping world position, so
    /// anchoredPosition is measured inside the target. boxOffset is read before the pivot changes
    /// because it subtracts the box's current pivot. The canvas rebuilds with the box at zero
    /// before the offset goes in. Last, reparenting with worldPositionStays keeps the spot while
    /// moving the box under parent.
    /// </summary>
    public void SetPosition()
    {
        box.transform.SetParent(relativeTo, false);

        var boxOffset = this.boxOffset;
        box.pivot = placementAnchor;

        box.anchoredPosition = Vector2.zero;

        Canvas.ForceUpdateCanvases();

        box.anchoredPosition = boxOffset;

        box.transform.SetParent(parent, true);
    }

    /// <summary>
    /// Vector from the box's anchor inside relativeTo to where its new pivot should sit:
    /// (relativeAnchor − current pivot) scaled by the target's size, plus a signed gap. Example:
    /// relativeAnchor (1, 0), pivot (0.5, 0.5), a 100×40 target in the upper half in Corner/Y gives
    /// (0.5·100, −0.5·40 − 5) = (50, −25). With no target or a stretched one it returns position
    /// instead.
    /// </summary>
    Vector2 boxOffset
    {
        //offsets from item to box
        get
        {
            if (relativeTo != null && !relativeTo.IsStretched())
            {
                Vector2 adjustment = Vector2.zero;
                Vector2 anchorAdjustment = relativeAnchor - box.pivot;

                float horizontalAdjustment = 0f;
                float verticalAdjustment = 0f;

                if (boxPivot == BoxPivot.Corner)
                {
                    if (boxPosition == BoxPosition.Y)
                    {
                        // The gap points toward the parent's centre: a point in the upper half
                        // moves the box down, one in the lower half moves it up; X mode applies
                        // the same rule horizontally.
                        if (position.y > 0)
                        {
                            verticalAdjustment = -1 * offset;
                        }
                        else
                        {
                            verticalAdjustment = offset;
                        }
                    }
                    else
                    {
                        if (position.x > 0)
                        {
                            horizontalAdjustment = -1 * offset;
                        }
                        else
                        {
                            horizontalAdjustment = offset;
                        }
                    }
                }
                else //Edge//this is a mouse check if they're too close to check corners
                {
                    // Same ±1/6 bands as the automatic New: the left band pushes the box right,
                    // the right band pushes it left, and the middle band pushes vertically toward
                    // the centre.
                    if (position.x < parent.rect.size.x * -1 / 6)
                    {
                        horizontalAdjustment = offset;
                    }
                    else if (position.x > parent.rect.size.x / 6)
                    {
                        horizontalAdjustment = -1 * offset;
                    }
                    else
                    {
                        if (position.y > 0)
                        {
                            verticalAdjustment = offset * -1;
                        }
                        else
                        {
                            verticalAdjustment = offset;
                        }
                    }


                }

                adjustment = new Vector2(anchorAdjustment.x * relativeTo.rect.size.x + horizontalAdjustment, anchorAdjustment.y * relativeTo.rect.size.y + verticalAdjustment);

                Debug.LogFormat("boxOffset {0} size {1} anchorAdjustment {2} offset {3} adjustment {4}", relativeTo.name, relativeTo.rect.size, anchorAdjustment, offset, adjustment);

                return adjustment;
            }

            return position;
        }
    }

    //get which side of the thing it's anchoring
    Vector2 relativeAnchor
    {
        get
        {
            // Returns a normalized point on relativeTo. Corner/Y takes the target's bottom corner
            // in the upper half and its top corner in the lower half, on the side where the target
            // lies. Corner/X takes the inner side's top or bottom corner. Paired with
            // placementAnchor, the box extends toward the parent's centre in both cases.
            if (boxPivot == BoxPivot.Corner)
            {
                if (boxPosition == BoxPosition.Y) //y box position use y for border comparison
                {
                    if (position.x > 0)
                    {
                        if (position.y > 0)
                        {
                            return new Vector2(1, 0);
                        }
                        else
                        {
                            return new Vector2(1, 1);
                        }
                    }
                    else
                    {
                        if (position.y > 0)
                        {
                            return new Vector2(0, 0);
                        }
                        else
                        {
                            return new Vector2(0, 1);
                        }
                    }
                }
                else
                {
                    if (position.x > 0f)
                    {
                        if (position.y > 0)
                        {
                            return new Vector2(0f, 1f);
                        }
                        else
                        {
                            return new Vector2(0, 0f);
                        }
                    }
                    else
                    {
                        if (position.y > 0)
                        {
                            return new Vector2(1f, 1f);
                        }
                        else
                        {
                            return new Vector2(1, 0f);
                        }
                    }
                }
            }
            else
            {
                // Edge anchors at a side's midpoint: the right side for targets in the left band,
                // the left side for the right band, and the bottom or top for the middle band,
                // depending on the half.
                Debug.LogFormat("relativeAnchor x {0} 1st {1} last {2}", position.x, parent.rect.size.x * -1 / 6, parent.rect.size.x / 6);
                //if it's too close to the middle we use the pivot version of auto positioning
                if (position.x < parent.rect.size.x * -1 / 6)
                {
                    return new Vector2(1, 0.5f);
                }
                else if (position.x > parent.rect.size.x / 6)
                {
                    return new Vector2(0, 0.5f);
                }
                else
                {
                    if (position.y > 0)
                    {
                        return new Vector2(0.5f, 0);
                    }
                    else
                    {
                        return new Vector2(0.5f, 1);
                    }
                }
            }
        }

    }

    Vector2 placementAnchor //only change for relative to box this can be set later
    {
        get
        {
            // Box pivot that pairs with relativeAnchor: Corner/Y keeps x and flips y, Corner/X
            // flips x and keeps y, and Edge flips the coordinate that is not centred. Exact float
            // comparisons hold because relativeAnchor only returns the literals 0, 0.5 and 1.
            // Example: Corner/Y with relativeAnchor (1, 0) gives pivot (1, 1), the box's top-right
            // on the target's bottom-right.
            if (boxPosition == BoxPosition.Y && boxPivot == BoxPivot.Corner)
            {
                if (relativeAnchor.x == 1)
                {
                    if (relativeAnchor.y == 1)
                    {
                        return new Vector2(1, 0);
                    }
                    else
                    {
                        return new Vector2(1, 1);
                    }
                }
                else //0
                {
                    if (relativeAnchor.y == 1)
                    {
                        return new Vector2(0, 0);
                    }
                    else
                    {
                        return new Vector2(0, 1);
                    }
                }
            }
            else if (boxPosition == BoxPosition.X && boxPivot == BoxPivot.Corner)
            {

                if (relativeAnchor.x == 1)
                {
                    if (relativeAnchor.y == 1)
                    {
                        return new Vector2(0, 1);
                    }
                    else
                    {
                        return new Vector2(0, 0);
                    }
                }
                else //0
                {
                    if (relativeAnchor.y == 1)
                    {
                        return new Vector2(1, 1);
                    }
                    else
                    {
                        return new Vector2(1, 0);
                    }
                }
            }
            else
            {
                //current only one with Edge

                if (relativeAnchor.x == 0.5f) // if x is horizontally centered the anchor is gonna be on top or bottom
                {
                    if (relativeAnchor.y == 1)
                    {
                        return new Vector2(0.5f, 0);
                    }
                    else
                    {
                        return new Vector2(0.5f, 1);
                    }
                }
                else if (relativeAnchor.x == 1) // box is on the right of the icon
                {
                    return new Vector2(0, 0.5f);
                }
                else //box is on the left of the icon
                {
                    return new Vector2(1, 0.5f);
                }
            }
        }

    }

    /// <summary>
    /// World position of a non-stretched target; otherwise whatever UIUtils.GetMousePosition
    /// returns for parent. position then converts it with parent.InverseTransformPoint.
    /// </summary>
    Vector2 relativeToPosition
    {
        get
        {
            //for cards etc, the loc of the item
            if (relativeTo != null && !relativeTo.IsStretched())
            {
                return relativeTo.position;
            }
            else //for the tutorials where it's relative to the mouse
            {
                return UIUtils.GetMousePosition(parent);
            }
        }
    }

    /// <summary>
    /// Filled on first read, so relativeAnchor, placementAnchor and boxOffset, which read it
    /// repeatedly, all see one point even if the mouse moves mid-placement.
    /// </summary>
    Vector2? _position = null;
    Vector2 position
    {
        get
        {
            if (_position == null)
            {
                _position = parent.InverseTransformPoint(relativeToPosition);

                Debug.LogFormat("position {0} relativeToPosition {1} position {2}", relativeTo != null ? relativeTo.gameObject.name : "mouse", relativeToPosition, _position);
            }
            return _position.Value;
        }
    }
}
