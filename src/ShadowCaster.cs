/*
 * Tags an object as a shadow caster with a height and base scale, and compares casters by
 * reference while hashing them by Unity instance ID.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShadowCaster : MonoBehaviour
{
    public float Height = 1f;

    public float ScaleBase = 1f;
}

/// <summary>
/// Compares ShadowCasters by object identity.
/// </summary>
public struct ShadowCasterComparer : IEqualityComparer<ShadowCaster>
{
    public bool Equals(ShadowCaster x, ShadowCaster y)
    {
        return x == y;
    }
    public int GetHashCode(ShadowCaster obj)
    {
        return obj.GetInstanceID();
    }
}
