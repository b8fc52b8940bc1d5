/*
 * A component whose Update runs each frame with an empty body.
 */
using UnityEngine;

public class AchievementsTest : MonoBehaviour {

	void Update () {
	}
}
