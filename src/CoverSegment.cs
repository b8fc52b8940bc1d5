/*
 * Shows one cover marker as an icon plus a segment sprite. Highlight picks a target alpha, and
 * each frame both sprites fade toward it.
 */
using UnityEngine;


public class CoverSegment : MonoBehaviour
{
	[SerializeField] SpriteRenderer icon;
	[SerializeField] SpriteRenderer segment;

	const float fadeDuration = 0.25f;
	private float targetFade;
	private float elapsed;

	public void Highlight(bool fadeIn)
	{
		targetFade = fadeIn ? 0.75f : 0.15f;
		elapsed = 0.0f;
	}

	private void Update()
	{
		elapsed += Time.deltaTime;
		// t reaches 1 after 0.25 seconds, so Lerp lands on the target; before that it moves the
		// current alpha part way, for example t is 0.4 at 0.1 s.
		float t = elapsed / fadeDuration;
		icon.color = new Color(icon.color.r, icon.color.g, icon.color.b, Mathf.Lerp(icon.color.a, targetFade, t));
		segment.color = new Color(icon.color.r, icon.color.g, icon.color.b, Mathf.Lerp(icon.color.a, targetFade, t));
	}

	OverlayGridSystem.CoverIconStyle IconStyle => OverlayGridSystem.CoverIconStyle.AlwaysOn;

	public void SetCover(Cover cover)
	{
		if (icon)
		{
			icon.gameObject.SetActive(!cover.ShouldHide);
		}
		if (segment)
		{
			segment.gameObject.SetActive(!cover.ShouldHide);
		}

		if (!cover.ShouldHide)
		{
			if (icon)
			{
				icon.sprite = cover.Icon;
				// Places the icon half a unit along the cover direction, so a direction of length
				// 1 puts it 0.5 units out.
				icon.transform.localPosition = cover.Direction * 0.5f;
				icon.color = cover.Color;
			}
			if (segment)
			{
				segment.sprite = cover.Segment;
				segment.color = cover.Color;
			}
		}
	}
}
