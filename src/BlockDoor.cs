/*
 * Spawns an optional prefab under this object with random layers enabled. One frame later, it
 * hides itself if any edge marker's raycast hits an active collider on the door-collision layer.
 */
using I2.Loc;
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;

public class BlockDoor : MonoBehaviour
{
    [FormerlySerializedAs("wallPrefab")]
    [SerializeField]
    private GameObject prefab;

    [SerializeField]
    private GameObject[] edges;

    [SerializeField]
    private Vector3 spawnLocation;

    private void Start()
    {
        StartCoroutine(spawnAndCheck());

    }

    private IEnumerator spawnAndCheck()
    {
        if (prefab != null)
        {
            var go = UIUtils.InstantiatePrefab(prefab, transform, spawnLocation);
            Utils.EnableRandomLayers(go.transform);
        }

        // Waiting one frame lets the spawned prefab and other scene objects settle before the
        // raycasts run.
        yield return null;
        if (edges != null && edges.Length > 0)
        {
            foreach (var e in edges)
            {
                // Every hit at each edge's position is checked, not just the first.
                RaycastHit2D[] hits = Physics2D.RaycastAll(e.transform.position, Vector3.forward);
                if (hits.Length > 0)
                {
                    foreach (RaycastHit2D hit in hits)
                    {
                        if (hit.collider != null && hit.collider.gameObject.layer == Layers.DoorCollision &&
                            hit.collider.gameObject.activeInHierarchy)
                        {

                            gameObject.SetActive(false);
                            // The break leaves only the inner loop, so the remaining edges are
                            // still cast even though the object is already inactive.
                            break;
                        }
                    }
                }

            }
        }
    }
}
