/*
 * Shows a pulsing save indicator when a save starts. A SaveStartEvent starts a coroutine that
 * shows the parent and starts an endless scale tween, then after two seconds hides it and stops
 * the tween. SaveEndEvent only clears the visibility flag. The listeners exist only while the
 * component is enabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class SaveIconUI : MonoBehaviour
{
	[SerializeField]
	private GameObject parent = null;

	[SerializeField]
	private Image icon = null;

	private const float displayTime = 2;

	private bool isVisible = false;

	private void OnEnable()
	{
		GameEvents.Events.instance.AddListener<GameEvents.SaveStartEvent>(onSaveStart);
		GameEvents.Events.instance.AddListener<GameEvents.SaveEndEvent>(onSaveEnd);
	}
	private void OnDisable()
	{
		GameEvents.Events.instance.RemoveListener<GameEvents.SaveStartEvent>(onSaveStart);
		GameEvents.Events.instance.RemoveListener<GameEvents.SaveEndEvent>(onSaveEnd);
	}

	// Use this for initialization
	void Start()
	{
		// Applies the starting hidden state and resets the icon to unit scale.
		setVisibility();
	}

	private void onSaveStart(GameEvents.SaveStartEvent e)
	{
		StartCoroutine(showSaveState());
	}

	private void onSaveEnd(GameEvents.SaveEndEvent e)
	{
		isVisible = false;
	}

	private IEnumerator showSaveState()
	{
		isVisible = true;
		setVisibility();
		yield return new WaitForSeconds(displayTime);
		isVisible = false;
		setVisibility();
	}

	private void setVisibility()
	{
		if (parent)
		{
			parent.SetActive(isVisible);
		}
		if(icon)
		{
			if(isVisible)
			{
				// Scales the icon to 1.1 over 0.25 s and back, forever. The id lets Kill find the
				// tween.
				icon.transform.DOScale(1.1f, 0.25f).SetLoops(-1, LoopType.Yoyo).SetId(this);
			}
			else
			{
				// Killing the tween without completing it can leave the icon mid-pulse, hence the
				// scale reset.
				DOTween.Kill(this, false);
				icon.transform.localScale = new Vector3(1, 1, 1);
			}
		}
	}
}
