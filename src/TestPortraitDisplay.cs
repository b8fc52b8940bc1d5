/*
 * A debug grid that previews character portraits. After resetting the asset finder on start, it
 * runs in one of two modes. In enemy mode it lists enemies from the configured faction, or from
 * every faction except None when the field is None, ordered from highest level down. In equipment
 * mode it lists one player character per equipment asset and gender that has a portrait. In both
 * modes an optional avatar prefab adds a second entry per character, and every grid item receives
 * its Character through a SetCharacter message.
 */
using UnityEngine;
using System.Linq;

using TMPro;

public class TestPortraitDisplay : ItemGrid
{
	#region Public	Fields

	[SerializeField] private GameObject avatarPrefab;

	/// <summary>
	/// Chooses between the enemy preview and the equipment preview in Start.
	/// </summary>
	[SerializeField] private bool showEnemies = true;

	[SerializeField] private Character.Faction faction;
	[SerializeField] private TextMeshProUGUI factionName;
	#endregion

	#region	Monobehaviour	Messages

	private void Start()
	{
		AssetFinder.Reset();

		if(showEnemies)
		{
			loadEnemies();
		}
		else
		{
			loadCharacters();
		}
	}

	#endregion

	#region Private Methods

	private void loadCharacters()
	{
		foreach(EquipmentAsset equipmentAsset in AssetFinder.AllEquipment)
		{
			// spawn male
			if(hasGender(equipmentAsset, CharacterBody.GenderType.Male))
			{
				loadCharacterWithAsset(equipmentAsset, CharacterBody.GenderType.Male);
			}

			// spawn female
			if(hasGender(equipmentAsset, CharacterBody.GenderType.Female))
			{
				loadCharacterWithAsset(equipmentAsset, CharacterBody.GenderType.Female);
			}

			// second row, embark portrait, only draw match gender
			if(avatarPrefab)
			{
				// spawn male
				if(hasGender(equipmentAsset, CharacterBody.GenderType.Male))
				{
					// Only one avatar per equipment asset: male when it has a male portrait,
					// otherwise female.
					loadCharacterWithAsset(equipmentAsset, CharacterBody.GenderType.Male, avatarPrefab);
				}
				else if(hasGender(equipmentAsset, CharacterBody.GenderType.Female))
				{
					loadCharacterWithAsset(equipmentAsset, CharacterBody.GenderType.Female, avatarPrefab);
				}				
			}
		}
	}

	private bool hasGender(EquipmentAsset asset, CharacterBody.GenderType gender)
	{
		// Any gender other than Male is checked against the female support and portrait.
		if(gender == CharacterBody.GenderType.Male)
		{
			// A gender counts only when the asset supports it and has that gender's portrait, so
			// assets without portraits add nothing.
			return asset.HasGender(CharacterBody.GenderType.Male) && asset.PortraitMale != null ;
		}
		else
		{
			return asset.HasGender(CharacterBody.GenderType.Female) && asset.PortraitFemale != null;
		}
	}

	private void loadCharacterWithAsset(EquipmentAsset asset, CharacterBody.GenderType gender, GameObject prefab = null)
	{
		if(prefab == null)
		{
			// A null prefab means the grid's default item prefab.
			prefab = this.gridItemPrefab;
		}

		CharacterAssembly assembly = new CharacterAssembly();
		assembly.Gender = gender;

		GameObject itemObj = addToGrid(prefab);

		Character character = assembly.GetPlayerCharacter();

		// A base player character of the chosen gender with an instance of the previewed equipment
		// swapped in.
		character.ReplaceItem(Utils.CreateEquipmentInstance(asset, gender));

		itemObj.SendMessage("SetCharacter", character);

		// show equipment string
		TextMeshProUGUI ui = itemObj.GetComponentInChildren<TextMeshProUGUI>();

		// Uses the first TextMeshProUGUI among the item's children to show the equipment name, so
		// the prefab needs one.
		ui.text = asset.NameDisplay;
	}

	private void loadEnemies()
	{
		if(factionName)
		{
			// The label is shown only for a specific faction. Turrets get a fixed text, and other
			// factions use their asset's display name, which needs a matching faction asset for
			// First to succeed.
			factionName.gameObject.SetActive(faction != Character.Faction.None);

			if(faction == Character.Faction.Turrets)
			{
				factionName.text = "Turrets";
			}
			else if(faction != Character.Faction.None)
			{
				factionName.text = AssetFinder.AllFactions.First(f => f.Faction == faction).NameDisplay;
			}
			else
			{
				factionName.gameObject.SetActive(false);
			}
		}

		// load enemies
		foreach(CharacterAsset asset in AssetFinder.AllCharacters.Where(c => c.Faction == (faction == Character.Faction.None ? c.Faction : faction) && c.Faction != Character.Faction.None).OrderByDescending(c => c.Level))
		{
			// With faction None the loop filter compares each character to itself, so everyone
			// passes except characters of faction None. Otherwise only the chosen faction passes,
			// highest level first.
			CharacterAssembly assembly = new CharacterAssembly()
			{
				Asset = asset
			};

			// This instance is used only to log its equipment IDs and sprite IDs. Each grid entry
			// gets its own GetEnemyCharacter call.
			Character character = assembly.GetEnemyCharacter();

			Debug.LogFormat("show inventory for {0}", character.NameDisplay);

			foreach(IEquipment equipment in character.Body)
			{
				Debug.LogFormat("{0}: {1}", equipment.ID, equipment.SpriteID);
			}


			GameObject itemObj = addToGrid();

			itemObj.SendMessage("SetCharacter", assembly.GetEnemyCharacter());

			// second row
			if(avatarPrefab)
			{
				itemObj = addToGrid(avatarPrefab);
				itemObj.SendMessage("SetCharacter", assembly.GetEnemyCharacter());
			}
		}
	}

	#endregion
}
