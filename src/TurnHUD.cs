/*
 * Plays on-screen cinematic messages and new-enemy intros in response to cinematic events,
 * choosing an entrance animation for each message and tweening with DOTween. Each finished or
 * killed tween resets the text position and calls hideAll. hideAll also runs on hide, on tactical
 * completion and before every new message.
 */
using DG.Tweening;
using GameEvents;
using System.Linq;
using TMPro;
using UnityEngine;

public class TurnHUD : MonoBehaviour
{
	[SerializeField] RectTransform cinematic;
	[SerializeField] RectTransform intro;
	[SerializeField] TextMeshProUGUI missionGoalDisplay;

	private Vector2 origSlide;
	private Vector2 origShake;
	private TextMeshProUGUI cinematicText;
	private bool exitImmediateActive = false;

	private void Awake()
	{
		cinematicText = cinematic.GetComponent<TextMeshProUGUI>();
		hideAll();
	}

	private void OnEnable()
	{
		Events.instance.AddListener<TacticalCompletedEvent>(onTacticalCompletedEvent);
		Events.instance.AddListener<CinematicShowMessageEvent>(onCinematicShow);
		Events.instance.AddListener<CinematicHideMessageEvent>(onCinematicHide);
	}

	private void Start()
	{
		cinematic.gameObject.SetActive(true);
		// Both rest positions are captured here, after the text is activated, and each animation
		// returns to them.
		origSlide = cinematic.anchoredPosition;
		origShake = cinematic.anchoredPosition;
		hideAll();
	}

	private void OnDisable()
	{
		Events.instance.RemoveListener<TacticalCompletedEvent>(onTacticalCompletedEvent);
		Events.instance.RemoveListener<CinematicShowMessageEvent>(onCinematicShow);
		Events.instance.RemoveListener<CinematicHideMessageEvent>(onCinematicHide);
	}

	private void onCinematicShow(CinematicShowMessageEvent e)
	{
		// An enemy-sighted cinematic with targets shows the intro for the first target; everything
		// else goes through the text banner.
		if (e.Cinematic.CinematicType == Cinematic.Type.NewEnemySighted && e.Cinematic.Targets.Count > 0)
		{
			showIntro(e.Cinematic.Targets.First());
		}
		else
		{
			showCinematic(e.Cinematic.Message, e.Cinematic.CinematicAnimation, e.Cinematic.TextColor);
		}
	}

	private void onCinematicHide(CinematicHideMessageEvent e)
	{
		hideAll();
	}

	private void showIntro(IEntity target)
	{
		hideAll();
		intro.gameObject.SetActive(true);
		if (target != null)
		{
			intro.gameObject.SendMessage("SetCharacter", target);
		}
	}

	private void showCinematic(string message, Cinematic.Animation animation, Color textColor)
	{
		hideAll();
		if (!string.IsNullOrEmpty(message))
		{
			cinematic.gameObject.SetActive(true);
			cinematicText.color = textColor;
			cinematicText.text = message;
			switch (animation)
			{
				case Cinematic.Animation.None:
					cinematic.anchoredPosition = origShake;
					// Without an animation, the text stays for 2.5 seconds; the check skips the
					// hide if the object was destroyed in the meantime.
					DOVirtual.DelayedCall(2.5f, () =>
					{
						if (cinematic)
						{
							cinematic.gameObject.SetActive(false);
						}
					});
					break;
				case Cinematic.Animation.Shake:
					shakeEntrance(cinematic);
					break;
				case Cinematic.Animation.Slide:
					animateEntrance(cinematic);
					break;
				case Cinematic.Animation.Persist:
					persistEntrance(cinematic, message, textColor);
					break;
				case Cinematic.Animation.Hold:
					// Hold keeps the text up until a hide event or the next message.
					cinematic.anchoredPosition = origShake;
					break;
			}
		}
	}

	private void onTacticalCompletedEvent(TacticalCompletedEvent e)
	{
		hideAll();
	}

	private void shakeEntrance(RectTransform rt)
	{
		// Shakes for 2 seconds with strength 25 and 10 vibrations; the kill callback also restores
		// the position when the tween is stopped early.
		cinematic.DOShakeAnchorPos(2, 25, 10, 90, false).OnComplete(() =>
		{
			rt.anchoredPosition = origShake;
			hideAll();
		}
		).OnKill(() =>
		{
			rt.anchoredPosition = origShake;
			hideAll();
		}
		);
	}

	private void animateEntrance(RectTransform rt)
	{
		// Outside battle no slide runs, so the text stays where it is until hidden.
		if (BattleManager.InBattle)
		{
			// Timeline: start 1200 to the right, slide in over 0.5 s, hold 1 s, nudge 20 right in
			// 0.05 s, then leave to 1200 left in 0.5 s, 2.05 s in all.
			rt.anchoredPosition = origSlide + new Vector2(1200, 0);
			Sequence s = DOTween.Sequence();
			s.Append(rt.DOAnchorPos(origSlide, 0.5f, false));
			s.AppendInterval(1.0f);
			s.Append(rt.DOAnchorPos(origSlide + new Vector2(20, 0), 0.05f, false));
			s.Append(rt.DOAnchorPos(origSlide + new Vector2(-1200, 0), 0.5f, false));
			s.OnComplete(() => {
				rt.anchoredPosition = origSlide;
				hideAll();
			}).OnKill(() =>
			{
				rt.anchoredPosition = origSlide;
				hideAll();
			});
		}
	}

	/// <summary>
	/// After 2 seconds the text shrinks to a quarter of its size over 0.4 s. Its message and colour
	/// then move into the mission goal display.
	/// </summary>
	private void persistEntrance(RectTransform rt, string message, Color textColor)
	{
        Sequence s = DOTween.Sequence();
        s.AppendInterval(2.0f);
        s.Append(rt.DOScale(new Vector3(0.25f, 0.25f, 0.25f), 0.4f));
		s.OnComplete(() =>
		{
			if (missionGoalDisplay)
			{
				missionGoalDisplay.gameObject.SetActive(true);
				missionGoalDisplay.text = message;
				missionGoalDisplay.color = textColor;
			}	
			rt.localScale = new Vector3(1.0f, 1.0f, 0.0f);
			hideAll();
		});
        s.Play();
    }

	private void hideAll()
	{
		if (missionGoalDisplay)
		{
			missionGoalDisplay.gameObject.SetActive(true);
		}

		if (cinematic)
		{
			cinematic.gameObject.SetActive(false);
		}
		if (intro)
		{
			intro.gameObject.SetActive(false);
		}
	}
}
