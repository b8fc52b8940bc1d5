using System;
using System.Collections.Generic;
using System.Linq;
using FullSerializer;

/// <summary>
/// The points a character has put into stats (Constitution, Awareness, Reaction, Speed, Grit) and classes when levelling up.
/// A level up fills a new CharacterStats with the points chosen and adds it to the character's.
/// </summary>
[Serializable]
[fsObject(Processor = typeof(SerializableProcessor))]
public class CharacterStats : ISerializable
{
	public int Constitution;
	public int Awareness;
	public int Reaction;
	public int Speed;
	public int Grit;

	/// <summary>
	/// Classes in the order they were taken; the first is the character's class
	/// </summary>
	public List<Character.ClassType> Classes = new List<Character.ClassType>();

	/// <summary>
	/// Points put in each class of Classes
	/// </summary>
	public List<int> ClassValues = new List<int>();

	public Character.ClassType Class
	{
		get { return Classes.Count > 0 ? Classes[0] : Character.ClassType.None; }
	}

	/// <summary>
	/// Points in the character's class
	/// </summary>
	public int ClassPoints
	{
		get { return GetStatValue(Class); }
	}

	public List<CharacterClass> GetClasses()
	{
		return Classes
			.Select(c => AssetFinder.AllCharacterClasses.FirstOrDefault(a => a.Class == c))
			.Where(c => c != null)
			.ToList();
	}

	public int GetStatValue(PlayerStat.Type stat)
	{
		switch (stat)
		{
			case PlayerStat.Type.Constitution:
				return Constitution;
			case PlayerStat.Type.Awareness:
				return Awareness;
			case PlayerStat.Type.Reaction:
				return Reaction;
			case PlayerStat.Type.Speed:
				return Speed;
			case PlayerStat.Type.Grit:
				return Grit;
			default:
				return 0;
		}
	}

	public int GetStatValue(Character.ClassType klass)
	{
		int index = Classes.IndexOf(klass);
		return klass != Character.ClassType.None && index >= 0 ? ClassValues[index] : 0;
	}

	public int GetStatValue(CharacterClass klass)
	{
		return GetStatValue(klass.Class);
	}

	public void AddStatValue(PlayerStat.Type stat, int value)
	{
		switch (stat)
		{
			case PlayerStat.Type.Constitution:
				Constitution += value;
				break;
			case PlayerStat.Type.Awareness:
				Awareness += value;
				break;
			case PlayerStat.Type.Reaction:
				Reaction += value;
				break;
			case PlayerStat.Type.Speed:
				Speed += value;
				break;
			case PlayerStat.Type.Grit:
				Grit += value;
				break;
		}
	}

	public void AddStatValue(Character.ClassType klass, int value)
	{
		if (klass == Character.ClassType.None)
		{
			return;
		}
		int index = Classes.IndexOf(klass);
		if (index < 0)
		{
			Classes.Add(klass);
			ClassValues.Add(value);
		}
		else
		{
			ClassValues[index] += value;
		}
	}

	/// <summary>
	/// Takes up a new class, with no points in it yet
	/// </summary>
	public void AddStatValue(CharacterClass klass)
	{
		AddStatValue(klass.Class, 0);
	}

	/// <summary>
	/// Adds the points of a level up
	/// </summary>
	public void AddStats(CharacterStats change)
	{
		Constitution += change.Constitution;
		Awareness += change.Awareness;
		Reaction += change.Reaction;
		Speed += change.Speed;
		Grit += change.Grit;
		for (int i = 0; i < change.Classes.Count; i++)
		{
			AddStatValue(change.Classes[i], change.ClassValues[i]);
		}
	}

	public void OnSerializing()
	{
	}

	public void OnDeserialized()
	{
		if (Classes == null)
		{
			Classes = new List<Character.ClassType>();
		}
		if (ClassValues == null)
		{
			ClassValues = new List<int>();
		}
	}
}
