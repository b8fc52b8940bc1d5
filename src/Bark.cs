/*
 * Holds one YAML-defined bark set: the classes it applies to, a merc flag and a list of lines for
 * each phrase. A static AllBarks instance is built lazily through all; Setup forces that load, and
 * Reset drops the instance so the next access reloads every file. GetBarks maps a Phrase value to
 * its list of lines.
 */
using YamlDotNet.Serialization;
using UnityEngine;

public class Bark {
	/// <summary>
	/// When this list is empty, AllBarks files the set under ClassType.None as the generic pool.
	/// </summary>
	[YamlMember(typeof(Character.ClassType[]), Alias = "Classes")] public Character.ClassType[] Classes { get; set; }
	/// <summary>
	/// When set, AllBarks treats the file as the merc set and ignores Classes.
	/// </summary>
	[YamlMember(typeof(bool), Alias = "IsMerc")] public bool IsMerc { get; set; }
	/// <summary>
	/// A phrase whose key is absent from the file stays null, and AllBarks checks for null before
	/// using an array.
	/// </summary>
	[YamlMember(typeof(string[]), Alias = "Move")] public string[] Move { get; set; }
	[YamlMember(typeof(string[]), Alias = "Defend")] public string[] Defend { get; set; }
	[YamlMember(typeof(string[]), Alias = "Overwatch")] public string[] Overwatch { get; set; }
	[YamlMember(typeof(string[]), Alias = "FiredOn")] public string[] FiredOn { get; set; }
	[YamlMember(typeof(string[]), Alias = "Dodge")] public string[] Dodge { get; set; }
	[YamlMember(typeof(string[]), Alias = "IsHit")] public string[] IsHit { get; set; }
	[YamlMember(typeof(string[]), Alias = "Damaged")] public string[] Damaged { get; set; }
	[YamlMember(typeof(string[]), Alias = "Death")] public string[] Death { get; set; }
	[YamlMember(typeof(string[]), Alias = "HitTarget")] public string[] HitTarget { get; set; }
	[YamlMember(typeof(string[]), Alias = "CriticalHit")] public string[] CriticalHit { get; set; }
	[YamlMember(typeof(string[]), Alias = "Kill")] public string[] Kill { get; set; }
	[YamlMember(typeof(string[]), Alias = "Reload")] public string[] Reload { get; set; }
	[YamlMember(typeof(string[]), Alias = "HealthLow")] public string[] HealthLow { get; set; }
	[YamlMember(typeof(string[]), Alias = "AmmoLow")] public string[] AmmoLow { get; set; }
	[YamlMember(typeof(string[]), Alias = "AddToTeam")] public string[] AddToTeam { get; set; }
	[YamlMember(typeof(string[]), Alias = "EnemySighted")] public string[] EnemySighted { get; set; }
	[YamlMember(typeof(string[]), Alias = "Throw")] public string[] Throw { get; set; }
	[YamlMember(typeof(string[]), Alias = "CompanionVisible")] public string[] CompanionVisible { get; set; }
	[YamlMember(typeof(string[]), Alias = "LootFound")] public string[] LootFound { get; set; }
	[YamlMember(typeof(string[]), Alias = "AllyKilled")] public string[] AllyKilled { get; set; }
	[YamlMember(typeof(string[]), Alias = "EnemySightedAndroid")] public string[] EnemySightedAndroid { get; set; }
	[YamlMember(typeof(string[]), Alias = "EnemySightedPirates")] public string[] EnemySightedPirates { get; set; }
	[YamlMember(typeof(string[]), Alias = "EnemySightedRaiders")] public string[] EnemySightedRaiders { get; set; }
	[YamlMember(typeof(string[]), Alias = "EnemySightedCultists")] public string[] EnemySightedCultists { get; set; }
	[YamlMember(typeof(string[]), Alias = "AlarmTriggered")] public string[] AlarmTriggered { get; set; }
	[YamlMember(typeof(string[]), Alias = "PlayerSpotted")] public string[] PlayerSpotted { get; set; }

	/// <summary>
	/// Shared by all callers until Reset clears it.
	/// </summary>
	private static AllBarks _all;

	public static void Setup() {
		// Reading the property only serves to trigger the load.
		AllBarks setup = all;
	}

	public static void Reset() {
		_all = null;
	}

	public static AllBarks all {
		get {
			if(_all == null) {
				_all = new AllBarks();
			}
			return _all;
		}
	}

	/// <summary>
	/// Select, StartTurn and Taunt have no YAML property, so GetBarks gives them an empty array.
	/// </summary>
	public enum Phrase {
		Select,
		StartTurn,
		Move,
		Defend,
		Overwatch,
		FiredOn,
		Dodge,
		IsHit,
		Death,
		HitTarget,
		CriticalHit,
		Kill,
		Reload,
		HealthLow,
		AmmoLow,
		AddToTeam,
		EnemySighted,
		Taunt,
		Throw,
		CompanionVisible,
		LootFound,
		Damaged,
		AllyKilled,
		EnemySightedAndroid,
		EnemySightedFeralAndroids,
		EnemySightedPirates,
		EnemySightedRaiders,
		EnemySightedCultists,
		AlarmTriggered,
		PlayerSpotted
	}

	/// <summary>
	/// Picks one line at random from the phrase's array.
	/// </summary>
	public string GetBark(Phrase phrase) {
		return Utils.GetRandom(GetBarks(phrase));
	}

	public string[] GetBarks(Phrase phrase) {
		switch(phrase) {
		case Phrase.Move: return Move;
		case Phrase.Defend: return Defend;
		case Phrase.Overwatch: return Overwatch;
		case Phrase.FiredOn: return FiredOn;
		case Phrase.Dodge: return Dodge;
		case Phrase.IsHit: return IsHit;
		case Phrase.Death: return Death;
		case Phrase.HitTarget: return HitTarget;
		case Phrase.CriticalHit: return CriticalHit;
		case Phrase.Kill: return Kill;
		case Phrase.Reload: return Reload;
		case Phrase.HealthLow: return HealthLow;
		case Phrase.AmmoLow: return AmmoLow;
		case Phrase.AddToTeam: return AddToTeam;
		case Phrase.EnemySighted: return EnemySighted;
		case Phrase.Throw: return Throw;
		case Phrase.CompanionVisible: return CompanionVisible;
		case Phrase.LootFound: return LootFound;
		case Phrase.Damaged: return Damaged;
		case Phrase.AllyKilled: return AllyKilled;
		case Phrase.EnemySightedAndroid:
		// Feral androids share the android lines.
		case Phrase.EnemySightedFeralAndroids: return EnemySightedAndroid;
		case Phrase.EnemySightedPirates: return EnemySightedPirates;
		case Phrase.EnemySightedRaiders: return EnemySightedRaiders;
		case Phrase.EnemySightedCultists: return EnemySightedCultists;
		case Phrase.AlarmTriggered: return AlarmTriggered;
		case Phrase.PlayerSpotted: return PlayerSpotted;
		}
		// Phrases with no matching property get an empty array here, whereas a property missing
		// from the YAML returns null from its case above.
		return new string[]{ };
	}
}
