/*
 * Keeps the zoomed minimap on screen and stores the unzoomed one, sending it in ShowMapEvent when
 * the map is expanded or clicked.
 */
using GameEvents;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MapUI : MonoBehaviour, IPointerClickHandler
{
	[SerializeField] Transform mapParent;
	Texture expandedMinimap;

	private void OnEnable()
	{
		Events.instance.AddListener<MinimapReadyEvent>(onMinimapReady);
		Events.instance.AddListener<ExpandMapEvent>(onExpandMap);
	}

	private void OnDisable()
	{
		Events.instance.RemoveListener<MinimapReadyEvent>(onMinimapReady);
		Events.instance.RemoveListener<ExpandMapEvent>(onExpandMap);
	}

	void onMinimapReady(MinimapReadyEvent e)
	{
		if (e.IsZoomed)
		{
			mapParent.GetComponent<RawImage>().texture = e.Minimap;
		}
		else
		{
			// Until an unzoomed texture arrives, expand requests send a null Minimap.
			expandedMinimap = e.Minimap;
		}
	}

	void onExpandMap(ExpandMapEvent e)
	{
		Events.instance.Raise(new ShowMapEvent() { Minimap = expandedMinimap });
	}

	// Detect when Click on the Map 
	public void OnPointerClick(PointerEventData e)
	{
		// A click opens the full map the same way the Toggle Map key does, through ShowMapEvent.
		Events.instance.Raise(new ShowMapEvent() { Minimap = expandedMinimap });
	}
}
