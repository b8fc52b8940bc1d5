/// <summary>
/// The ranged kind of a weapon asset.
/// </summary>
public enum WeaponRangedType
{
	None
}
