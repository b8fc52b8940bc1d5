/*
 * Fills two UI columns side by side with the enemies one difficulty setting produces for two
 * factions, so their rosters can be compared. A load click runs the grouping lookup for each
 * column in turn and then builds one list item per enemy asset.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using TMPro;

public class BalanceCompareFactions : MonoBehaviour
{
	[SerializeField]
	private Mission.Difficulty difficulty = 0;

	[SerializeField]
	private Character.Faction factionA = 0;

	[SerializeField]
	private Character.Faction factionB = 0;

	[SerializeField]
	private ButtonUI loadButton = null;

	[SerializeField]
	private GameObject itemPrefab = null;

	[SerializeField]
	private Transform columnA = null;

	[SerializeField]
	private Transform columnB = null;

	private void Awake()
	{
		loadButton.OnClick = onClickLoad;
	}

	#region Load Buttons

	private void onClickLoad()
	{
		// Each call clears its column first, so repeated clicks replace the lists instead of
		// appending.
		loadEnemies(factionA, columnA);
		loadEnemies(factionB, columnB);
	}

	#endregion

	private void loadEnemies(Character.Faction faction, Transform column)
	{
		UIUtils.ClearChildren(column);
		// Only the first grouping that matches both difficulty and faction is used. With no match,
		// the column stays empty after clearing.
		EnemyGroupingAsset grouping = AssetFinder.AllEnemyGroupings.FirstOrDefault(g => g.Difficulty == difficulty && g.Faction == faction);
		if(grouping != null)
		{
			List<CharacterAsset> assets = MissionUtils.GetRoomEnemies(difficulty, grouping, true);
			loadEnemies(assets, column);
		}
	}

	private void loadEnemies(List<CharacterAsset> assets, Transform column)
	{
		foreach(var asset in assets)
		{
			Character c = CharacterUtils.GetEnemyCharacter(asset);
			GameObject obj = UIUtils.InstantiatePrefab(itemPrefab, column);

			// The item prefab needs a component that handles SetCharacter, because SendMessage by
			// default logs an error when nothing receives it.
			obj.SendMessage("SetCharacter", c);
		}
	} 
}
