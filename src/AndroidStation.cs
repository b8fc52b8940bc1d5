/*
 * Plays a power-down when a dialog adds the configured tag. While enabled it listens for
 * AddDialogTagEvent, and a matching tag sets the shutdown flag, which plays the optional clip and
 * sets the animator's "shutdown" bool.
 */
using FullSerializer;
using UnityEngine;

public class AndroidStation : MonoBehaviour
{
    [SerializeField]
    private string powerDownTag;

    [SerializeField]
    private AudioClip clip;

    private bool _shutdown;
    private bool shutdown
    {
        get
        {
            return _shutdown;
        }
        set
        {
            _shutdown = value;
            // Without an Animator the flag is still stored, but no sound or animation happens.
            if (anim != null)
            {
                // The clip plays only when switching to shut down, never when the flag is cleared.
                if (clip != null && value)
                {
                    SoundManager.PlayClip(clip);
                }
                anim.SetBool("shutdown", value);
            }
        }
    }

    private Animator anim;
    private UniqueId id;

    // Use this for initialization
    void Awake()
    {
        id = GetComponent<UniqueId>();
        anim = GetComponent<Animator>();
    }

    void OnEnable()
    {
        GameEvents.Events.instance.AddListener<GameEvents.AddDialogTagEvent>(onAddDialogTag);
    }

    void OnDisable()
    {
        GameEvents.Events.instance.RemoveListener<GameEvents.AddDialogTagEvent>(onAddDialogTag);
    }

    void Start()
    {
    }

    private void onAddDialogTag(GameEvents.AddDialogTagEvent e)
    {
        if (e.Tag == powerDownTag)
        {
            shutdown = true;
        }
    }
}
