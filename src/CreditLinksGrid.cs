/*
 * Each time it is enabled, rebuilds the grid with one item per music asset flagged for credit and
 * passes each item its track through a SetMusic message.
 */
using UnityEngine;

public class CreditLinksGrid : ItemGrid
{
	#region Monobehaviour Messages

	private void OnEnable()
	{
		clearGrid(false);

		foreach(MusicAsset music in AssetFinder.AllMusic)
		{
			if(music.ShowCredit)
			{
				addToGrid().SendMessage("SetMusic", music);
			}
		}
	}

	#endregion
}
