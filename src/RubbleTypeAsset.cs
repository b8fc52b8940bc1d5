/*
 * Full-size and small rubble prefab lists for one rubble type, identified by the asset name.
 */
using UnityEngine;

public class RubbleTypeAsset : ScriptableObject {
    public RubbleType RubbleType;
    public GameObject[] Prefabs;
    public GameObject[] PrefabsSmall;

    public string ID { get { return this.name; } }
}
