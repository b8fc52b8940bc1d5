/*
 * Button that opens the signup promo modal until that promo is cleared. Start replaces the label
 * with the "signup_button_text" setting, keeping the current text as the default, and then hides
 * the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SignUpUI : MonoBehaviour
{
	[SerializeField]
	private Button signupButton = null;

	[SerializeField]
	private TextMeshProUGUI signupMessage = null;

	void Awake()
	{
		signupButton.onClick.AddListener(onClickSignUp);
	}

	// Use this for initialization
	void Start()
	{
		signupMessage.text = GameState.instance.GetSetting("signup_button_text", signupMessage.text);

		gameObject.SetActive(false);
	}

	private IEnumerator watchForSignUp()
	{
		// Polls every half second and hides the button once the signup promo counts as cleared.
		while(!GameState.instance.IsCleared(PromoUI.PromoType.Signup))
		{
			yield return new WaitForSeconds(0.5f);
		}
		gameObject.SetActive(false);
	}

	private void onClickSignUp()
	{
		// Once the promo is cleared, clicks do nothing.
		if(!GameState.instance.IsCleared(PromoUI.PromoType.Signup))
		{
			GameEvents.Events.instance.Raise(new GameEvents.ShowPromoModalEvent() { PromoType = PromoUI.PromoType.Signup });
		}
	}
}
