/*
 * Builds the breakdown grid of a shot: a fixed base line of 100, one row for each nonzero hit
 * modifier, and a bold final hit chance.
 */
using I2.Loc;
using UnityEngine;

public class FireConfirmGrid : ItemGrid {
	
	public void SetSummary(HitChance summary){
		clearGrid();
		addStatLine(ScriptLocalization.code_damage_base, 100);
		foreach (HitChance.Modifier key in summary.HitChanceModifiers.Keys) {
			if (summary.HitChanceModifiers[key] != 0) {
				// The modifier's enum name is used as the localization term key; zero modifiers
				// are skipped, so a shot with no modifiers shows only two rows.
				addStatLine(LocalizationManager.GetTermTranslation(key.ToString()), summary.HitChanceModifiers[key]);
			}
		}
		addStatLine(ScriptLocalization.stats_name_hit_chance, summary.ChanceToHit, true);
	}

	private void addStatLine(string stat, int value, bool bold = false) {
		// Each row is a fresh grid element and must carry an ActionStatUI component.
		addToGrid().GetComponent<ActionStatUI>().SetStat(stat, value, bold);
	}



}
