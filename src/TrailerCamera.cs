/*
 * Plays a scripted camera path after SceneStartEvent, visiting each child of the object tagged
 * "Cutscene Points" in sibling order and raising TrailerExecuteEvent at each one. Update starts a
 * coroutine whenever the camera is started and idle. The coroutine holds isPlaying for its whole
 * run, so only one point plays at a time. After the last child, isPlaying stays true and the path
 * stops.
 */
using GameEvents;
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class TrailerCamera : MonoBehaviour {


    private Transform camPointParent;
    /// <summary>
    /// Looks up the child at the current index on every read, so it is valid only while index is
    /// below the child count.
    /// </summary>
    private TrailerCameraPoint currentPoint
    {
        get
        {
            return camPointParent.GetChild(index).GetComponent<TrailerCameraPoint>();
        }
    }

    private Camera cam;
    private int index;
    private bool isStarted;    
    private bool isPlaying;

    private void Awake()
    {
        cam = GetComponent<Camera>();

        GameObject c = GameObject.FindGameObjectWithTag("Cutscene Points");

        if (c != null) camPointParent = c.transform;
    }

    private void OnEnable()
    {
        Events.instance.AddListener<SceneStartEvent>(onSceneStart);
    }

    private void OnDisable()
    {
        Events.instance.RemoveListener<SceneStartEvent>(onSceneStart);
    }

    private void Update()
    {
        if (isStarted && !isPlaying) StartCoroutine(tweenToCameraPoint(currentPoint));
    }

    private void onSceneStart(SceneStartEvent e)
    {
        isStarted = true;
    }
    
    private IEnumerator tweenToCameraPoint(TrailerCameraPoint c)
    {
        if (!isPlaying && isStarted)
        {
            isPlaying = true;
            Debug.Log(string.Format("tween to {0} in {1}s and cam to {2} then wait {3}s", c.position, c.movementTime, c.orthographicSize, c.delay));
            // TransitionLength is the time until arrival; an initial delay of 1 s and a movement
            // time of 2 s give 3.
            Events.instance.Raise(new TrailerExecuteEvent()
            {
                Element = c,
                TransitionLength = c.initialDelayTime + c.movementTime
            });

            if(c.initialDelayTime > 0) yield return new WaitForSeconds(c.initialDelayTime);

            // A movement time of zero snaps position and zoom at once instead of tweening them.
            if(c.movementTime > 0)
            {
                Sequence tween = DOTween.Sequence();
                tween.Insert(0, transform.DOMove(getCamPosition(c.position), c.movementTime));
                tween.Insert(0, DOTween.To(() => this.cam.orthographicSize, x => this.cam.orthographicSize = x, c.orthographicSize, c.movementTime));
            } else
            {
                transform.position = getCamPosition(c.position);
                cam.orthographicSize = c.orthographicSize;
            }

            // Counted from the end of the initial delay. For a point with an initial delay of 1 s,
            // movement of 2 s and delay of 1.5 s, the event fires at 0, movement runs from 1 to 3
            // s, and the next point starts after 4.5 s.
            yield return new WaitForSeconds(c.delay + c.movementTime);

            index++;

            if (index < camPointParent.childCount) isPlaying = false;

        }
    }

    /// <summary>
    /// Only x and y follow the point; the camera keeps its own z.
    /// </summary>
    private Vector3 getCamPosition(Vector3 position)
    {
        return new Vector3(position.x, position.y, this.transform.position.z);
    }
}
