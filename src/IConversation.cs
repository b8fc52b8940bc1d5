/// <summary>
/// Something that can be talked to: starts its dialog, at the given tag if any.
/// </summary>
public interface IConversation
{
	bool CanInteract { get; }
	void StartConversation(string id = null);
}
