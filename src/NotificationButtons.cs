/*
 * Keeps a level-up button showing how many team members can level up; a click opens the first such
 * character. On enable it refreshes the count, snaps the button back to its anchored rest position
 * and starts watchForUpdates. That loop waits one second, then polls every 0.2 seconds: it hides
 * the button while there is no current objective, shows it again once one appears, and recounts
 * when the number of level-ups changes. A ShowCharacterEvent carrying a character also hides the
 * button.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;

public class NotificationButtons : MonoBehaviour
{
	[SerializeField] ButtonUI levelUpButton;

	[SerializeField] TextMeshProUGUI levelUpCountDisplay;

	RectTransform levelUpButtonRt;
	RectTransform equipmentFoundButtonRt;

	int levelUpCount;
	int equipmentFoundCount;
	bool hiddenForNoObjective;

	void Awake()
	{
		if (levelUpButton) {
			levelUpButton.OnClick = onClickLevelUpButton;
			levelUpButtonRt = levelUpButton.gameObject.GetComponent<RectTransform>();
		}
	}

	void OnEnable()
	{
		updateLevelUp();

		//move buttons into final position (e.g. coming out of battle)
		if (equipmentFoundButtonRt) {
			equipmentFoundButtonRt.anchoredPosition = Vector2.zero;
		}
		//move buttons into final position (e.g. coming out of battle)
		if (levelUpButtonRt) {
			levelUpButtonRt.anchoredPosition = Vector2.zero;
		}

		// Started by name so OnDisable can stop it with the same string.
		StartCoroutine("watchForUpdates");

		GameEvents.Events.instance.AddListener<GameEvents.ShowCharacterEvent>(onShowCharacter);
	}

	void OnDisable()
	{
		StopCoroutine("watchForUpdates");

		GameEvents.Events.instance.RemoveListener<GameEvents.ShowCharacterEvent>(onShowCharacter);
	}

	void onShowCharacter(GameEvents.ShowCharacterEvent e)
	{
		if (levelUpButton) {
			levelUpButton.gameObject.SetActive(e.Character == null);
		}
	}

	IEnumerator watchForUpdates()
	{
		WaitForSeconds delay = new WaitForSeconds(0.2f);
		yield return new WaitForSeconds(1);
		while(true)
		{
			//disable all buttons when there's no objective, and then re-check during updates
			if (GameState.CurrentObjective == null)
			{
				levelUpButton.gameObject.SetActive(false);
				hiddenForNoObjective = true;
			}
			else 
			{
				if (hiddenForNoObjective)
				{
					hiddenForNoObjective = false;
					levelUpButton.gameObject.SetActive(true);
				}
				yield return null;
				// Recounting only on a difference avoids raising the tutorial box on every poll.
				if (levelUpCount != GameState.Team.Where(c => c.IsLevelUp).Count())
				{
					updateLevelUp();
				}
			}
			yield return delay;
		}
	}

	void updateLevelUp()
	{
		levelUpCount = GameState.Team.Where(c => c.IsLevelUp).Count();
		if (levelUpCountDisplay) {
			levelUpCountDisplay.text = levelUpCount.ToString();
		}
		if (levelUpButton) {
			levelUpButton.Interactable = levelUpCount > 0;
		}

		// The tutorial box is raised on each refresh with a nonzero count; for example, going from
		// 1 to 2 level-ups raises it again.
		if (levelUpCount > 0)
		{
			GameEvents.Events.instance.Raise(new GameEvents.ShowTutorialBoxEvent { Key = "LevelUpButton", RelativeTo = levelUpButton.GetComponent<RectTransform>() });
		}
	}

	void onClickLevelUpButton()
	{
		Character charNeedingToLevel = GameState.Team.FirstOrDefault(c => c.IsLevelUp);
		if (charNeedingToLevel != null)
		{
			GameEvents.Events.instance.Raise(new GameEvents.ShowCharacterEvent { Character = charNeedingToLevel });
		}
	}
}
