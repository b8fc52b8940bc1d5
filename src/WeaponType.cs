/// <summary>
/// How a weapon or usable delivers its attack; Area hits everything within its area range.
/// </summary>
public enum WeaponType
{
	None,
	Area
}
