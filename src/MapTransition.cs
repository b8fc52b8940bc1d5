/*
 * Zooms and pans the map RectTransform between world, zone and area views in response to
 * TransitionMapEvent, tweening pivot, anchored position and scale together. The static View
 * records the level reached, so a request for the world or zone level that is already current
 * finishes at once. isTransitioning drops any event that arrives mid-tween. Disabling the
 * component resets View to World.
 */
using DG.Tweening;
using GameEvents;
using UnityEngine;

public class MapTransition : MonoBehaviour
{
	public enum ViewLevel {
		None,
		World,
		Zone,
		Area
	}

	/// <summary>
	/// Static, so every instance reads and writes the same level.
	/// </summary>
	public static ViewLevel View = ViewLevel.World;

	[SerializeField] RectTransform map;

	Vector3 mapStartPosition;
	bool isTransitioning;

	void Awake() {
		if (map) {
			// The starting anchor is kept as the pan target for the zone and world views.
			mapStartPosition = map.anchoredPosition;
		}
	}

	void OnEnable()
	{
		Events.instance.AddListener<TransitionMapEvent>(onTransitionMap);
	}

	void OnDisable()
	{
		Events.instance.RemoveListener<TransitionMapEvent>(onTransitionMap);
		View = ViewLevel.World;
	}

	void onTransitionMap(TransitionMapEvent e) {
		if (!isTransitioning && map) {
			// The fields present pick the target: zone and area, zone only, or neither for the
			// world view.
			if (e.Zone != null && e.MapArea != null) {
				transitionMap(e.Zone, e.MapArea, e.OnComplete);
			}
			else if (e.Zone != null) {
				transitionMap(e.Zone, e.OnComplete);
			}
			else {
				transitionMap(e.OnComplete);
			}
		}
	}

	void transitionMap(Zone zone, MapArea mapArea, TweenCallback onComplete = null)
	{
		View = ViewLevel.Area;
		// The area zoom always runs, even when View is already Area. It scales to 10 with the
		// anchor at zero over one second.
		transitionMap(getAreaPivot(zone, mapArea), new Vector3(10, 10, 0), Vector3.zero, 1f, onComplete);
	}

	void transitionMap(Zone zone, TweenCallback onComplete = null)
	{
		if(View != ViewLevel.Zone) {
			View = ViewLevel.Zone;
			transitionMap(getZonePivot(zone), new Vector3(5, 5, 0), mapStartPosition, 0.5f, onComplete);
		}
		else
		{
			if(onComplete != null) onComplete();
		}
	}

	void transitionMap(TweenCallback onComplete = null)
	{
		if(View != ViewLevel.World) {
			View = ViewLevel.World;
			transitionMap(new Vector2(0.5f, 0.5f), new Vector3(1, 1, 0), mapStartPosition, 0.5f, onComplete);
		}
		else
		{
			if(onComplete != null) onComplete();
		}
	}

	void transitionMap(Vector2 pivot, Vector3 scale, Vector3 anchor, float duration, TweenCallback onComplete = null) {
		isTransitioning = true;
		transitionPivot(pivot, duration);
		map.DOAnchorPos(anchor, duration);
		// Completion of the scale tween marks the end of the transition; the pivot and anchor
		// tweens share its duration.
		map.DOScale(scale, duration).OnComplete(() => {
			isTransitioning = false;
			if(onComplete != null) onComplete();
		});
	}

	Vector2 getAreaPivot(Zone zone, MapArea area) {
		// The pivot is normalised: flag position plus 100 per grid step, divided by the map size.
		// For example, flag (200, 300) with grid (2, 1) on a 1000×800 map gives (0.4, 0.5).
		return new Vector2(
			(zone.FlagPosition.x + (area.GridLocation.x * 100)) / map.rect.width,
			(zone.FlagPosition.y + (area.GridLocation.y * 100)) / map.rect.height
		);
	}

	Vector2 getZonePivot(Zone zone) {
		return new Vector2(
			(zone.FlagPosition.x) / map.rect.width,
			(zone.FlagPosition.y) / map.rect.height
		);
	}

	void transitionPivot(Vector2 final, float duration) {
		DOTween.To(() => map.pivot, x => map.pivot = x, final, duration);
	}
}
