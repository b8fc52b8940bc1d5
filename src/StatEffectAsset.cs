using UnityEngine;

/// <summary>
/// What raising a stat at level-up does: the stat and the bonus stats it brings.
/// </summary>
public class StatEffectAsset : ScriptableObject
{
}
