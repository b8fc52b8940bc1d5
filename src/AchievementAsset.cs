/*
 * Holds one achievement's data as a Unity asset and presents it through the IDisplay properties,
 * with no help text and the default game colour.
 */
using UnityEngine;

public class AchievementAsset : ScriptableObject, IDisplay {

    public string ID;
    public string Name;
    public bool TrackStatProgress;
    public string Stat;
    public bool Hidden;
    public string Description;
    public Sprite IconUnlocked;
    public Sprite IconLocked;

    public int MinStat = -999;
    public int MaxStat = -999;

    public string NameDisplay  {
        get {
            return Name;
        }
    }

    public string DescriptionDisplay  {
        get {
            return Description;
        }
    }

    public string HelpDisplay {
        get {
            return string.Empty;
        }
    }

    /// <summary>
    /// Returns the locked icon whatever the achievement's state, and IconLargeDisplay returns this
    /// same sprite.
    /// </summary>
    public Sprite IconDisplay {
        get {
            return IconLocked;
        }
    }

    public Sprite IconLargeDisplay {
        get {
            return IconDisplay;
        }
    }

    public Color ColorDisplay {
        get {
            return GameColors.DefaultColor;
        }
    }
}
