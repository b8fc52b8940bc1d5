using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

// A click animation: the object shrinks a little and springs back when pressed.
public class ButtonAnimation : MonoBehaviour, IPointerDownHandler
{
	const float pressedScale = 0.95f;
	const float duration = 0.08f;

	Vector3 restScale;

	void Awake()
	{
		restScale = transform.localScale;
	}

	void OnDisable()
	{
		DOTween.Kill(this);
		transform.localScale = restScale;
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		DOTween.Kill(this);
		transform.localScale = restScale;
		transform.DOScale(restScale.x * pressedScale, duration).SetLoops(2, LoopType.Yoyo).SetId(this);
	}
}
