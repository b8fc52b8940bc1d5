using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public static class InputUtility
{
	// true when a UI element under the point would take the click
	public static bool PointIsOverUI(Vector3 position)
	{
		if (EventSystem.current == null)
		{
			return false;
		}

		var pointer = new PointerEventData(EventSystem.current) { position = position };
		var results = new List<RaycastResult>();
		EventSystem.current.RaycastAll(pointer, results);
		return results.Count > 0;
	}
}
