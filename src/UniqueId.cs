using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// A stable id for an object placed in a room (spawn points, environment pieces, stations), so that its state
/// can be saved and found again. Set in the scene; when not set, made from the scene, the object's path and position,
/// which are the same each time the room is built.
/// </summary>
public class UniqueId : MonoBehaviour
{
	[SerializeField]
	private string id;

	public string ID
	{
		get
		{
			if (string.IsNullOrEmpty(id))
			{
				id = string.Format("{0}/{1}@{2:0.##},{3:0.##}", SceneManager.GetActiveScene().name, getPath(transform), transform.position.x, transform.position.y);
			}
			return id;
		}
	}

	private static string getPath(Transform t)
	{
		return t.parent == null ? t.name : getPath(t.parent) + "/" + t.name;
	}
}
