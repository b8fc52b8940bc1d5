/// <summary>
/// Kinds of reward an encounter can give; None is the zero default.
/// </summary>
public enum EncounterRewardType
{
    None,
    Money,
    Fuel,
    Armor,
    Weapon,
    Hostage,
    Companion,
    Equipment,
    Medical
}
