using UnityEngine;

/// <summary>
/// Holds references to a collider and a display; no logic runs here.
/// </summary>
public class TutorialDoorOpen : MonoBehaviour {
	[SerializeField]
	private BoxCollider2D coll;

	[SerializeField]
	private GameObject display;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
