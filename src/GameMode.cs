// The difficulty chosen for a campaign; None until the player picks one.
public enum GameMode
{
	None,
	Easy,
	Normal,
	Explore
}
