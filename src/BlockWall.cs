/*
 * Spawns a wall prefab as soon as Start runs, then hides the wall if it overlaps a door. The
 * prefab is created before the coroutine's first yield, so it exists by the end of Start. One
 * frame later, a 2D ray is cast along +z from each edge, and the wall deactivates if any hit is an
 * active object on Layers.DoorCollision.
 */
using UnityEngine;

public class BlockWall : MonoBehaviour
{
    [SerializeField]
    private GameObject wallPrefab;
    [SerializeField]
    private GameObject[] edges;
	[SerializeField]
	private bool southWall;
	[SerializeField]
	private Vector3 spawnLocation;

	/// <summary>
	/// A south wall sits lower, at y 0.5 instead of 3.5; x is -9.5 for both.
	/// </summary>
	private Vector3 defaulSpawnLocation
	{
		get
		{
			if (southWall)
			{
				return new Vector3(-9.5f,0.5f, 0);
			}
				
			return new Vector3(-9.5f,3.5f, 0);
		}
	}
	
	private void Start()
    {
        StartCoroutine(spawnAndCheck());
    }
    
    private System.Collections.IEnumerator spawnAndCheck()
    {
        if (wallPrefab != null)
        {
			// Zero means unset; the default is written back into the serialized field itself.
			if (spawnLocation == Vector3.zero)
			{
				spawnLocation = defaulSpawnLocation;
			}
            GameObject child = UIUtils.InstantiatePrefab(wallPrefab, transform, spawnLocation);
            Utils.EnableRandomLayers(child.transform);
        }
        
        yield return null;
        
        //check for walls that can be hidden
        if (edges != null && edges.Length > 0)
        {
            foreach (GameObject g in edges)
            {
                RaycastHit2D[] raycsts = Physics2D.RaycastAll(g.transform.position, Vector3.forward);
                
                if (raycsts.Length > 0)
                {
                	foreach (RaycastHit2D r in raycsts)
                    {
	                    // There is no self-exclusion here, unlike the joint check. The break
	                    // leaves only this hit loop, so the remaining edges still cast, though
	                    // nothing reactivates the wall.
	                    if (r.collider != null && r.collider.gameObject.layer == Layers.DoorCollision && r.collider.gameObject.activeInHierarchy)
	                    {
	                        gameObject.SetActive(false);
	                        break;
	                    }
	                }//end for raycst
                }//end if null
            }//end for g
        }
    }
}
