/*
 * Team settings screen that shows one character on both the character panel and the follow panel.
 * Startup defaults the character to the follow leader, or else to the first team member. It hands
 * the team to the team display and raises ShowCharacterEvent, then raises it again two frames
 * later and marks the screen initialized. Show and preview events both switch the shown character;
 * once the screen is initialized, each switch also adds the panel to InputConsolidated.
 */
using System.Collections;
using System.Linq;
using GameEvents;
using I2.Loc;
using UnityEngine;

public class TeamSettingsModal : MonoBehaviour, ICharacter
{
	[SerializeField]
	private GameObject teamDisplay;
	[SerializeField]
	private GameObject followDisplay;
	[SerializeField]
	private GameObject characterDisplay;

	private Character character;
	private UIPanel panel;
	private bool initialized;

	public void SetCharacter(Character character)
	{
		this.character = character;
	}

	public void Startup()
	{
		if (character == null)
		{
			if (GameState.FollowLeader != null)
			{
				character = GameState.FollowLeader;
			}
			else
			{
				// First() throws when the team is empty.
				character = GameState.Team.First();
			}
		}
		teamDisplay.SendMessage("SetCharacters", GameState.Team);
		Events.instance.Raise(new ShowCharacterEvent
		{
			Character = character
		});
		panel = UIUtils.GetOrAddComponent<UIPanel>(gameObject);
		StartCoroutine(initialSelect());
	}

	private IEnumerator initialSelect()
	{
		yield return null;
		yield return null;
		Events.instance.Raise(new ShowCharacterEvent
		{
			Character = character
		});
		initialized = true;
	}

	private void OnEnable()
	{
		Events.instance.AddListener<ShowCharacterEvent>(onShowCharacter);
		Events.instance.AddListener<PreviewCharacterEvent>(onPreviewCharacter);
	}

	private void OnDisable()
	{
		Events.instance.RemoveListener<ShowCharacterEvent>(onShowCharacter);
		Events.instance.RemoveListener<PreviewCharacterEvent>(onPreviewCharacter);
		// Cleared so that, after the next Startup, no show event adds the panel to input until the
		// delayed event has run.
		initialized = false;
	}

	private void onShowCharacter(ShowCharacterEvent e)
	{
		showCharacter(e.Character);
	}

	private void onPreviewCharacter(PreviewCharacterEvent e)
	{
		showCharacter(e.Character);
	}

	private void showCharacter(Character c)
	{
		if (c != null)
		{
			Events.instance.Raise(new HideHelpEvent());
			character = c;
			characterDisplay.SendMessage("SetCharacter", character);
			followDisplay.SendMessage("SetCharacter", character);
			if (initialized)
			{
				InputConsolidated.AddPanel(panel);
			}
		}
	}
}
