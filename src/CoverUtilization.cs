/// <summary>
/// How a position uses cover, ordered None, Flanked, Half, Full.
/// </summary>
public enum CoverUtilization
{
    None,
    Flanked,
    Half,
    Full
}
