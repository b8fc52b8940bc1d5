/*
 * One trailer camera stop: its timings, its target zoom and its own world position.
 */
using UnityEngine;

public class TrailerCameraPoint : MonoBehaviour {

    public float initialDelayTime;
    public float movementTime;
    public float delay;
    public float orthographicSize;
    public Vector3 position
    {
        get
        {
            return transform.position;
        }
    }
}
