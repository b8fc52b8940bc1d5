/*
 * Plays the intro splash. After a short delay it scales the logo in with shakes that grow and then
 * settle, fades the company name in, plays two sound clips, fades both images out and then sets
 * GameManager's StartComplete. Any click or Confirm press kills the tween sequence, stops the
 * clip, sets a killed flag and marks start complete at once. startupConsole is a timed alternative
 * that swaps two panels and plays only the studio clip.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SocialPlatforms;

public class StartUI : MonoBehaviour
{
	#region Private Fields
	
	[SerializeField] private Image logo;

	[SerializeField] private Image coName;

	[SerializeField] private AudioClip effect;

	[SerializeField] private AudioClip studioName;

	[SerializeField] private GameObject hofPanel;

	[SerializeField] private GameObject frPanel;

	private Sequence anim;

	private RectTransform rt;

	/// <summary>
	/// Set by a skip in Update. startup checks it once after its delay, so a skip during the first
	/// 0.1 s stops the sequence from being built.
	/// </summary>
	private bool killed = false;

	#endregion

	#region Monobehaviour Messages

	private void Start()
	{		
		StartCoroutine(startup());
	}

	private void Update()
	{
		if(InputConsolidated.GetAnyClick() || InputConsolidated.IsButtonDown("Confirm"))
		{
			// Stops the splash tweens where they are, so later sequence callbacks such as the 4 s
			// completion no longer fire. This is why StartComplete is set here directly.
			anim.Kill();

			SoundManager.StopClip();

			killed = true;

			GameManager.instance.StartComplete = true;
		}
	}

	#endregion

	#region Private methods

	private IEnumerator startup()
	{
		if (hofPanel)
		{
			hofPanel.SetActive(true);
		}

		if(frPanel)
		{
			frPanel.SetActive(false);
		}

		if(logo)
		{
			logo.gameObject.SetActive(false);
		}

		if(coName)
		{
			coName.gameObject.SetActive(false);
		}

		// Both images are hidden for 0.1 s and then reactivated before their start values are set.
		yield return new WaitForSeconds(.1f);

		if(logo)
		{
			logo.gameObject.SetActive(true);
		}

		if(coName)
		{
			coName.gameObject.SetActive(true);
		}

		Debug.Log("show startup");

		if(coName)
		{
			// The name starts fully transparent and the logo at zero scale, so neither is visible
			// when reactivated until the tweens bring them in.
			coName.color = new Color(1f, 1f, 1f, 0f);
		}

		if(logo)
		{
			rt = logo.GetComponent<RectTransform>();

			rt.localScale = new Vector3(0f, 0f, 0f);
		}

		if(killed)
		{
			yield break;
		}

		anim = DOTween.Sequence();

		// Logo timeline in seconds: it scales from 0 to 1 over 0 to 1.75. Shakes rise in strength
		// from 5 to 40 until 1.5, then ease off through 20 and 10. It settles onto the zero anchor
		// from 2.35 to 2.5 and fades out from 3.25 to 3.75.
		if(logo)
		{
			anim.Insert(0f, rt.DOScale(new Vector3(1f, 1f, 1f), 1.75f).SetEase(Ease.InSine));

			anim.Insert(.15f, rt.DOShakeAnchorPos(.5f, 5f));

			anim.Insert(.35f, rt.DOShakeAnchorPos(.5f, 10f));
			
			anim.Insert(.65f, rt.DOShakeAnchorPos(.5f, 15f));

			anim.Insert(1f, rt.DOShakeAnchorPos(.5f, 20f));

			anim.Insert(1.25f, rt.DOShakeAnchorPos(.5f, 30f));

			anim.Insert(1.5f, rt.DOShakeAnchorPos(.5f, 40f));

			anim.Insert(1.75f, rt.DOShakeAnchorPos(.5f, 20f));

			anim.Insert(2f, rt.DOShakeAnchorPos(.25f, 10f));

			anim.Insert(2.35f, rt.DOAnchorPos(Vector2.zero, .15f).SetEase(Ease.InSine));

			anim.Insert(3.25f, logo.DOFade(0f, .5f).SetEase(Ease.InSine));
		}

		if(coName)
		{
			// The name fades in from 1.25 to 1.75 and fades out alongside the logo.
			anim.Insert(1.25f, coName.DOFade(1f, .5f).SetEase(Ease.InSine));
			anim.Insert(3.25f, coName.DOFade(0f, .5f).SetEase(Ease.InSine));
		}

		anim.InsertCallback(0f, () =>
		{
			SoundManager.PlayClip(effect);
		});

		anim.InsertCallback(2f, () =>
		{
			SoundManager.PlayClip(studioName);
		});

		// Fires after both fades finish at 3.75, so the game moves on only once the splash is
		// gone.
		anim.InsertCallback(4f, () =>
		{
			GameManager.instance.StartComplete = true;
		});

		anim.Play();
	}

	private IEnumerator startupConsole()
	{
		if (hofPanel)
		{
			hofPanel.SetActive(true);
		}

		if(frPanel)
		{
			frPanel.SetActive(false);
		}

		SoundManager.PlayClip(studioName);

		// Two seconds per panel: the first panel, then the second, then start complete at 4 s,
		// matching the main splash's length.
		yield return new WaitForSeconds(2f);

		if (hofPanel)
		{
			hofPanel.SetActive(false);
		}

		if(frPanel)
		{
			frPanel.SetActive(true);
		}

		yield return new WaitForSeconds(2f);

		GameManager.instance.StartComplete = true;
	}

	#endregion
}
