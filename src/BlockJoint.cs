/*
 * Decides whether this joint piece stays visible, then decorates it with a spawned prefab. Start
 * launches one coroutine that waits a frame and casts a 2D ray along +z from each edge object. The
 * object stays active only if some hit is an active object on the configured layer that is neither
 * this object nor one of its children, and only if show is set. After a second frame, if the
 * object is still active, the prefab is spawned under it at the spawn location.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class BlockJoint : MonoBehaviour
{
    [SerializeField]
    [FormerlySerializedAs("wallPrefab")]
    private GameObject prefab;
    [SerializeField]
    private GameObject[] edges;
    [SerializeField]
    private Vector3 spawnLocation;
    [SerializeField]
    private SingleUnityLayer layer;
    [SerializeField]
    private bool show;
    [SerializeField]
    private bool showLog;
    
    /// <summary>
    /// A zero spawnLocation counts as unset and falls back to (-9.5, 3.5, 0), so the exact origin
    /// can never be chosen as the spawn point.
    /// </summary>
    private Vector3 SpawnLocation
    {
        get
        {
            if (spawnLocation == Vector3.zero)
            {
                return new Vector3(-9.5f, 3.5f, 0);
            }
            return spawnLocation;
        }
    }
    
	private void Start()
    {
        StartCoroutine(spawnAndCheck());
    }
    
    /// <summary>
    /// The first yield moves the raycasts one frame past Start. With no edges assigned, the
    /// visibility check is skipped and the object keeps its current active state.
    /// </summary>
    private System.Collections.IEnumerator spawnAndCheck()
    {
        //check for walls that can be hidden
        yield return null;
        
        if (edges != null && edges.Length > 0)
        {
            // This starts false, so the object is hidden unless a qualifying hit turns up. A
            // qualifying hit still hides it when show is false.
            bool hitWall = false;
            foreach (GameObject g in edges)
            {
                RaycastHit2D[] raycsts = Physics2D.RaycastAll(g.transform.position, Vector3.forward);
                
                foreach (RaycastHit2D r in raycsts)
                {
                    if (showLog && r.collider != null)
                    {
                        Debug.LogFormat(gameObject, "check {0} layer {1} visible {2} match {3}? {4}"
                            , r.collider.gameObject.name
                            , LayerMask.LayerToName(r.collider.gameObject.layer)
                            , r.collider.gameObject.activeInHierarchy
                            , LayerMask.LayerToName(layer.LayerIndex)
                            , r.collider.gameObject.layer == layer.LayerIndex);
                    }
                    if (r.collider != null && 
                        r.collider.gameObject != gameObject && 
                        !r.collider.transform.IsChildOf(transform) &&
                        r.collider.gameObject.layer == layer.LayerIndex &&
                        r.collider.gameObject.activeInHierarchy)
                    {
                        if (showLog)
                        {
                            Debug.LogFormat(gameObject, "make {1} visible hit {0}"
                                , LayerMask.LayerToName(r.collider.gameObject.layer)
                                , r.collider.gameObject.name);
                        }
                        hitWall = show;
                        // This leaves only the loop over hits. Later edges are still cast, but
                        // they can only set hitWall to show again and never reset it.
                        break;
                    }
                }//end for raycst
            }//end for g
            // Deactivating the GameObject makes Unity stop its coroutines, so a hidden joint never
            // reaches the prefab spawn below.
            gameObject.SetActive(hitWall);
        }
        
        yield return null;

        if (prefab != null && gameObject.activeInHierarchy)
        {
            GameObject child = UIUtils.InstantiatePrefab(prefab, transform, SpawnLocation);
            // The fresh child is passed to Utils.EnableRandomLayers before anything else touches
            // it.
            Utils.EnableRandomLayers(child.transform);
        }
    }
}
