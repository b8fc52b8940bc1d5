/*
 * Checks that a YAML resource deserializes into its type, skipping keys the type lacks, and that a
 * cutscene loads by ID with its lines in file order.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class UtilsTests : Scene
{
	[Fact]
	public void AYamlResourceIsReadByItsCamelCaseKeysPastKeysItDoesNotKnow()
	{
		var intro = Utils.DeserializeResource<IntroManager.IntroLines>(AssetFinder.IntroLines);
		var file = File.ReadAllLines(Path.Combine(Resources.Root, "Dialog", "IntroLines.yaml"));
		// Expected lines come from the raw file: every line starting with "- " after indentation
		// loses that marker, so "  - Hello" becomes "Hello".
		Assert.Equal(file.Where(l => l.TrimStart().StartsWith("- ")).Select(l => l.Trim().Substring(2)), intro.Lines);

		// The "notes" key has no matching member; reading must still succeed.
		var extra = Utils.DeserializeResource<IntroManager.IntroLines>(new TextAsset("notes: old\nlines:\n- one\n- two\n"));
		Assert.Equal(new[] { "one", "two" }, extra.Lines);
	}

	[Fact]
	public void ACutscenesLinesComeInTheFilesOrderWithTheirDefaults()
	{
		var cutscene = Cutscene.New("prolog");
		Assert.Equal("prolog", cutscene.ID);
		Assert.Equal(new[] { "door", "android", "mechs", "fire" }, cutscene.Lines.Take(4).Select(l => l.Animate));
		var first = cutscene.Lines[0];
		Assert.Equal(Cutscene.Team.Player, first.Speaker.Team);
		Assert.Equal(Cutscene.Member.First, first.Speaker.Member);
		Assert.Equal(CameraFollow.State.Pan, first.Camera);
		Assert.Equal(1.5f, first.PanTime);
		Assert.Equal(1f, cutscene.Lines[1].PanTime);
		Assert.Equal(Cutscene.Team.Player, cutscene.Lines[2].Face.Team);
		Assert.Equal(SoundGameEffects.Type.Alarm, cutscene.Lines[2].Clip);

		// An unknown ID yields null instead of throwing.
		Assert.Null(Cutscene.New("no_such_cutscene"));
	}
}
