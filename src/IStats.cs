/// <summary>
/// A block of stats: characters' equipment, stat blocks and subs.
/// </summary>
public interface IStats
{
	bool HasSpecial(UsableSpecial special);
	int GetStatValue(PlayerStat.Type stat);
	StatusEffectStat[] GetAllEffects();
	StatusEffectStat[] GetAttackEffects();
	UsableSpecial[] GetAllSpecials();
	int GetEffectDefense(CharacterStatus.Effect effect);
}
