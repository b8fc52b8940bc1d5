/// <summary>
/// Possible outcomes of an attack; None is the zero default value.
/// </summary>
public enum AttackResult
{
    None,
    Hit,
    Critical,
    Dodge,
    Miss
}
