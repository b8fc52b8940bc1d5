/*
 * Email sign-up promo. Each text change is validated: a valid address is stored and enables the
 * button, and an invalid one clears the address and shows an error. A click or the Return key
 * submits through GameState.SubmitEmail and locks the inputs until the callback. On failure the
 * first error is shown and the inputs unlock. On success a thank-you alert is raised, this promo
 * type is cleared and the panel hides. Each enable resets the address, validity flag, button and
 * error text.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Events;

public class SignupPromoUI : PromoUI
{
	[SerializeField]
	private ButtonUI signUpButton = null;

	[SerializeField]
	private TMP_InputField textInput = null;

	[SerializeField]
	private TextMeshProUGUI fileStatus = null;

	protected string emailAddress = "";

	private bool emailValid = false;

	protected override void Awake()
	{
		base.Awake();

		if (signUpButton)
		{
			signUpButton.OnClick = onClickSignUp;
		}

		if(textInput)
		{
			textInput.onValueChanged.AddListener(onChangeText);
		}

		this.missionCnt = 3;
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		if (signUpButton)
		{
			signUpButton.Interactable = false;
		}
		emailAddress = "";
		emailValid = false;
		hideError();

		// The field is focused one frame later, after enabling finishes, and only if it is still
		// active by then.
		StartCoroutine(focus());
	}

	protected override void Start()
	{
		base.Start();
	}

	private IEnumerator focus()
	{
		yield return new WaitForEndOfFrame();
		if (textInput && textInput.gameObject.activeInHierarchy)
		{
			textInput.ActivateInputField();
		}
	}

	private void Update()
	{
		// Return submits only when the current text passed validation.
		if(Input.GetKeyUp(KeyCode.Return) && emailValid)
		{
			onClickSignUp();
		}
	}

	protected override string promoLinkKey { get { return ""; } }
	protected override string boxTitleKey { get { return "demo_box_title"; } }
	protected override string boxMessageKey { get { return "demo_box_message"; } }

	private void saveGame()
	{
		GameState.instance.SubmitEmail(emailAddress, onSignUpComplete);

		// Both inputs stay locked until onSignUpComplete reports back.
		signUpButton.Interactable = false;
		textInput.interactable = false;
	}

	private void onSignUpComplete(bool success, string[] errors)
	{
		if(!success)
		{
			signUpError(errors);
			return;
		}
		signUpSuccess();
	}

	private void signUpError(string[] errors)
	{
		if(errors != null && errors.Length > 0)
		{
			// This exact message means the address is already registered, so it is handled as a
			// success.
			if(errors[0] ==  "Email address already added")
			{
				signUpSuccess();
			}
			else
			{
				showError(errors[0]);
			}
		}
		else
		{
			// A null or empty error array gets a generic message.
			showError("There was a problem signing you up.");
		}

		// This also runs in the already-added case, after signUpSuccess has hidden the panel.
		signUpButton.Interactable = true;
		textInput.interactable = true;
	}

	/// <summary>
	/// Subclasses may override what happens after a successful sign-up.
	/// </summary>
	protected virtual void signUpSuccess()
	{
		GameEvents.Events.instance.Raise(new GameEvents.OpenAlertEvent() { Message = "Thanks for signing up!"} );
		GameEvents.Events.instance.Raise(new GameEvents.ClearPromoModalEvent() { Type = Type });
		gameObject.SetActive(false);
	}

	private void onClickSignUp()
	{
		// onChangeText sets emailAddress to a non-empty value only when validation passes, so both
		// checks agree.
		if (!string.IsNullOrEmpty(emailAddress) && emailValid)
		{
			saveGame();
		}
	}

	private void onChangeText(string input)
	{
		emailValid = Utils.EmailIsValid(input);
		if(emailValid)
		{
			emailAddress = input;
			hideError();
		}
		else
		{
			emailAddress = "";
			showError("Not a valid email");
		}

		signUpButton.Interactable = emailValid;
	}

	private void showError(string message)
	{
		fileStatus.gameObject.SetActive(true);
		fileStatus.text = message;
	}

	private void hideError()
	{
		fileStatus.gameObject.SetActive(false);
	}
}
