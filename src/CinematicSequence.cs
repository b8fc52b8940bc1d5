/*
 * Plays a scripted sequence of waypoints once a scene-start event arrives, but only if this object
 * has no Collider2D. Waypoints come from the serialized array when it is non-empty, and otherwise
 * from this object's children in order. Each waypoint's tag picks an action: walk raises a player
 * move event, pan raises a camera focus event, pause waits pauseTime, and an untagged object with
 * an IInteractable is interacted with and then paused on. A coroutine checks every 0.1 seconds and
 * advances when the tracked point reaches the waypoint. Fog and the UI are hidden while the
 * sequence runs.
 */
using UnityEngine;
using System.Collections;

#pragma warning disable CS0649
public class CinematicSequence : MonoBehaviour 
{
	[SerializeField] private float pauseTime = 1.5f;
	[SerializeField] private GameObject[] waypoints;
	[SerializeField] private bool disableFog;

	private const string walkTag = "CinematicWalk";
	private const string panTag = "CinematicPan";
	private const string pauseTag = "CinematicPause";

	private Collider2D coll;
	private GameObject cam;
	private FogOfWar fow;
	private UIManager ui;

	private int waypointIndex;
	private bool moving;

	/// <summary>
	/// For pan waypoints the camera position, with z flattened to 0, is compared against the
	/// waypoint; for every other tag the current player's position is used.
	/// </summary>
	private Vector3 target
	{
		get
		{
			if (waypoint.tag == panTag) return new Vector3(cam.transform.position.x, cam.transform.position.y, 0);
			return ArenaManager.CurrentPlayer.Position;
		}
	}

	/// <summary>
	/// The -1 for pause waypoints can never be met by a distance, so those waypoints advance only
	/// through pauseWaypoint.
	/// </summary>
	private float targetDistance
	{
		get
		{
			if (waypoint.tag == panTag) return 0.1f;
			if (waypoint.tag == pauseTag) return -1f;
			return 0.05f;
		}
	}

	private GameObject waypoint
	{
		get
		{
			if (waypoints.Length > 0) return waypoints[waypointIndex];
			if (transform.childCount > 0) return transform.GetChild(waypointIndex).gameObject;
			return null;
		}
	}

	private int waypointCount
	{
		get
		{
			if (waypoints.Length > 0) return waypoints.Length;
			if (transform.childCount > 0) return transform.childCount;
			return 0;
		}
	}

	private void Start()
	{
		coll = GetComponent<Collider2D>();
		cam = Camera.main.gameObject;
		fow = cam.GetComponent<FogOfWar>();
		ui = FindObjectOfType<UIManager>();
	}

	private void OnEnable()
	{
		GameEvents.Events.instance.AddListener<GameEvents.SceneStartEvent>(onSceneStart);
	}

	private void OnDisable()
	{
		GameEvents.Events.instance.RemoveListener<GameEvents.SceneStartEvent>(onSceneStart);
	}

	private void onSceneStart(GameEvents.SceneStartEvent e)
	{
		if (coll == null) StartCoroutine(moveToPoints());
	}

	private void startCinematic()
	{
		if (disableFog && fow != null) fow.enabled = false;
		if (ui != null) ui.gameObject.SetActive(false);
	}

	private void endCinematic()
	{
		if (disableFog && fow != null) fow.enabled = true;
		if (ui != null) ui.gameObject.SetActive(true);
	}

	/// <summary>
	/// Starts after a 2 second delay. The first nextWaypoint issues the action for index 0, and the
	/// loop exits once advanceWaypoint has pushed the index past the last waypoint.
	/// </summary>
	private IEnumerator moveToPoints()
	{
		yield return new WaitForSeconds(2f);

		startCinematic();

		nextWaypoint();

		while (waypointIndex < waypointCount)
		{
			if (Vector3.Distance(target, waypoint.transform.position) <= targetDistance)
			{
				advanceWaypoint();
			}

			yield return new WaitForSeconds(0.1f);
		}

		endCinematic();
	}

	private IEnumerator pauseWaypoint()
	{
		yield return new WaitForSeconds(pauseTime);
		advanceWaypoint();
	}

	private void advanceWaypoint()
	{
		waypointIndex++;
		nextWaypoint();
	}

	private void nextWaypoint()
	{
		if (waypointIndex < waypointCount)
		{
			if (waypoint.tag == walkTag)
			{
				GameEvents.Events.instance.Raise(new GameEvents.MoveToLocationEvent()
				{
					Character = ArenaManager.CurrentPlayer,
					Location = waypoint.transform.position
				});
			} else if (waypoint.tag == panTag)
			{
				GameEvents.Events.instance.Raise(new GameEvents.FocusOnEvent()
				{
					Location = waypoint.transform.position,
					PanTime = 2f
				});
			} else if (waypoint.tag == pauseTag)
			{
				StartCoroutine(pauseWaypoint());
			} else
			{
				var interactable = waypoint.GetComponent<IInteractable>();

				if (interactable != null)
				{
					interactable.Interact(null);
					StartCoroutine(pauseWaypoint());
				}
				else
				{
					Debug.LogWarning("No action to take");
				}
			}
		}
	}
}
