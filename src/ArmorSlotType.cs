/// <summary>
/// Body slots that armor can occupy; None is the zero default.
/// </summary>
public enum ArmorSlotType
{
    None,
    Head,
    Torso,
    LeftArm,
    RightArm,
    LeftLeg,
    RightLeg
}
