/*
 * Shows the current convention score with its line items. After a successful signup, it submits
 * that score with the entered email.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ConventionScoringUI:SignupPromoUI {

	[SerializeField]
	private ButtonUI cancelButton;

	[SerializeField]
    TextMeshProUGUI scoreDisplay;
	[SerializeField]
    TextMeshProUGUI stateDisplay;
    [SerializeField]
    GameObject statsGrid;
    
    [SerializeField]
    GameObject signupForm;

    [SerializeField]
    GameObject successMessage;


    /// <summary>
    /// The form is shown and the success message hidden before the base setup runs.
    /// </summary>
    protected override void Awake() {
        if (cancelButton) {
        	cancelButton.OnClick=onClickCancel;
        }
        if (signupForm) {
            signupForm.SetActive(true);
        }
        if (successMessage) {
            successMessage.SetActive(false);
        }
        base.Awake();
    }

    void StartScreen() {
        if (ConventionManager.instance.CurrentScore !=null) {
            if (scoreDisplay) {
                // n0 rounds and groups digits by the current culture, so 1234 shows as 1,234 under
                // an English culture.
                scoreDisplay.text=string.Format("{0} pts Earned",ConventionManager.instance.CurrentScore.Score.ToString("n0"));
            }
            if (statsGrid) {
                statsGrid.SendMessage("SetLineItems",ConventionManager.instance.CurrentScore.ScoringLineItems);
            }
        }
    }

	void onClickCancel() {
        GameEvents.Events.instance.Raise(new GameEvents.ResetConventionGameEvent());
	}

	protected override void signUpSuccess() {
        if (signupForm) {
            signupForm.SetActive(false);
        }
        if (successMessage) {
            successMessage.SetActive(true);
        }

        // Only positive totals are submitted; a zero or negative score is still shown but not
        // sent.
        if (ConventionManager.instance.CurrentScore.Score > 0) {
            GameEvents.Events.instance.Raise(new GameEvents.AddConventionScoreEvent(){
                Email=this.emailAddress,
                Score=ConventionManager.instance.CurrentScore.Score
            });
        }
	}
}
