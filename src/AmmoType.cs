/// <summary>
/// Ammunition categories, with None as the zero default value.
/// </summary>
public enum AmmoType
{
    None,
    Ballistic,
    Energy,
    Projectile,
    Bio
}
