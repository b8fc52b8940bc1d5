/*
 * Runs in the editor as well as in play mode. Whenever this transform moves, it clears every child
 * of parent and places one prefab instance at each corner-visible node that BoardUtility reports
 * for the current position against the obstruction layers.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CornerTest : MonoBehaviour
{
	[SerializeField] private GameObject prefab;
	[SerializeField] private Transform parent;

	private Vector3? currentLocation;

	private void Start()
	{

	}
	
	private void Update()
	{
		if (currentLocation == null || currentLocation.Value != transform.position)
		{
			currentLocation = transform.position;
			this.checkLocationForCorners();
		}
	}

	private void checkLocationForCorners()
	{
		// Going in reverse keeps the remaining child indices valid while DestroyImmediate removes
		// children.
		for (var i = this.parent.childCount - 1; i >= 0; i--)
		{
			var child = this.parent.GetChild(i);

			if (child.gameObject != null)
			{
				DestroyImmediate(child.gameObject);
			}
		}

		var positions = BoardUtility.GetCornerVisibleNodes(this.transform.position, Layers.GetObstructionLayers());

		Debug.LogFormat("checkLocationForCorners got {0} results", positions.Length);

		foreach (var position in positions)
		{
			var inst = UIUtils.InstantiatePrefab(this.prefab, this.parent);
			inst.transform.position = position;
		}
	}
}
