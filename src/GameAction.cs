using System;

// A Rewired action named by the game (hot keys, glyphs, rebinding). A value type, so a serialized field always holds one;
// an empty name means no action.
[Serializable]
public struct GameAction : IEquatable<GameAction>
{
	public string Name;

	public bool HasValue
	{
		get { return !string.IsNullOrEmpty(Name); }
	}

	public bool Equals(GameAction other)
	{
		return Name == other.Name;
	}

	public override bool Equals(object obj)
	{
		return obj is GameAction && Equals((GameAction)obj);
	}

	public override int GetHashCode()
	{
		return Name == null ? 0 : Name.GetHashCode();
	}

	public override string ToString()
	{
		return Name;
	}

	public static bool operator ==(GameAction a, GameAction b)
	{
		return a.Equals(b);
	}

	public static bool operator !=(GameAction a, GameAction b)
	{
		return !a.Equals(b);
	}
}
