using UnityEngine;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using I2.Loc;

/// <summary>
/// Skill Object
/// </summary>
[CreateAssetMenu(fileName = "Skill_", menuName = "ScriptableObjects/Skill", order = 4)]
public class SkillAsset : ScriptableObject, IDisplay, ILocalized {

    /// <summary>
    /// Icon associated with Skill
    /// </summary>
    public Sprite Icon;

    /// <summary>
    /// Color for the Progress bar checkmarks
    /// </summary>
    public Color Color = Color.white;

    /// <summary>
    /// Level required to use Skill
    /// </summary>
    public int Level;

    /// <summary>
    /// The Stat Type associated with the Skill
    /// </summary>
    public PlayerStat.Type Stat;

    /// <summary>
    /// The Class specific for the Skill
    /// </summary>
    public Character.ClassType Class;

    /// <summary>
    /// Stats that get bonuses from the Skill 
    /// </summary>
    public Stats Stats;

    /// <summary>
    /// The Special Category the Skill is grouped
    /// </summary>
    public UsableSpecial Special;

    /// <summary>
    /// The AI Type instructions associated with the Skill
    /// </summary>
    public AI.AIDecision AIDecision;

    /// <summary>
    /// Is the Skill available for selection?
    /// </summary>
    public bool Active;

    /// <summary>
    /// Is the Skill for Self use only?
    /// </summary>
    public bool Self;

    /// <summary>
    /// Is the Skill for all group use?
    /// </summary>
    public bool All;

    /// <summary>
    /// Is the Skill a specific location?
    /// </summary>
    public bool RequireLocation;

    /// <summary>
    /// Is the Skill a Weapon type? Shot, Rocket, Melee
    /// </summary>
    public bool IsWeaponType;

    /// <summary>
    /// Cooldown for Skill (turns)
    /// </summary>
    public int Cooldown;

    /// <summary>
    /// The number of turns available for the Skill
    /// </summary>
    public int Turns;

    /// <summary>
    /// How many usage instances per game
    /// </summary>
    public int Uses;

    /// <summary>
    /// Sound effect associated with Skill
    /// </summary>
    public AudioClip SoundEffect;

    /// <summary>
    /// Key for Skill Asset
    /// </summary>
    /// <value>The ID.</value>
    public string ID {
        // ID is the asset's name, so renaming the asset changes its ID.
        get { return this.name; }
    }

    /// <summary>
    /// Language key for Skill Name
    /// </summary>
    public string _nameCode;

    /// <summary>
    /// Language translation for Skill Name
    /// </summary>
    /// <value>The name.</value>
    public string Name {
        // Translated on every read, so the text follows the current language and nothing is
        // cached.
        get { return LocalizationManager.GetTranslation(NameCode); }
    }

    /// <summary>
    /// Language key for Skill Description
    /// </summary>
    public string _descCode;

    /// <summary>
    /// Language translation for Skill Description
    /// </summary>
    /// <value>The description.</value>
    public string Description {
        // Also looked up on each access, using DescCode.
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
        // Skills have no help text, so this is always empty.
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
    /// <value>The icon large display.</value>
    public Sprite IconLargeDisplay {
        // There is no separate large icon; the same sprite serves both sizes.
        get { return this.Icon; }
    }

    /// <summary>
    /// Color associated with the instance
    /// </summary>
    public Color ColorDisplay {
        // This is the same Color field that tints the progress bar checkmarks.
        get { return this.Color; }
    }

    /// <summary>
    /// The key code used to access the name text.
    /// </summary>
    public string NameCode {
        // Backed by the public serialized _nameCode field, so values set in the inspector and
        // through ILocalized are the same.
        get { return this._nameCode; }
        set { this._nameCode = value; }
    }

    /// <summary>
    /// The key code used to access the description text.
    /// </summary>
    public string DescCode  {
        // Backed by _descCode in the same way.
        get { return this._descCode; }
        set { this._descCode = value; }
    }
}
