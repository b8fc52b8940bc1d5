/*
 * Fills an area with a random school of fish for a window. Awake merges the renderer bounds of the
 * bounding objects into one box and clears existing children. SetWindow clears the children again
 * and spawns 3 to 9 of the window's fish prefabs at random edge points, then sends the bounds to
 * each one.
 */
using UnityEngine;

public class FishSpawner : MonoBehaviour
{
    [SerializeField]
    GameObject[] boundingObjects;

    Bounds bounds;
    // Use this for initialization
    void Awake()
    {
        // Bounds start at zero, so the box is built here only if none was set before.
        if (boundingObjects != null && bounds.extents == Vector3.zero)
        {
            bool hasBounds = false;
            // Objects without a Renderer are skipped. The first renderer seeds the box, and later
            // ones enlarge it.
            foreach (var b in boundingObjects)
            {
                if (b == null) continue;
                var renderer = b.GetComponent<Renderer>();
                if (renderer != null)
                {
                    if (hasBounds)
                    {
                        bounds.Encapsulate(renderer.bounds);
                    }
                    else
                    {
                        bounds = renderer.bounds;
                        hasBounds = true;
                    }
                }
            }

            foreach (Transform child in transform)
            {
                Destroy(child.gameObject);
            }
        }
    }

    void Start()
    {
    }

    public void SetWindow(Window window)
    {
        foreach (Transform child in transform)
        {
            Destroy(child.gameObject);
        }
        // If no renderer was found, the bounds stay zero and no fish spawn.
        if (bounds.extents != Vector3.zero)
        {
            // The integer Random.Range excludes its maximum, so this gives 3 to 9 fish.
            int spawnCount = UnityEngine.Random.Range(3, 10);
            for (int i = 0; i < spawnCount; i++)
            {
                var go = UIUtils.InstantiatePrefab(window.FishPrefabs.GetRandom(), transform, Utils.GetRandomEdgePoint(bounds));
                // Each fish prefab needs a SetBounds receiver; with the default options,
                // SendMessage logs an error otherwise.
                go.SendMessage("SetBounds", bounds);
            }
        }
    }
}
