/*
 * Once, in Awake, creates each non-null modal prefab under the serialized parent, or under this
 * canvas when none is set.
 */
using UnityEngine;
using DG.Tweening;
using Rewired;

[RequireComponent(typeof(Canvas))]
public class UILoader : MonoBehaviour
{
    [SerializeField]
    private Transform parent = null;

    [SerializeField]
    private GameObject[] modals = null;

    void Awake()
    {
        if (parent == null) parent = transform;

        foreach (GameObject g in modals)
            if (g != null)
                UIUtils.InstantiatePrefab(g, parent);
    }
}
