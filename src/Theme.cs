/*
 * Serializable reference to a ThemeAsset that stores only its ID and re-finds the asset in
 * AssetFinder.AllThemes on first access after loading. New picks a random theme marked
 * AssignRandom when none is given. If the theme has window frames, it also builds a Window with a
 * random frame, the effects for no mission or area, and random rubble.
 */
using System;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class Theme : ISerializable {
    [SerializeField] string themeId;
    ThemeAsset asset;
    [SerializeField] public Window Window;
    public static Theme New() { return Theme.New(Utils.GetRandom(AssetFinder.AllThemes.Where(t => t.AssignRandom))); }
    public static Theme New(ThemeAsset asset) {
        if (asset == null) {
            asset = Utils.GetRandom(AssetFinder.AllThemes.Where(t => t.AssignRandom));
        }
        Theme theme = new Theme { Asset = asset };
        if (theme.Asset.Frames != null && theme.Asset.Frames.Length > 0) {
            theme.Window = new Window { WindowAsset = Utils.GetRandom(theme.Asset.Frames), EffectsAsset = MissionUtils.GetWindowEffect(MissionType.None, MapAreaType.None), RubbleAsset = Utils.GetRandom(AssetFinder.AllWindowRubble) };
        }
        return theme;
    }

    public ThemeAsset Asset {
        get {
            // Lookup happens only while nothing is cached and an ID exists; a failed lookup
            // returns null and is retried on the next access.
            if (asset == null && !String.IsNullOrEmpty(themeId)) {
                asset = AssetFinder.AllThemes.Where(t => t.ID == themeId).FirstOrDefault();
            }
            return asset;
        }
        set {
            // Null is ignored, so assigning null keeps the previous theme.
            if (value != null) {
                themeId = value.ID;
                asset = value;
            }
        }
    }

    public Vector3 WindowLocation { get { return Asset.WindowLocation; } }

    /// <summary>
    /// Falls back to an empty array when no asset resolves; WindowLocation and Elements need a
    /// resolvable asset.
    /// </summary>
    public MaterialSwap[] MaterialSwaps { get { return Asset != null ? Asset.MaterialSwaps : new MaterialSwap[0]; } }


    public RoomElementsAsset[] Elements { get { return Asset.Elements; } }

    public void OnSerializing() { }
    public void OnDeserialized() { }
}

[Serializable]
public class MaterialSwap {
    public Material Original;
    public Material Replacement;
}
