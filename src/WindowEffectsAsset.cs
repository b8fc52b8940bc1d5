/*
 * Visual settings for window scenery, tagged with a mission type and map area: light and overlay
 * colours, background, bubble material, and fish prefabs with a count range.
 */
using UnityEngine;


public class WindowEffectsAsset : ScriptableObject {
    public MissionType MissionType;
    public MapAreaType MapAreaType;
    public Color LightColor;
    public Sprite Background;
    public Material Bubbles;
    public Color OverlayColor;
    public GameObject[] FishPrefabs;
    public int MinFish;
    public int MaxFish;

    public string ID { get { return this.name; } }

}
