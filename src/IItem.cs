/// <summary>
/// Marker of an item a display can be set to (SetItem, the older SelectItemEvent); every IEquipment is one.
/// </summary>
public interface IItem
{
}
