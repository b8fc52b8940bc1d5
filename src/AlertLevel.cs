/// <summary>
/// Alert levels, with underlying values rising from None to High.
/// </summary>
public enum AlertLevel
{
    None,
    Low,
    Medium,
    High
}
