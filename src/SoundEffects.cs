/*
 * Maps each Type value to the clip field of the same name on this asset. GetClip returns null for
 * None or any value without a case, so callers must allow for a missing clip.
 */
using UnityEngine;

public class SoundEffects : ScriptableObject
{
	public enum Type
	{
		None,
		ButtonClickError,
		SubExplode,
		LevelUpAdd,
		LevelUpRemove,
		TextCrawl,
		SubRepair,
		EntityClick
	}

	/// <summary>
	/// An unassigned clip field also makes GetClip return null.
	/// </summary>
	public AudioClip ButtonClickError;
	public AudioClip SubExplode;
	public AudioClip LevelUpAdd;
	public AudioClip LevelUpRemove;
	public AudioClip TextCrawl;
	public AudioClip SubRepair;
	public AudioClip EntityClick;

	public AudioClip GetClip(Type type)
	{
		switch (type)
		{
			case Type.ButtonClickError:
				return ButtonClickError;
			case Type.SubExplode:
				return SubExplode;
			case Type.LevelUpAdd:
				return LevelUpAdd;
			case Type.LevelUpRemove:
				return LevelUpRemove;
			case Type.TextCrawl:
				return TextCrawl;
			case Type.SubRepair:
				return SubRepair;
			case Type.EntityClick:
				return EntityClick;
			default:
				return null;
		}
	}
}
