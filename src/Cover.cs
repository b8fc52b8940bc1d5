/*
 * Describes one piece of cover next to a position: its type, the object or entity behind it, the
 * side it faces, and how well it shields against attacks. Each Utilization assignment records one
 * rating, keeps the lowest value seen, and adds to a running sum for the average. The type maps to
 * a negative hit modifier. Display data such as the name, icons and per-side segment come from the
 * first CoverIndicatorAsset of the same type, found on demand and cached.
 */
using System;
using UnityEngine;

public class Cover
{
    public CoverType Type;
    private Vector3? location;
    public GameObject Object;
    public IEntity Entity;

    public Cover()
    {

    }

    /// <summary>
    /// Location is copied through the property, so an unset location is resolved from Object or
    /// Entity at copy time and then frozen. Utilization tallies, Direction, DefendPosition and the
    /// cached indicator are not copied.
    /// </summary>
    public Cover(Cover cover)
    {
        Object = cover.Object;
        Type = cover.Type;
        Location = cover.Location;
        Entity = cover.Entity;
    }

    /// <summary>
    /// Resolution order: an explicit value, else the object's position, else the entity's position,
    /// else zero. The setter ignores zero, so zero can never be stored explicitly.
    /// </summary>
    public Vector3 Location
    {
        get
        {
            if (location.HasValue)
            {
                return location.Value;
            }
            else if (Object != null)
            {
                return Object.transform.position;
            }
            else if (Entity != null)
            {
                return Entity.Position;
            }
            return Vector3.zero;
        }
        set
        {
            if (value != Vector3.zero)
            {
                location = value;
            }
        }
    }

    public bool Enabled
    {
        // Cover with no entity is always enabled; entity-backed cover turns off once that entity
        // is dead.
        get { return Entity == null || Entity.Dead == false; }
    }

    private int totalNodes;
    private int totalUtilization;
    private CoverUtilization utilization;

    /// <summary>
    /// Every assignment counts one node and adds the enum value to the total. The stored value
    /// changes only when it is None or the new value has a lower underlying number, so the first
    /// real rating always sticks.
    /// </summary>
    public CoverUtilization Utilization
    {
        get { return utilization; }
        set
        {
            totalNodes++;
            totalUtilization += (int)value;
            if ((utilization == CoverUtilization.None) || value < utilization)
            {
                utilization = value;
            }
        }
    }

    /// <summary>
    /// The product and the division are int arithmetic, so the result is truncated before
    /// RoundToInt. Example: Heavy (-65) with a total of 1 over 2 nodes gives -65 / 2 = -32.
    /// </summary>
    public int AverageCoverUtilization
    {
        get
        {
            return totalNodes > 0 ? Mathf.RoundToInt(RawModifier * totalUtilization / totalNodes) : 0;
        }
    }

    /// <summary>
    /// Flanked gives 0, Half halves the raw value, and anything else uses it whole. Heavy at Half
    /// is -32.5, which RoundToInt rounds to even, giving -32.
    /// </summary>
    public int Modifier
    {
        get { return Utilization == CoverUtilization.Flanked ? 0 : Mathf.RoundToInt(RawModifier * (Utilization == CoverUtilization.Half ? .5f : 1)); }
    }

    /// <summary>
    /// CeilToInt of these whole constants leaves them unchanged: -65, -50 and -35. Any other type
    /// gives 0.
    /// </summary>
    public int RawModifier
    {
        get
        {
            switch (Type)
            {
                case CoverType.Heavy:
                    return Mathf.CeilToInt(-65f);
                case CoverType.Medium:
                    return Mathf.CeilToInt(-50f);
                case CoverType.Light:
                    return Mathf.CeilToInt(-35f);
                default:
                    return 0;
            }
        }
    }

    private CoverIndicatorAsset indicator;

    /// <summary>
    /// Nothing is cached when no asset matches, so the search repeats on every access while the
    /// result stays null.
    /// </summary>
    public CoverIndicatorAsset Indicator
    {
        get
        {
            if (indicator == null)
            {
                foreach (var assets in AssetFinder.AllCoverIndicators)
                {
                    if (assets.Type == Type)
                    {
                        indicator = assets;
                        break;
                    }
                }
            }
            return indicator;
        }
    }

    public string Name
    {
        get
        {
            if (Indicator != null)
            {
                return Indicator.Name;
            }
            // Without an indicator, both names fall back to the localized "none" string.
            return I2.Loc.ScriptLocalization.code_none;
        }
    }

    public string ShortName
    {
        get
        {
            if (Indicator != null)
            {
                return Indicator.ShortName;
            }
            return I2.Loc.ScriptLocalization.code_none;
        }
    }

    /// <summary>
    /// Rated states are drawn at alpha .65; None and any other value are drawn at .5.
    /// </summary>
    public Color Color
    {
        get
        {
            switch (Utilization)
            {
                case CoverUtilization.Full:
                    return Utils.GetColorTransparent(GameColors.CoverUtilFull, .65f);
                case CoverUtilization.Half:
                    return Utils.GetColorTransparent(GameColors.CoverUtilHalf, .65f);
                case CoverUtilization.Flanked:
                    return Utils.GetColorTransparent(GameColors.CoverUtilFlanked, .65f);
                default:
                    return Utils.GetColorTransparent(GameColors.CoverUtilNone, .5f);
            }
        }
    }

    public Sprite Icon
    {
        get
        {
            if (Indicator != null)
            {
                return Indicator.Icon;
            }
            return null;
        }
    }

    public Sprite IconLarge
    {
        get
        {
            if (Indicator != null)
            {
                return Indicator.IconLarge;
            }
            return null;
        }
    }

    /// <summary>
    /// Only the four exact unit axes map to a segment; any other Direction returns null.
    /// </summary>
    public Sprite Segment
    {
        get
        {
            if (Indicator != null)
            {
                if (Direction == new Vector3(0f, 1f, 0f))
                {
                    return Indicator.NSegment;
                }
                else if (Direction == new Vector3(0f, -1f, 0f))
                {
                    return Indicator.SSegment;
                }
                else if (Direction == new Vector3(1f, 0f, 0f))
                {
                    return Indicator.ESegment;
                }
                else if (Direction == new Vector3(-1f, 0f, 0f))
                {
                    return Indicator.WSegment;
                }
            }
            return null;
        }
    }

    public bool ShouldHide
    {
        get { return false; }
    }

    public Vector3? DefendPosition;
    public Vector3 Direction;
}
