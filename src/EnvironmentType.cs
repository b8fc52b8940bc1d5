/// <summary>
/// Kinds of interactive environment object; None is the zero default.
/// </summary>
public enum EnvironmentType
{
    None,
    Cover,
    Light,
    Door,
    DoorSide,
    Window,
    Terminal,
    Charge,
    FloorTrigger,
    Exploding,
    Pipe,
    Loot,
    Clutter
}
