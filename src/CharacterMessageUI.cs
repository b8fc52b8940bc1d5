using System.Collections;
using UnityEngine;
using TMPro;
using GameEvents;

/// <summary>
/// A message over a character (damage, heal, skill, dialog): shown for the message's time, rising or fading, then removed.
/// </summary>
public class CharacterMessageUI : MonoBehaviour
{
	[SerializeField] private TextMeshProUGUI text;
	[SerializeField] private CanvasGroup group;
	[SerializeField] private float riseDistance = 0.5f;

	public void ShowMessage(ShowMessageEvent message)
	{
		if (text == null)
		{
			text = GetComponentInChildren<TextMeshProUGUI>();
		}
		if (group == null)
		{
			group = GetComponent<CanvasGroup>();
		}
		if (text != null)
		{
			text.text = message.Message;
			text.color = message.Color;
		}
		StartCoroutine(play(message));
	}

	private IEnumerator play(ShowMessageEvent message)
	{
		Vector3 start = transform.localPosition;
		float duration = Mathf.Max(0.01f, message.Time);
		float elapsed = 0;
		while (elapsed < duration)
		{
			elapsed += Time.deltaTime;
			float t = Mathf.Clamp01(elapsed / duration);
			if (message.AnimationType == ShowMessageEvent.Animation.Rise)
			{
				transform.localPosition = start + Vector3.up * riseDistance * t;
			}
			if (group != null && message.AnimationType != ShowMessageEvent.Animation.None)
			{
				// hold, then fade out over the last third
				group.alpha = t < 0.66f ? 1f : Mathf.Lerp(1f, 0f, (t - 0.66f) / 0.34f);
			}
			yield return null;
		}
		if (message.OnComplete != null)
		{
			message.OnComplete();
		}
		Destroy(gameObject);
	}
}
