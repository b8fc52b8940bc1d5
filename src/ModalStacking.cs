using UnityEngine;

// Keeps a modal (alert, confirm) drawn above its sibling UI while it is showing.
public class ModalStacking : MonoBehaviour
{
	void OnEnable()
	{
		moveToTop();
	}

	void LateUpdate()
	{
		moveToTop();
	}

	void moveToTop()
	{
		Transform parent = transform.parent;
		if (parent != null && transform.GetSiblingIndex() != parent.childCount - 1)
		{
			transform.SetAsLastSibling();
		}
	}
}
