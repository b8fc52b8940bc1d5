/// <summary>
/// Functions a chip can provide; None is the zero default.
/// </summary>
public enum ChipFunctionality
{
    None,
    Stealth,
    Map
}
