using UnityEngine;

// The UI effect prefabs (UI/Effects/PrefabEffects), looked up by type.
public class PrefabEffects : ScriptableObject
{
	public enum Type
	{
		None,
		Controller
	}

	public static PrefabEffects instance
	{
		get { return AssetFinder.PrefabEffects; }
	}

	// The outline shown around the button selected with a controller.
	public GameObject Controller;

	public GameObject GetPrefab(Type type)
	{
		switch (type)
		{
			case Type.Controller:
				return Controller;
			default:
				return null;
		}
	}
}
