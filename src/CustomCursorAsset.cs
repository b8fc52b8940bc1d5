using UnityEngine;

// A mouse cursor of the game (UI/Cursors/): the hardware cursor texture with its hot spot and the sprite drawn in the arena.
public class CustomCursorAsset : ScriptableObject
{
	public enum CursorType
	{
		Default,
		Interact,
		InteractPressed,
		InteractDisabled,
		Attack,
		Talk,
		TalkDisabled,
		NotWalkable
	}

	public CursorType Type;
	public Sprite Sprite;
	public Texture2D Icon;
	public Vector2 HotSpot;
}
