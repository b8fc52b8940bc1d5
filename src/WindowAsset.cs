/*
 * Sprites and prefabs for one window frame style, identified by the asset name.
 */
using UnityEngine;

public class WindowAsset : ScriptableObject {
    public GameObject WindowLargePrefab;
    public GameObject WindowSmallPrefab;
    public GameObject WindowComboPrefab;
    public Sprite ClearFrame;
    public Sprite ReflectionFrame;
    public Sprite ClosedFrame;

    public string ID { get { return this.name; } }

    /// <summary>
    /// Small and Large map to their own prefabs; None, Multi and any other value use the combo
    /// prefab.
    /// </summary>
    public GameObject GetWindowPrefab(Window.Type type) {
        switch (type) {
            case Window.Type.Small: return WindowSmallPrefab;
            case Window.Type.Large: return WindowLargePrefab;
            default: return WindowComboPrefab;
        }
    }

}
