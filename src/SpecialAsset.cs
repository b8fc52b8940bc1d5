using UnityEngine;
using I2.Loc;

/// <summary>
/// Special Category Object
/// </summary>
public class SpecialAsset : ScriptableObject, IDisplay, ILocalized {

    /// <summary>
    /// The Special Category described by the asset
    /// </summary>
    public UsableSpecial Special;

    /// <summary>
    /// Icon associated with the Special Category
    /// </summary>
    public Sprite Icon;

    /// <summary>
    /// Language key for Special Name
    /// </summary>
    public string _nameCode;

    /// <summary>
    /// Language key for Special Description
    /// </summary>
    public string _descCode;

    /// <summary>
    /// Key for Special Asset
    /// </summary>
    /// <value>The ID.</value>
    public string ID {
        // ID is the asset's name, so renaming the asset changes its ID.
        get { return this.name; }
    }

    /// <summary>
    /// Language translation for Special Name
    /// </summary>
    /// <value>The name.</value>
    public string Name {
        // Translated on every read from NameCode, so the text follows the current language.
        get { return LocalizationManager.GetTranslation(NameCode); }
    }

    /// <summary>
    /// Language translation for Special Description
    /// </summary>
    /// <value>The description.</value>
    public string Description {
        get { return LocalizationManager.GetTranslation(DescCode); }
    }

    /// <summary>
    /// Name of the instance
    /// </summary>
    public string NameDisplay {
        get { return this.Name; }
    }

    /// <summary>
    /// Description of the instance
    /// </summary>
    public string DescriptionDisplay {
        get { return this.Description; }
    }

    /// <summary>
    /// Extra help text of the instance
    /// </summary>
    public string HelpDisplay {
        // Specials have no help text.
        get { return ""; }
    }

    /// <summary>
    /// Icon of the instance
    /// </summary>
    public Sprite IconDisplay {
        get { return this.Icon; }
    }

    /// <summary>
    /// Larger version of the icon
    /// </summary>
    public Sprite IconLargeDisplay {
        // There is no separate large icon; both sizes use Icon.
        get { return this.Icon; }
    }

    /// <summary>
    /// Color associated with the instance
    /// </summary>
    public Color ColorDisplay {
        // Every special shows the same shared default color, not a color from the asset.
        get { return GameColors.DefaultColor; }
    }

    /// <summary>
    /// The key code used to access the name text.
    /// </summary>
    public string NameCode {
        // Backed by the serialized _nameCode field set in the inspector.
        get { return this._nameCode; }
        set { this._nameCode = value; }
    }

    /// <summary>
    /// The key code used to access the description text.
    /// </summary>
    public string DescCode {
        get { return this._descCode; }
        set { this._descCode = value; }
    }
}
