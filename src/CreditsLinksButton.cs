/*
 * A credit row shows one track's name and credit, and receives that track through SetMusic.
 * Clicking the row raises a play-music event for the track. If that track is already the current
 * music, the click opens its link instead. A separate visit button opens the link directly.
 */
using UnityEngine;
using TMPro;

public class CreditsLinksButton : ButtonUI
{
	#region Private Fields

	[SerializeField] private TextMeshProUGUI displayTrack;

	[SerializeField] private TextMeshProUGUI displayArtist;

	[SerializeField] private ButtonUI visitButton;

	private MusicAsset music;

	#endregion

	#region Monobehaviour Messages

	protected override void Awake()
	{
		if (visitButton)
		{
			visitButton.OnClick = onClickVisit;
		}

		base.Awake();
	}

	#endregion

	#region Public Methods

	public void SetMusic(MusicAsset music)
	{
		this.music = music;

		if(displayTrack)
		{
			displayTrack.text = music.Name;
		}

		if(displayArtist)
		{
			displayArtist.text = music.Credit;
		}

		// The visit button is hidden whenever the link is null or empty, so it only appears for
		// tracks that have somewhere to go.
		if(visitButton)
		{
			visitButton.gameObject.SetActive(!string.IsNullOrEmpty(music.Link));
		}
	}

	#endregion

	#region Overrides

	protected override void onClick()
	{
		onClickPlay();
	}

	#endregion

	#region Event Handlers

	private void onClickVisit()
	{
		if(music != null && !string.IsNullOrEmpty(music.Link))
		{
			Application.OpenURL(music.Link);
		}
	}

	private void onClickPlay()
	{
		if(music != null)
		{
			// Clicking the track that is already playing opens its link rather than raising the
			// play event again.
			if(SoundManager.CurrentMusic == music)
			{
				onClickVisit();
				return;
			}

			GameEvents.PlayMusicEvent e = new GameEvents.PlayMusicEvent()
			{
				Music = music
			};

			// Nothing is raised when no track has been set.
			GameEvents.Events.instance.Raise(e);
		}
	}

	#endregion
}
