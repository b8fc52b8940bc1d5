using UnityEngine;
using I2.Loc;

/// <summary>
/// Weapon Class instance
/// </summary>
[CreateAssetMenu(fileName = "Class_", menuName = "ScriptableObjects/Weapon/Class", order = 2)]
public class WeaponClass : ScriptableObject, IDisplay, ILocalized {

    /// <summary>
    /// The type of weapon class
    /// </summary>
    public Weapon.ClassType Class;

    /// <summary>
    /// Icon representing the weapon class
    /// </summary>
    public Sprite Icon;

    /// <summary>
    /// A smaller version of the Icon
    /// </summary>
    public Sprite IconSmall;

    /// <summary>
    /// List of all of the properties that get penalized when using the class
    /// </summary>
    public string[] Penalty;

    /// <summary>
    /// Language key for Name of the weapon class
    /// </summary>
    public string _nameCode;

    /// <summary>
    /// Language key for Description of the weapon class
    /// </summary>
    public string _descCode;

    /// <summary>
    /// Translated on every read, so the text follows the current language.
    /// </summary>
    public string Name {
        get { return LocalizationManager.GetTranslation(NameCode); }
    }

    public string Description {
        get { return LocalizationManager.GetTranslation(DescCode); }
    }

    public string NameDisplay {
        get { return this.Name; }
    }

    public string DescriptionDisplay {
        get { return this.Description; }
    }

    /// <summary>
    /// These explicit members can only be reached through an IDisplay reference.
    /// </summary>
    string IDisplay.HelpDisplay {
        get { return ""; }
    }

    Sprite IDisplay.IconDisplay {
        // Lists use the small icon, while IconLargeDisplay uses the full Icon.
        get { return this.IconSmall; }
    }

    public Sprite IconLargeDisplay {
        get { return this.Icon; }
    }

    Color IDisplay.ColorDisplay {
        // Every weapon class displays in white.
        get { return Color.white; }
    }

    public string NameCode {
        get { return this._nameCode; }
        set { this._nameCode = value; }
    }

    public string DescCode {
        get { return this._descCode; }
        set { this._descCode = value; }
    }
}
