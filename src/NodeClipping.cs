/*
 * Ties a map node's visibility to fog clipping. It announces itself with FogToggleClippingEvent at
 * Start and again on destroy, and the fog then drives IsClipped. The setter reports the first
 * reveal and later re-hides through node events, hides the sprite for unshown or locked nodes, and
 * refreshes the minimap blip and child lights, which are also refreshed whenever a node is
 * activated.
 */
using FogSystem;
using GameEvents;
using UnityEngine;


public class NodeClipping : MonoBehaviour, IFogClipped
{
    [SerializeField] private SpriteRenderer sr = null;
    [SerializeField] private SpriteRenderer mapBlip = null;
    /// <summary>
    /// False leaves the sprite enabled regardless of clipping.
    /// </summary>
    [SerializeField] private bool hideSprite = true;

    private IActivateable node;
    /// <summary>
    /// Starting clipped makes the first unclip count as the node becoming visible.
    /// </summary>
    private bool clipped = true;
    private bool isDestroyed = false;
    private LightSource[] lights;
    private bool hasBeenSeen = false;

    private void Awake()
    {
        node = GetComponent<IActivateable>();

        // auto detect sprite
        if (sr == null) sr = GetComponent<SpriteRenderer>();
        // or detect mapBlip
        if (mapBlip == null)
        {
            var trans = Utils.FindTransform(transform, "blip");
            if (trans) mapBlip = trans.gameObject.GetComponent<SpriteRenderer>();
        }
        lights = GetComponentsInChildren<LightSource>();
    }

    private void Start()
    {
        Events.instance.Raise(new FogToggleClippingEvent() { Clipped = this });
    }

    private void OnEnable()
    {
        Events.instance.AddListener<NodeActivatedEvent>(onActivated);
    }

    private void OnDisable()
    {
        Events.instance.RemoveListener<NodeActivatedEvent>(onActivated);
    }

    private void OnDestroy()
    {
        Events.instance.Raise(new FogToggleClippingEvent() { Clipped = this });
        // Later IsClipped writes are ignored once this is set.
        isDestroyed = true;
    }

    private void onActivated(NodeActivatedEvent e)
    {
        updateMapBlipState();
    }

    public Vector3 Center => transform.position;
    public bool IsClipped
    {
        get => clipped;
        set
        {
            if (isDestroyed) return;
            // this is visible this clip call
            if (clipped && !value && !hasBeenSeen)
            {
                hasBeenSeen = true;
                Events.instance.Raise(new NodeVisibleEvent() { Node = this.node });
            }
            else if (!clipped && value && hasBeenSeen)
            {

                // node has been rehidden after being visible
                Events.instance.Raise(new NodeHiddenEvent() { Node = this.node });
            }
            clipped = value;
            // The sprite follows clipping only when the scenario does not show nodes on the map or
            // the node is locked; otherwise it stays as it is.
            if ((GameState.CurrentMission != null && !GameState.CurrentMission.Scenario.MapShowNodes) || node.IsLock)
            {
                if (hideSprite && sr)
                {
                    sr.enabled = !clipped;
                }
            }
            updateMapBlipState();
        }
    }

    private void updateMapBlipState()
    {

        try
        {
            // map
            if (mapBlip)
            {
                // A visible node shows its blip until its state changes; a clipped blip on the
                // minimap layer stays shown only if the node was seen before and is unchanged, and
                // on other layers it just follows clipping.
                if (!clipped && node != null)
                {
                    mapBlip.gameObject.SetActive(!node.IsStateChanged);
                }
                else if (mapBlip.gameObject.layer == Layers.MinimapBlip)
                {
                    if (clipped && node != null)
                    {
                        mapBlip.gameObject.SetActive(!node.IsStateChanged && hasBeenSeen);
                    }
                    else
                    {
                        mapBlip.gameObject.SetActive(!clipped);
                    }
                }
                else
                {
                    mapBlip.gameObject.SetActive(!clipped);
                }
            }

            if (lights != null && node != null)
            {
                // battle scene lights
                foreach (var light in lights)
                {
                    // Lights are on only while the node is visible and its state unchanged.
                    light.gameObject.SetActive((node != null && !node.IsStateChanged) && !clipped);
                }
            }
        }
        catch (System.NullReferenceException e)
        {
            // Logs which references were missing instead of letting the exception escape.
            Debug.LogErrorFormat("ERROR in NodeClipping node {0} blip {1} blip go {2} and message: {3}",
                 node != null,
                mapBlip != null,
                mapBlip != null ? mapBlip.gameObject != null : false,
                 e.Message);
        }
    }
}
