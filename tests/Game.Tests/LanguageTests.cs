using GameEvents;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The language job: the player picks a language in LanguageUI (ChooseLanguageEvent), the game's texts come back in it and it is
// the language of the next start.
public class LanguageTests : Scene
{
	/// <summary>
	/// A fixed folder, deleted on every fresh start so no language chosen earlier survives.
	/// </summary>
	static readonly string saved = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests-language");

	// no language saved: the source's first (English) until one is chosen
	static void Fresh()
	{
		if (System.IO.Directory.Exists(saved))
			System.IO.Directory.Delete(saved, true);
		Application.SetPersistentDataPath(saved);
		// Reset makes I2 start again from this empty folder.
		LocalizationManager.Reset();
	}

	public LanguageTests()
	{
		Fresh();
	}

	// back to the default language for the tests that follow
	public override void Dispose()
	{
		Fresh();
		base.Dispose();
	}

	[Fact]
	public void ChoosingALanguageTranslatesTheTermsAndTheShownTextsAndIsKeptForTheNextStart()
	{
		Assert.Equal("English", LocalizationManager.CurrentLanguage);
		var label = Make<Text>("label");
		label.gameObject.AddComponent<Localize>().Term = "code_cancel";
		Assert.Equal("Cancel", label.text);
		Make<LanguageUI>();
		LanguageUpdatedEvent updated = null;
		// Kept in a variable so the same delegate can be removed afterwards.
		Events.EventDelegate<LanguageUpdatedEvent> onUpdated = e => updated = e;
		Events.instance.AddListener(onUpdated);

		Events.instance.Raise(new ChooseLanguageEvent { Language = "French" });
		// Removed at once, so later tests raising the event don't write into this test's variable.
		Events.instance.RemoveListener(onUpdated);

		Assert.Equal("French", updated.Language);
		Assert.Equal("Confirmer", ScriptLocalization.code_confirm);
		// The French format with 3 gives "Niveau 3".
		Assert.Equal("Niveau 3", string.Format(ScriptLocalization.code_level, 3));
		Assert.Equal("Annuler", label.text);
		Assert.False(Language.IsEnglish);

		// Reset stands for the next start: the language comes back from what was saved.
		LocalizationManager.Reset();
		Assert.Equal("French", Settings.Language);
		Assert.Equal("Quitter", ScriptLocalization.code_quit);
	}

	[Fact]
	public void MissingTermsAndTranslationsAnswerAsI2Does()
	{
		Make<LanguageUI>();
		// A language code is accepted and turned into the language's name.
		Events.instance.Raise(new ChooseLanguageEvent { Language = "de" });
		Assert.Equal("German", LocalizationManager.CurrentLanguage);

		// a term with no German text falls back to English; a term not in the source gives null and leaves a label as it is
		Assert.Equal("Abort this objective?", ScriptLocalization.code_abort_objective_confirm);
		var klass = ScriptableObject.CreateInstance<CharacterClass>();
		klass.NameCode = "class_no_such_term";
		Assert.Null(klass.Name);
		var label = Make<Text>("label");
		label.text = "as set";
		label.gameObject.AddComponent<Localize>().Term = "class_no_such_term";
		Assert.Equal("as set", label.text);
	}
}
