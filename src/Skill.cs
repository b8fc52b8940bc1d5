using UnityEngine;

/// <summary>
/// A skill a character learns at level-up, described by its SkillAsset; UsableSkill adds the uses and cooldown.
/// </summary>
public abstract class Skill : IDisplay
{
	private SkillAsset asset;

	/// <summary>
	/// The asset describing this skill; setting it loads the skill from it.
	/// </summary>
	public SkillAsset Asset
	{
		get
		{
			return asset;
		}
		set
		{
			loadAsset(value);
		}
	}

	#region IDisplay
	public string NameDisplay { get { return Asset.NameDisplay; } }
	public string DescriptionDisplay { get { return Asset.DescriptionDisplay; } }
	public string HelpDisplay { get { return Asset.HelpDisplay; } }
	public Sprite IconDisplay { get { return Asset.IconDisplay; } }
	public Sprite IconLargeDisplay { get { return Asset.IconLargeDisplay; } }
	public Color ColorDisplay { get { return Asset.ColorDisplay; } }
	#endregion

	/// <summary>
	/// The bonus this skill gives to a stat.
	/// </summary>
	public int GetStatValue(PlayerStat.Type stat)
	{
		return Asset.Stats.GetStatValue(stat);
	}

	public string GetStatDisplayValue(PlayerStat.Type stat)
	{
		return Asset.Stats.GetStatDisplayValue(stat);
	}

	protected virtual void loadAsset(SkillAsset item)
	{
		asset = item;
	}

	public override string ToString()
	{
		return NameDisplay;
	}
}
