/*
 * Trailer intro driven by four camera points. The first spawns a city overlay at a set location,
 * the second fades or removes it and animates the window, and the last two start attacks between
 * demo players and enemies. The window to animate is captured from WindowConfigEvent, which this
 * component listens for while enabled. Blood spawns only on the first damage event after the
 * window zoom, because the handler unsubscribes itself.
 */
using System.Collections;
using UnityEngine;
using System.Linq;

public class TrailerIntro : DemoManager
{
    [SerializeField]
    private TrailerCameraPoint cityZoomPoint;
    [SerializeField]
    private TrailerCameraPoint cityWindowPoint;
    [SerializeField]
    private TrailerCameraPoint battleOnePoint;
    [SerializeField]
    private TrailerCameraPoint battleTwoPoint;

    [SerializeField]
    private GameObject cityPrefab;
    [SerializeField]
    private Transform cityLocation;

    [SerializeField]
    private GameObject bloodPrefab;
    [SerializeField]
    private Transform bloodLocation;

    /// <summary>
    /// Overlay created at cityZoomPoint; its Animator, if it has one, is kept so windowZoom can
    /// fade it instead of destroying it.
    /// </summary>
    private GameObject windowOverlay;
    /// <summary>
    /// Last window reported by WindowConfigEvent; while it is null, no window animation is
    /// requested.
    /// </summary>
    private Window window;
    private Animator windowOverlayAnim;

    /// <summary>
    /// Adds the window listener on top of the base listeners; OnDisable removes it the same way.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        GameEvents.Events.instance.AddListener<GameEvents.WindowConfigEvent>(onCreateWindow);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        GameEvents.Events.instance.RemoveListener<GameEvents.WindowConfigEvent>(onCreateWindow);
    }

    private void onCreateWindow(GameEvents.WindowConfigEvent e)
    {
        window = e.Window;
    }

    protected override void initialSetup()
    {
        foreach (var player in demoPlayers)
        {
            GameEvents.Events.instance.Raise(new GameEvents.FaceDirectionEvent() { Character = player, Target = demoEnemies.First() });
            GameEvents.Events.instance.Raise(new GameEvents.CoverChangeEvent() { Character = player, InCover = true, Target = demoEnemies.First() });
        }
        foreach (var enemy in demoEnemies)
        {
            GameEvents.Events.instance.Raise(new GameEvents.FaceDirectionEvent() { Character = enemy, Target = demoPlayers.First() });
            GameEvents.Events.instance.Raise(new GameEvents.CoverChangeEvent() { Character = enemy, InCover = true, Target = demoPlayers.First() });
        }
    }

    protected override void onTrailerExecute(GameEvents.TrailerExecuteEvent e)
    {
        if (e.Element == cityZoomPoint)
        {
            // Without a prefab no overlay exists, and windowZoom later finds both overlay fields
            // null.
            if (cityPrefab != null)
            {
                windowOverlay = Instantiate(cityPrefab);
                windowOverlay.transform.position = cityLocation.position;
                windowOverlayAnim = windowOverlay.GetComponent<Animator>();
            }
        }
        else if (e.Element == cityWindowPoint)
        {
            StartCoroutine(windowZoom(e.TransitionLength));
        }
        else if (e.Element == battleOnePoint)
        {
            StartCoroutine(attack(2.0f, demoEnemies[1], demoPlayers[0]));
        }
        else if (e.Element == battleTwoPoint)
        {
            StartCoroutine(attack(2.0f, demoPlayers[1], demoEnemies[2]));
            StartCoroutine(attack(3.5f, demoPlayers[2], demoEnemies[3]));
        }
    }

    /// <summary>
    /// Subscribed only in windowZoom; one splatter is placed at bloodLocation rather than at the
    /// damaged character, and the handler then removes itself.
    /// </summary>
    private void onDamage(GameEvents.DamageEvent e)
    {
        if (bloodPrefab != null)
        {
            var bloodObject = Instantiate(bloodPrefab);
            bloodObject.transform.position = bloodLocation.position;
            // DontRequireReceiver means a prefab with no SetType receiver raises no error.
            bloodObject.SendMessage("SetType", BloodDrops.Type.Splatter, SendMessageOptions.DontRequireReceiver);
        }

        GameEvents.Events.instance.RemoveListener<GameEvents.DamageEvent>(onDamage);
    }

    /// <summary>
    /// With an Animator, the overlay is faded through its Fade bool and left in the scene; without
    /// one, it is destroyed at once.
    /// </summary>
    private IEnumerator windowZoom(float delay)
    {
        if (windowOverlayAnim != null)
        {
            windowOverlayAnim.SetBool("Fade", true);
        }
        else
        {
            Destroy(windowOverlay);
        }

        if (window != null)
        {
            GameEvents.Events.instance.Raise(new GameEvents.WindowAnimateEvent() { Window = window });
        }

        yield return new WaitForSeconds(delay);

        // Listening starts only after the transition delay, so damage events raised earlier spawn
        // no blood.
        GameEvents.Events.instance.AddListener<GameEvents.DamageEvent>(onDamage);
        StartCoroutine(attack(0f, demoPlayers[0], demoEnemies[0]));
    }
}
