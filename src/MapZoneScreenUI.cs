/*
 * Lays out an objective's path of map areas as a horizontal row of nodes ending with a goal node,
 * then widens this RectTransform to fit the row.
 */
using UnityEngine;

public class MapZoneScreenUI : MonoBehaviour
{
	[SerializeField] RectTransform parent;
	[SerializeField] GameObject prefab;
	[SerializeField] GameObject goalPrefab;

	Objective objective;

	//---------------------------------------- CLASS METHODS ---------------------------------------- 
	public void SetObjective(Objective objective)
	{
		parent.ClearChildren();
		this.objective = objective;
		
		float width = parent.rect.width;
		int areaCount = objective.Path.Count;
		float padding = 0;
		float nodeSize = 100;
		float requiredWidth = areaCount * nodeSize;
		// Spacing is the smaller of the parent width and 100 per area, divided over all areas,
		// skipped ones included. For example, 5 areas in a 400-wide parent give 80 per step.
		float gridWidth = (Mathf.Min(width, requiredWidth)-padding*2) / ((areaCount * 1f));
		float pos = padding;
		foreach(var p in objective.Path) {
			if (shouldAdd(p)) {
				var node = UIUtils.InstantiatePrefab(prefab, parent);
				node.SendMessage("SetMapArea", p);
				node.GetComponent<RectTransform>().anchoredPosition = new Vector2(pos, 0);
				// pos advances only for added nodes, so the goal sits right after the last one and
				// pos becomes the new width.
				pos += gridWidth;
			}
		}

		if (goalPrefab) {
			var goal = UIUtils.InstantiatePrefab(goalPrefab, parent);
			goal.SendMessage("SetObjective", objective);
			goal.GetComponent<RectTransform>().anchoredPosition = new Vector2(pos, 0);
		}
		
		var rt = GetComponent<RectTransform>();
		rt.sizeDelta = new Vector2(pos, rt.sizeDelta.y);
	}

	bool shouldAdd(MapArea node) {
		// Only Enemy-start objectives drop the path's Start area.
		return objective.Asset.StartPoint != Objective.Start.Enemy || node.MapAreaType != MapAreaType.Start;
	}
}
