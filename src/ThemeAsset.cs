/*
 * Designer-editable theme data: light colour, element sets, material swaps, window frames and
 * their placement, and a turret flag; its ID is the asset name.
 */
using UnityEngine;

public class ThemeAsset : ScriptableObject {
    public string Name;
    public bool AssignRandom;
    public Color LightColor;
    public RoomElementsAsset[] Elements;
    public Sprite SpriteSheet;
    public MaterialSwap[] MaterialSwaps;
    public WindowAsset[] Frames;
    public Vector3 WindowLocation;
    public bool NoTurrets;

    public string ID { get { return this.name; } }

}
