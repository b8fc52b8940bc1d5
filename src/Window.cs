/*
 * Serializable window description that stores three asset IDs and resolves each asset lazily from
 * AssetFinder, the same way Theme does. It chooses the frame and rubble prefab for a Window.Type.
 * It also exposes the effects asset's colours, sprites and fish counts, with defaults when no
 * effects asset resolves.
 */
using System.Linq;
using UnityEngine;

[System.Serializable]
public class Window : ISerializable {

    [SerializeField] string windowAssetId;
    WindowAsset windowAsset;
    public WindowAsset WindowAsset {
        get {
            // Resolved only while nothing is cached and an ID is stored; a failed lookup is
            // retried on each access.
            if (this.windowAsset == null && !string.IsNullOrEmpty(windowAssetId)) {
                this.windowAsset = AssetFinder.AllWindows.Where(t => t.ID == this.windowAssetId).FirstOrDefault();
            }
            return this.windowAsset;
        }
        set {
            // The setter reads value.ID, so assigning null throws; all three asset setters share
            // this.
            this.windowAssetId = value.ID;
            this.windowAsset = value;
        }
    }

    [SerializeField] string effectsAssetId;
    WindowEffectsAsset effectsAsset;
    public WindowEffectsAsset EffectsAsset {
        get {
            if (this.effectsAsset == null && !string.IsNullOrEmpty(effectsAssetId)) {
                effectsAsset = AssetFinder.AllWindowEffects.Where(t => t.ID == this.effectsAssetId).FirstOrDefault();
            }
            return effectsAsset;
        }
        set {
            this.effectsAssetId = value.ID;
            this.effectsAsset = value;
        }
    }

    [SerializeField] string rubbleAssetId;
    RubbleTypeAsset rubbleAsset;
    public RubbleTypeAsset RubbleAsset {
        get {
            if (this.rubbleAsset == null && !string.IsNullOrEmpty(rubbleAssetId)) {
                rubbleAsset = AssetFinder.AllWindowRubble.Where(t => t.ID == this.rubbleAssetId).FirstOrDefault();
            }
            return rubbleAsset;
        }
        set {
            this.rubbleAssetId = value.ID;
            this.rubbleAsset = value;
        }
    }

    public enum Type { None, Small, Large, Multi }

    public GameObject GetWindowPrefab(Window.Type type) {
        if (this.WindowAsset != null) return this.WindowAsset.GetWindowPrefab(type);
        return null;
    }

    public GameObject GetRubblePrefab(Window.Type type) {
        if (this.RubbleAsset != null) {
            // Small windows take from PrefabsSmall, every other type from Prefabs.
            if(type == Type.Small) return Utils.GetRandom<GameObject>(this.RubbleAsset.PrefabsSmall);
            return Utils.GetRandom<GameObject>(this.RubbleAsset.Prefabs);
        }
        return null;
    }
    /// <summary>
    /// Reads the current mission's theme rather than anything on this window, so it needs
    /// GameState.CurrentMission to be set.
    /// </summary>
    public Vector3 WindowLocation { get { return GameState.CurrentMission.Theme.WindowLocation; } }
    /// <summary>
    /// Without an effects asset, colours default to white, sprite, material and prefabs to null,
    /// and fish counts to 0; WindowDisplay treats white as no overlay.
    /// </summary>
    public Color LightColor { get { return this.EffectsAsset != null ? EffectsAsset.LightColor : Color.white; } }
    public Color OverlayColor { get { return this.EffectsAsset != null ? EffectsAsset.OverlayColor : Color.white; } }
    public Sprite Background { get { return this.EffectsAsset != null ? EffectsAsset.Background : null; } }
    public Material Bubbles { get { return this.EffectsAsset != null ? EffectsAsset.Bubbles : null; } }
    public GameObject[] FishPrefabs { get { return this.EffectsAsset != null ? EffectsAsset.FishPrefabs : null; } }
    public int MinFish { get { return this.EffectsAsset != null ? EffectsAsset.MinFish : 0; } }
    public int MaxFish { get { return this.EffectsAsset != null ? EffectsAsset.MaxFish : 0; } }

    public void OnSerializing() { }
    public void OnDeserialized() { }
}
