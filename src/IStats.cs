/// <summary>
/// A block of stats: characters' equipment, stat blocks and subs.
/// </summary>
public interface IStats
{
	bool HasSpecial(UsableSpecial special);
	int GetStatValue(PlayerStat.Type stat);
	int GetTotalStatValue(PlayerStat.Type stat);
	string GetStatDisplayValue(PlayerStat.Type stat);
	string GetTotalStatDisplayValue(PlayerStat.Type stat);
	void SetStatValue(PlayerStat.Type stat, int value);
	StatusEffectStat[] GetAllEffects();
	StatusEffectStat[] GetAttackEffects();
	UsableSpecial[] GetAllSpecials();
	int GetEffectDefense(CharacterStatus.Effect effect);
}
