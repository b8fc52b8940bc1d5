/// <summary>
/// Empty marker interface; InteractionAsset implements it alongside IDisplay.
/// </summary>
public interface ILocalized
{
}
