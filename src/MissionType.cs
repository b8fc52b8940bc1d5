/// <summary>
/// The kind of a mission node on an area map: its encounter scripts, facility and rewards depend on it.
/// </summary>
public enum MissionType
{
	None,
	Start,
	Exit,
	Final,
	Tutorial,
	OutOfFuel,
	ArmorLoot,
	WeaponLoot,
	FuelDepot,
	Merchant,
	Repair,
	Friendly,
	Hostage,
	Slavers,
	Pirates,
	Hazard,
	Abandoned,
	Stronghold,
	MiniBoss
}
