/// <summary>
/// Kinds of damage; None is the zero default value.
/// </summary>
public enum DamageType
{
    None,
    Electric,
    Piercing,
    Fire,
    Explosive,
    Corrosive
}
