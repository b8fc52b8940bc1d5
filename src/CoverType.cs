/// <summary>
/// Cover strengths, with values rising from None to Heavy.
/// </summary>
public enum CoverType
{
    None,
    Light,
    Medium,
    Heavy
}
