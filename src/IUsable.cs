using UnityEngine;

/// <summary>
/// Something a character can use a limited number of times, with a cooldown: usable items and skills.
/// </summary>
public interface IUsable
{
	string ID { get; }
	UsableSpecial Special { get; }
	AI.AIDecision AIDecision { get; }
	AudioClip SoundEffect { get; }
	int TurnsLeft { get; }
	bool All { get; }
	bool Self { get; }
	bool RequireLocation { get; }
	bool IsWeaponType { get; }
	bool CanUse();
	void Use();
	void Increment();
	void Reset();
	int GetStatValue(PlayerStat.Type stat);
	string GetStatDisplayValue(PlayerStat.Type stat);
}
