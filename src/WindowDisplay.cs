/*
 * Scene component that shows one Window. SetWindow tints child lights, applies the bubble
 * material, background sprite and rubble, and leaves the bubbles stopped. While enabled, it
 * listens for WindowAnimateEvent; when the event names the window it shows, it hands that window
 * to the fish spawner and starts the bubbles. SetWindowType has to be called before SetWindow,
 * because the rubble prefab is chosen from the stored type.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class WindowDisplay : MonoBehaviour {

    [SerializeField] SpriteRenderer frame;
    [SerializeField] SpriteRenderer background;
    [SerializeField] FishSpawner fishSpawner;
    [SerializeField] ParticleSystem bubbles;
    [SerializeField] Transform parent;
    GameObject rubble;

    Window window;
    Window.Type type;


    void Awake() { }

    void OnEnable() { GameEvents.Events.instance.AddListener<GameEvents.WindowAnimateEvent>(onAnimateWindow); }

    void OnDisable() { GameEvents.Events.instance.RemoveListener<GameEvents.WindowAnimateEvent>(onAnimateWindow); }

    private void onAnimateWindow(GameEvents.WindowAnimateEvent e) {
        // Reference comparison against the shown window; events for other windows are ignored.
        if (e.Window == window) {
            if (fishSpawner != null) fishSpawner.SetWindow(e.Window);
            if (bubbles != null) bubbles.Play();
        }
    }

    void Start() {       
    }

    public void SetWindowType(Window.Type type) {
        this.type = type;
    }
    public void SetWindow(Window window) {
        this.window = window;

        foreach (var l in this.GetComponentsInChildren<LightSource>()) {
            l.Color = window.LightColor;
        }

        if (bubbles != null) {
            var ps = bubbles.gameObject.GetComponent<ParticleSystemRenderer>();
            if (ps != null && window.Bubbles != null) {
                ps.material = window.Bubbles;
                this.setOverlayColor(ps, window.OverlayColor);
            }
            else Debug.Log("can't find particle renderer");
            // Bubbles stay stopped until the animate event arrives.
            bubbles.Stop();
        }
        if (background != null && window.Background != null) {
            background.sprite = window.Background;
        }
        // Destroys rubble from an earlier SetWindow call so repeated calls do not stack instances.
        if (this.rubble != null) Destroy(this.rubble);

        var prefab = window.GetRubblePrefab(type);
        if (parent != null && prefab != null) {
            this.rubble = UIUtils.InstantiatePrefab(prefab, this.parent);
            foreach(var r in rubble.GetComponentsInChildren<Renderer>()) {
                this.setOverlayColor(r, window.OverlayColor);
            }
        }
    }

    private void setOverlayColor(Renderer renderer, Color overlay) {
        // Pure white and pure black are treated as no overlay and leave the renderer unchanged.
        // Other colours are written to the Overlay shader property through a property block, which
        // affects this renderer only and not the shared material.
        if (!overlay.Equals(Color.white) && !overlay.Equals(Color.black)) {
            var props = new MaterialPropertyBlock();
            renderer.GetPropertyBlock(props);
            props.SetColor("Overlay", overlay);
            renderer.SetPropertyBlock(props);
        }
    }
}
