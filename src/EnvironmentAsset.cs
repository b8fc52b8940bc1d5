/*
 * ScriptableObject data for one environment object: its lighting, stats, dialog, cover type, state
 * sprites, explosion settings and sounds. EnvironmentDetails copies these stats and finds the
 * asset again by ID after loading.
 */
using UnityEngine;

public class EnvironmentAsset : ScriptableObject
{
    public string Name;
    public string ElementID;
    public Sprite LightMap;
    public Color LightColor;
    public float LightHeight;
    public bool AffectSprites;
    public bool AffectGround;
    public bool CastShadows;
    public Stats Stats;
    public Sprite Avatar;
    public TextAsset Dialog;
    public CoverType Type;
    public Sprite[] States;
    public GameObject ExplosionPrefab;
    public int ExplosionMultiplier;
    public AudioClip DamageClip;
    public AudioClip DestroyClip;
    public AudioClip OpenClip;
    public GameObject Particles;

    /// <summary>
    /// The ID is the asset's object name, so renaming the asset changes what saved assetId values
    /// match.
    /// </summary>
    public string ID
    {
        get
        {
            return name;
        }
    }
}
