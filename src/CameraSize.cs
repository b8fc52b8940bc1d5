using UnityEngine;

// Keeps the orthographic camera pixel perfect: whole screen pixels per art pixel, for the current screen height.
[RequireComponent(typeof(Camera))]
public class CameraSize : MonoBehaviour
{
	[SerializeField]
	private float pixelsPerUnit = 32f;
	[SerializeField]
	private float referenceHeight = 360f;

	private Camera cam;
	private int sizedForHeight;

	public float CurrentCameraMultiplier
	{
		get { return Mathf.Max(1, Mathf.Floor(Screen.height / referenceHeight)); }
	}

	private void Awake()
	{
		cam = GetComponent<Camera>();
		updateSize();
	}

	private void Update()
	{
		if (Screen.height != sizedForHeight)
		{
			updateSize();
		}
	}

	private void updateSize()
	{
		sizedForHeight = Screen.height;
		if (cam != null && cam.orthographic)
		{
			cam.orthographicSize = Screen.height / (2f * pixelsPerUnit * CurrentCameraMultiplier);
		}
	}
}
