/*
 * Spawns each non-null manager prefab from its serialized list on Awake.
 */
using UnityEngine;

public class Loader : MonoBehaviour
{
	[SerializeField] private GameObject[] managers;

	private void Awake()
	{
		foreach (var manager in managers)
		{
			if (manager != null)
			{
				Instantiate(manager);
			}
		}
	}
}
