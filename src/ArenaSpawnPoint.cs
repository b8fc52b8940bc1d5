/*
 * Marks a spawn position in the arena and takes part in fog clipping through IFogClipped. The same
 * FogToggleClippingEvent is raised on Start and again on OnDestroy, so the fog system is told
 * about the point when it appears and when it goes away. IsClipped is plain state that other code
 * sets.
 */
using UnityEngine;
using FogSystem;

public class ArenaSpawnPoint : MonoBehaviour, IFogClipped
{

    public Vector3 Location
    {
        get
        {
            return transform.position;
        }
    }

    private bool isClipped;

    void Awake()
    {

    }

    void Start()
    {
        GameEvents.Events.instance.Raise(new GameEvents.FogToggleClippingEvent()
        {
            Clipped = this
        });
    }

    void OnDestroy()
    {
        GameEvents.Events.instance.Raise(new GameEvents.FogToggleClippingEvent()
        {
            Clipped = this
        });
    }

    #region IFogClipped implementation

    /// <summary>
    /// 'new' hides Component.tag, so the interface member returns the game object's tag.
    /// </summary>
    public new string tag
    {
        get
        {
            return gameObject.tag;
        }
    }

    public Vector3 Center
    {
        get
        {
            return gameObject.transform.position;
        }
    }

    public bool IsClipped
    {
        get
        {
            return isClipped;
        }
        set
        {
            isClipped = value;
        }
    }

    #endregion
}
