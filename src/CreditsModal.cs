/*
 * A modal with two panels, credits and music, where the tab buttons show one at a time. It opens
 * on a ShowCreditsEvent and always starts on the credits panel. The close button hides it, and the
 * event listener is held only while the component is enabled.
 */
using UnityEngine;

using GameEvents;

public class CreditsModal : Modal
{
	#region Private Fields
	
	[SerializeField] private ButtonUI closeButton;

	[SerializeField] private ButtonUI musicButton;

	[SerializeField] private ButtonUI creditsButton;

	[SerializeField] private GameObject credits;

	[SerializeField] private GameObject music;
	
	#endregion

	protected override void Awake()
	{
		base.Awake();
		
		if (closeButton)
		{
			closeButton.OnClick = onClickClose;
		}

		if(creditsButton)
		{
			creditsButton.OnClick = showCredits;
		}

		if(musicButton)
		{
			musicButton.OnClick = showMusic;
		}
	}

    protected override void OnEnable()
	{
		// The listener is registered only while enabled, so a disabled modal ignores
		// ShowCreditsEvent. OnDisable removes the same handler.
		Events.instance.AddListener<ShowCreditsEvent>(onShowCredits);

		base.OnEnable();
	}

	protected override void OnDisable()
	{
		Events.instance.RemoveListener<ShowCreditsEvent>(onShowCredits);

		base.OnDisable();
	}

	private void onShowCredits(ShowCreditsEvent e)
	{
		// The credits panel is forced on, so a modal that was last left on the music tab still
		// reopens on credits.
		modalVisible = true;

		showCredits();
	}

	private void onClickClose()
	{
		modalVisible = false;
	}

	private void showCredits()
	{
		if(music)
		{
			music.SetActive(false);
		}

		if(credits)
		{
			credits.SetActive(true);
		}
	}

	private void showMusic()
	{
		if(music)
		{
			music.SetActive(true);
		}

		if(credits)
		{
			credits.SetActive(false);
		}
	}
}
