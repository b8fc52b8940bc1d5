/*
 * Rebuilds a stat-row grid for one character on each SetCharacter call. Each addStat overload adds
 * a row and hands it a label and a value. Fixed totals always appear. Per-mission, per-hit and
 * per-turn averages appear only when their divisor is positive, so no row ever divides by zero.
 */
using I2.Loc;
using UnityEngine;

public class CharacterStatsGrid : ItemGrid, ICharacter {
    void OnEnable() {
        clearGrid(false);
    }

    void OnDisable() {
    }

    void Start() {
    }

    public void SetCharacter(Character details) {
        clearGrid(false);

        // The level label's "{0}" placeholder is removed because the level value goes into the
        // row's own value field.
        addStat(ScriptLocalization.code_level.Replace("{0}", ""), details.GameStats.Level);
        addStat(ScriptLocalization.code_to_next_level, details.GameStats.ToNextLevelUp);
        addStat(ScriptLocalization.code_total_experience, details.GameStats.TotalExperience);
        addStat(ScriptLocalization.missions, details.GameStats.Missions);
        addStat(ScriptLocalization.code_total_hits, details.GameStats.Hits);
        addStat(ScriptLocalization.code_total_damage, details.GameStats.Damage);
        addStat(ScriptLocalization.code_total_kills, details.GameStats.Kills);
        if (details.GameStats.Missions > 0) {
            // Float division keeps fractions; for example, 7 hits over 2 missions gives 3.5 rather
            // than 3.
            addStat(ScriptLocalization.code_avg_hits_per_mission, (float)details.GameStats.Hits / (float)details.GameStats.Missions);
            addStat(ScriptLocalization.code_avg_kills_per_mission, (float)details.GameStats.Kills / (float)details.GameStats.Missions);
        }
        if (details.GameStats.Hits > 0) {
            addStat(ScriptLocalization.code_avg_damage_per_hit, (float)details.GameStats.Damage / (float)details.GameStats.Hits);
        }
        if (details.GameStats.Turns > 0) {
            addStat(ScriptLocalization.code_avg_damage_per_turn, (float)details.GameStats.Damage / (float)details.GameStats.Turns);
        }
    }

    private void addStat(string name, int value) {
        addToGrid().GetComponent<StatGridRow>().SetData(name, value);

    }

    private void addStat(string name, float value) {
        addToGrid().GetComponent<StatGridRow>().SetData(name, value);
    }
}
