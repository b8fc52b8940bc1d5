/*
 * Keeps the shown character and passes it on to the pages. SetCharacter, or a ShowCharacterEvent
 * that carries a character, raises a ShowScreenEvent, and screen requests without a character are
 * given the stored one.
 */
using GameEvents;

// The pages of a character's details (stats, equipment, class, level up), switched by the CharacterNavigation buttons.
public class CharacterScreensManager : ScreenManager<CharacterScreensManager.Screen>
{
	public enum Screen
	{
		None,
		Stats,
		Equipment,
		Class,
		LevelUp
	}

	Character character;

	protected override void OnEnable()
	{
		base.OnEnable();
		Events.instance.AddListener<ShowCharacterEvent>(onShowCharacter);
	}

	protected override void OnDisable()
	{
		Events.instance.RemoveListener<ShowCharacterEvent>(onShowCharacter);
		base.OnDisable();
	}

	protected override Screen getStartScreen()
	{
		return Screen.Stats;
	}

	public void SetCharacter(Character character)
	{
		this.character = character;
		// Reopens the page already open, or Stats when none is.
		Events.instance.Raise(new ShowScreenEvent<Screen> { Screen = open == Screen.None ? getStartScreen() : open, Character = character });
	}

	protected override void onShowScreen(ShowScreenEvent<Screen> e)
	{
		if (e.Character == null)
		{
			e.Character = character;
		}
		base.onShowScreen(e);
	}

	protected override void startupScreen(Screen screen)
	{
		sendScreenData();
	}

	void onShowCharacter(ShowCharacterEvent e)
	{
		// Events with no character are ignored, so the current character stays shown.
		if (e.Character != null)
		{
			SetCharacter(e.Character);
		}
	}
}
