/// <summary>
/// The actions offered to the player in battle (the actions bar, ShowInteractionEvent, InteractionAsset.Type).
/// </summary>
public enum Interaction
{
	None,
	Attack,
	Use,
	Overwatch,
	Reload,
	Evac,
	PutOut
}
