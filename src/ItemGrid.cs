using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// Base of the UI lists: fills a parent (usually a GridLayoutGroup) with items made from a prefab, clears it again, and sizes
// the scrolled content to the number of items.
public class ItemGrid : MonoBehaviour
{
	[SerializeField] protected GameObject gridItemPrefab;
	// The pool the grid item prefab is taken from (None: instantiated).
	[SerializeField] protected PoolManager.Object gridItemPool = PoolManager.Object.None;
	[SerializeField] protected Transform parent;
	// Shown by the subclasses when there is nothing to list.
	[SerializeField] protected GameObject empty;

	protected GridLayoutGroup grid;
	protected bool initialized;

	readonly Dictionary<GameObject, PoolManager.Object> pooled = new Dictionary<GameObject, PoolManager.Object>();

	protected virtual void Awake()
	{
		if (parent == null)
		{
			parent = transform;
		}
		grid = parent.GetComponent<GridLayoutGroup>();
		if (grid == null)
		{
			grid = GetComponentInChildren<GridLayoutGroup>();
		}
	}

	protected GameObject addToGrid()
	{
		return addToGrid(gridItemPrefab, gridItemPool);
	}

	protected GameObject addToGrid(GameObject prefab)
	{
		return addToGrid(prefab, prefab == gridItemPrefab ? gridItemPool : PoolManager.Object.None);
	}

	protected GameObject addToGrid(GameObject prefab, PoolManager.Object pool)
	{
		GameObject item;
		if (pool == PoolManager.Object.None)
		{
			item = UIUtils.InstantiatePrefab(prefab, parent);
		}
		else
		{
			item = PoolManager.Instantiate(prefab, pool, parent);
			pooled[item] = pool;
		}
		if (item != null)
		{
			item.transform.SetAsLastSibling();
			item.SetActive(true);
		}
		return item;
	}

	// Takes every item off the grid at once (so parent.childCount is right straight away): pooled items go back to their
	// pool, the others are destroyed; with remove, pooled items are destroyed too.
	protected virtual void clearGrid(bool remove = false)
	{
		if (parent == null)
		{
			return;
		}
		List<GameObject> items = new List<GameObject>();
		foreach (Transform child in parent)
		{
			if (child.gameObject != empty)
			{
				items.Add(child.gameObject);
			}
		}
		foreach (GameObject item in items)
		{
			item.transform.SetParent(null);
			if (!remove && pooled.TryGetValue(item, out PoolManager.Object pool))
			{
				PoolManager.GiveBack(item, pool);
			}
			else
			{
				item.SetActive(false);
				Destroy(item);
			}
			pooled.Remove(item);
		}
	}

	// Sizes the grid's content to hold count items (all the children when not given), so its ScrollRect scrolls over them.
	protected void setScrollSize(int count = -1)
	{
		if (count < 0)
		{
			count = parent.childCount;
		}
		RectTransform content = parent as RectTransform;
		if (grid == null || content == null)
		{
			return;
		}
		int columns = Mathf.Max(1, grid.constraintCount);
		int rows = Mathf.CeilToInt(count / (float)columns);
		float height = rows * grid.cellSize.y + Mathf.Max(0, rows - 1) * grid.spacing.y;
		content.sizeDelta = new Vector2(content.sizeDelta.x, height);
	}
}
