/*
 * Keeps the element selected by controller navigation visible in a ScrollRect by tweening its
 * normalized position with DOTween. Selections arrive from SelectedElementUpdatedEvent or from
 * Update polling the EventSystem while a controller is in use, and both call scrollTo only for
 * descendants of the content. scrollTo remembers the element and then scrolls to the top, the
 * bottom or a proportional position. IsScrolling stays true while a tween runs.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class ScrollableGrid : MonoBehaviour
{
	public bool IsScrolling = false;
	ScrollRect scroll;
	
	RectTransform content
	{
		get
		{
			return scroll.content;
		}
	}

	RectTransform viewport
	{
		get
		{
			return scroll.viewport;
		}
	}

	GameObject selected
	{
		get
		{
			return EventSystem.current.currentSelectedGameObject;
		}
	}
	GameObject _last;
	/// <summary>
	/// Setting a new element clears the cached position so it is re-read from that element.
	/// </summary>
	GameObject last
	{
		get
		{
			return _last;
		}
		set
		{
			_last = value;
			_currentPosition = null;
		}
	}

	/// <summary>
	/// Half the viewport height, or 150 while the viewport has no height; a viewport 400 high gives
	/// 200.
	/// </summary>
	float viewportBuffer
	{
		get
		{
			return !Utils.Approximately(viewport.rect.height, 0) ? viewport.rect.height / 2 : 150;
		}
	}

	float viewportBottomBuffer
	{
		get
		{
			return content.sizeDelta.y - viewportBuffer;
		}
	}

	bool shouldScroll
	{
		get
		{
			return content.sizeDelta.y > viewport.sizeDelta.y;
		}
	}

	float? _currentPosition;
	float currentPosition
	{
		get
		{
			if (!_currentPosition.HasValue && last != null)
			{
				_currentPosition = Mathf.Abs(last.GetComponent<RectTransform>().anchoredPosition.y);
			}

			if (_currentPosition.HasValue)
			{
				return _currentPosition.Value;
			}
			else
			{
				return 0;
			}
		}
	}

	/// <summary>
	/// Element depth as a fraction of content height; Lerp(0, 1, x) clamps it to the range 0 to 1
	/// before it is flipped into a normalized position.
	/// </summary>
	float progress
	{
		get
		{
			return Mathf.Abs(last.GetComponent<RectTransform>().anchoredPosition.y) / content.sizeDelta.y;
		}
	}

	#region Unity Event Functions
	void Awake()
	{
		scroll = GetComponent<ScrollRect>();
	}

	void OnEnable()
	{
		GameEvents.Events.instance.AddListener<GameEvents.SelectedElementUpdatedEvent>(onSelectedElementUpdated);
	}

	void OnDisable()
	{
		GameEvents.Events.instance.RemoveListener<GameEvents.SelectedElementUpdatedEvent>(onSelectedElementUpdated);
	}

	void Update()
	{
		if (InputConsolidated.IsControllerInUse && content != null)
		{
			// Scrolls again only when the selection moves to a different height, so siblings in
			// the same row are skipped.
			if (selected != null && selected.transform.IsChildOf(content))
			{
				if (last == null || (last != selected && !Utils.Approximately(last.transform.position.y, selected.transform.position.y)))
				{
					scrollTo(selected);
				}
			}
		}
	}
	#endregion

	#region Game Event Handlers
	void onSelectedElementUpdated(GameEvents.SelectedElementUpdatedEvent e)
	{
		if (e.SelectedElement != null && content != null && e.SelectedElement.transform.IsChildOf(content.transform))
		{
			scrollTo(e.SelectedElement);
		}
	}
	#endregion

	#region Private Functions
	/// <summary>
	/// With content 1000 high and a viewport 400 high: an element at depth 100 tweens to the top
	/// unless the content is already there, one at 850 tweens to the bottom, and one at 500 tweens
	/// to 0.5 in 0.15 seconds.
	/// </summary>
	void scrollTo(GameObject element)
	{
		if (!shouldScroll)
		{
			return;
		}
		last = element;
		if (currentPosition > viewportBuffer || !Utils.Approximately(content.anchoredPosition.y, 0))
		{
			IsScrolling = true;
			if (currentPosition < viewportBuffer)
			{
				scroll.DONormalizedPos(new Vector2(1f, 1f), 0.25f).OnComplete(() => IsScrolling = false);
			}
			else
			{
				if (currentPosition >= viewportBottomBuffer)
				{
					scroll.DONormalizedPos(new Vector2(1f, 0f), 0.25f).OnComplete(() => IsScrolling = false);
				}
				else
				{
					scroll.DONormalizedPos(new Vector2(1f, 1f - Mathf.Lerp(0f, 1f, progress)), 0.15f).OnComplete(() => IsScrolling = false);
				}
			}
		}
	}
	#endregion
}
