using UnityEngine;

/// <summary>
/// A status effect applied to a character; counts down each turn of the character.
/// </summary>
public class CharacterStatus
{
	public enum Effect
	{
		Stunned,
		Burning,
		Bleeding,
		Poisoned,
		Crippled,
		Regenerating,
	}

	private CharacterStatusAsset asset;

	public CharacterStatusAsset Asset
	{
		get
		{
			return asset;
		}
		set
		{
			asset = value;
			// lasts at least through the character's next turn
			TurnsLeft = Mathf.Max(1, asset != null && asset.Stats != null ? asset.Stats.Turns : 0);
		}
	}

	/// <summary>
	/// Turns of the character left before the effect wears off
	/// </summary>
	public int TurnsLeft;

	public Effect StatusEffect
	{
		get { return asset.Status; }
	}

	public Sprite IconSmall
	{
		get { return asset.IconSmall; }
	}

	/// <summary>
	/// Health gained (positive) or lost (negative) at the start of each turn
	/// </summary>
	public int HealthChange
	{
		get { return asset.Stats != null ? asset.Stats.Health : 0; }
	}

	public bool Expired
	{
		get { return TurnsLeft <= 0; }
	}

	/// <summary>
	/// One turn of the character has passed
	/// </summary>
	public void Increment()
	{
		TurnsLeft--;
	}

	/// <summary>
	/// The same effect applied again lasts from now on
	/// </summary>
	public void Extend(CharacterStatus other)
	{
		TurnsLeft = Mathf.Max(TurnsLeft, other.TurnsLeft);
	}
}
