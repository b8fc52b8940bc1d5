/*
 * Fires a group of projectile paths, one spawned from a prefab under each child transform, with
 * their starts staggered 0.1s apart. The path list is built lazily and rebuilt whenever it is
 * empty. SetEntity and SetEquipment pass their argument on to every path.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ProjectilePathGroup : MonoBehaviour, IProjectile
{
    [SerializeField] GameObject pathPrefab;

    List<GameObject> pathGameObjects;

    List<IProjectile> _paths;
    List<IProjectile> paths
    {
        get
        {
            // A group with no children yields an empty list, so the child scan repeats on every
            // access.
            if (_paths == null || _paths.Count == 0)
            {
                pathGameObjects = new List<GameObject>();
                _paths = new List<IProjectile>();
                foreach (Transform child in transform)
                {
                    addPath(child);
                }
            }
            return _paths;
        }
    }
    

    void Awake()
    {
    }

    public IEnumerator Fire(Vector3 target, float duration)
    {
        for(int i=0; i<paths.Count; i++)
        {
            pathGameObjects[i].SetActive(true);
            // Only the last path is awaited, so Fire ends when the final path's firing ends.
            if (i+1 == paths.Count)
            {
                yield return StartCoroutine(paths[i].Fire(target, duration));
            }
            else
            {
                // left to right staggered firing
                StartCoroutine(paths[i].Fire(target, duration));
                yield return new WaitForSeconds(.1f);
            }
        }
    }

    public void SetEntity(IEntity entity)
    {
        foreach (IProjectile path in paths)
        {
            path.SetEntity(entity);
        }
    }

    public void SetEquipment(IEquipment equipment)
    {    
        foreach (IProjectile path in paths)
        {
            path.SetEquipment(equipment);
        }
    }

    void addPath(Transform parent)
    {
        GameObject go = UIUtils.InstantiatePrefab(pathPrefab, parent, Vector3.zero);
        pathGameObjects.Add(go);
        _paths.Add(go.GetComponent<IProjectile>());
        // Spawned paths stay hidden until Fire activates them; pathGameObjects and _paths share
        // the same index.
        go.gameObject.SetActive(false);
    }
}
