/*
 * Bar display that sizes a fill rectangle to Current as a share of Max. It waits one frame before
 * resizing, then writes the number to the optional label.
 */
using System.Collections;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SliderUI : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI display;
	[SerializeField]
	private RectTransform fill;
	private Image sliderImg;
	private float maxValue;
	private RectTransform parentRT;

	private float maxWidth
	{
		get
		{
			if (parentRT == null)
			{
				parentRT = fill.parent.gameObject.GetComponent<RectTransform>();
			}
			// Usable width is the parent's width less the fill's x inset, taken on both sides.
			return parentRT.rect.width - fill.anchoredPosition.x * 2f;
		}
	}

	public Color Color
	{
		set
		{
			if ((bool)sliderImg)
			{
				sliderImg.color = value;
			}
		}
	}

	public float Max
	{
		set
		{
			maxValue = value;
		}
	}

	public float Current
	{
		set
		{
			// Max must be set first; while Max is zero or below, setting Current does nothing.
			if (maxValue > 0f)
			{
				updateFillSize(value);
			}
		}
	}

	private void Awake()
	{
		if ((bool)fill)
		{
			sliderImg = fill.gameObject.GetComponent<Image>();
		}
	}

	private void updateFillSize(float value)
	{
		StartCoroutine(delayUpdate(value));
	}

	private IEnumerator delayUpdate(float value)
	{
		yield return null;
		// Example: value 30 with max 120 and width 200 gives 50. Values above max clamp to the
		// full width, and negative values clamp to 0.
		float x = Mathf.Clamp(value / maxValue * maxWidth, 0f, maxWidth);
		fill.sizeDelta = new Vector2(x, fill.sizeDelta.y);
		if (display != null)
		{
			display.SetText(value.ToString());
		}
	}
}
