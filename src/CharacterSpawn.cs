/*
 * Acts as a spawn point that reports its own position, a character asset gated by a tag, and an id
 * taken from a UniqueId component on the same object. SpawnAsset returns the asset when spawnTag
 * is empty or GameState already holds that tag, and null otherwise.
 */
using UnityEngine;

public class CharacterSpawn : MonoBehaviour, ISpawnPoint
{
    [SerializeField]
    private CharacterAsset asset;
    [SerializeField]
    private string spawnTag;
    [SerializeField]
    private string activateTag;

    private UniqueId uid;

    /// <summary>
    /// uid is looked up only here, so ID returns an empty string before Awake or when no UniqueId
    /// is attached.
    /// </summary>
    private void Awake()
    {
        uid = GetComponent<UniqueId>();
    }

    public string SpawnTag
    {
        set
        {
            spawnTag = value;
        }
    }

    public Vector3 GetSpawnPoint()
    {
        return transform.position;
    }

    public ScriptableObject SpawnAsset
    {
        get
        {
            if (string.IsNullOrEmpty(spawnTag) || GameState.instance.HasTag(spawnTag))
            {
                return asset;
            }
            return null;
        }
    }

    public string ID
    {
        get
        {
            if (uid != null)
            {
                return uid.ID;
            }
            return "";
        }
    }

    public string ActivateTag
    {
        get
        {
            return activateTag;
        }
        set
        {
            activateTag = value;
        }
    }
}
