/// <summary>
/// The kind of a zone map area. Start is the zone's entry area; the others are given to areas from the
/// zone asset's lists and say (through MapAreaTypeAsset and MissionTypeAsset) which missions an area holds.
/// </summary>
public enum MapAreaType
{
	None,
	Start,
	Settlement,
	Industrial,
	Military,
	Wreckage,
	Wasteland
}
