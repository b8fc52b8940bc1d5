/*
 * When the mouse is released over this object, raises a demo target-selection event carrying it,
 * unless the pointer is over UI.
 */
using UnityEngine;

public class DemoTarget : UnityEngine.MonoBehaviour 
{
	private void Awake()
	{
	}

	private void OnEnable()
	{
	}

	private void OnDisable()
	{
	}

	private void Start()
	{
	}

	private void OnMouseUp()
	{
		if (!InputUtility.PointIsOverUI(Input.mousePosition))
		{
			GameEvents.Events.instance.Raise(new GameEvents.DemoSelectTargetEvent() { Target = gameObject });
		}
	}
}
