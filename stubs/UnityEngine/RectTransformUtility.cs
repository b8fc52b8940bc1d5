// Stand-in for Unity's RectTransformUtility (UnityEngine).
namespace UnityEngine
{
	public static class RectTransformUtility
	{
		/// <summary>Screen point to the rect's local space; with no camera the screen is the canvas' world space (overlay canvas).</summary>
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			Vector3 world = cam == null ? (Vector3)screenPoint : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z - cam.transform.position.z));
			localPoint = rect.InverseTransformPoint(world);
			return true;
		}
	}
}
