/// <summary>
/// An entity drawn from body parts (portrait and board sprite layers).
/// </summary>
public interface IPortrait
{
}
