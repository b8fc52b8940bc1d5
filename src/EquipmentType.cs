/// <summary>
/// Equipment slot or category kinds; None is the zero default value.
/// </summary>
public enum EquipmentType
{
    None,
    Underneath,
    Body,
    Hair,
    Extra,
    Feature,
    Weapon,
    Armor,
    Item,
    Head,
    Right,
    Left,
    Usable,
    Class,
    Floor
}
