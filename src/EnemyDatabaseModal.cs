/*
 * Shows the enemies the player has spotted, filtered by faction, with a detail view of one enemy.
 * Startup either builds the faction tabs or shows the empty state. A faction can be chosen with
 * the controller shoulder buttons or at setup, and both go through SelectFactionEvent, whose
 * handler updates factionIndex and rebuilds the grid. Show and preview events set the character
 * and refresh the detail panel. The panel joins the input stack when the grid is shown and leaves
 * it on disable.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EnemyDatabaseModal : MonoBehaviour {
	#region Components
	[SerializeField] private GameObject factionNav;
	[SerializeField] private Transform factionGrid;
	[SerializeField] private GameObject allFactionPrefab;
	[SerializeField] private GameObject factionPrefab;
	[SerializeField] private GameObject grid;
	[SerializeField] private GameObject detail;
	[SerializeField] private GameObject none;
	#endregion

	#region Private
	private UIPanel panel;
	private Character character;
	/// <summary>
	/// Index into factions, where entry 0 is the all-factions tab.
	/// </summary>
	private int factionIndex 		= 0;
	private List<FactionAsset> factions;
	#endregion

	#region Inits
	private void Awake() {
		panel = UIUtils.GetOrAddComponent<UIPanel>(this.gameObject);
	}
	private void OnEnable() {
		GameEvents.Events.instance.AddListener<GameEvents.ShowCharacterEvent>( onShowCharacter );
		GameEvents.Events.instance.AddListener<GameEvents.PreviewCharacterEvent>( onPreviewCharacter );
		GameEvents.Events.instance.AddListener<GameEvents.SelectFactionEvent>( onSelectFaction );
	}
	private void OnDisable() {
		// Undoes the AddPanel call in showCharacters.
		InputConsolidated.RemovePanel(panel);
		GameEvents.Events.instance.RemoveListener<GameEvents.ShowCharacterEvent>( onShowCharacter );
		GameEvents.Events.instance.RemoveListener<GameEvents.PreviewCharacterEvent>( onPreviewCharacter );
		GameEvents.Events.instance.RemoveListener<GameEvents.SelectFactionEvent>( onSelectFaction );
	}
	#endregion

	#region Life cycle
	private void Update() {
		if(factions != null) {
			// The shoulder buttons cycle through factions and wrap around. With three entries,
			// next from index 2 goes to 0 and previous from 0 goes to 2. The null entry is sent as
			// Faction.None.
			if( InputConsolidated.IsControllerInUse) {
				if( InputConsolidated.IsButtonDown( "UIShoulderNext", InputConsolidated.InputLayer.Modal, false ) ) {
					factionIndex++;
					if( factionIndex > factions.Count() - 1 ) {
						factionIndex = 0;
					}
					var faction = factions.ElementAtOrDefault( factionIndex );
					GameEvents.Events.instance.Raise(new GameEvents.SelectFactionEvent() { Faction = (faction == null ? Character.Faction.None : faction.Faction) });
				}else if(InputConsolidated.IsButtonDown( "UIShoulderPrevious", InputConsolidated.InputLayer.Modal, false )) {
					factionIndex--;
					if( factionIndex < 0 ) {
						factionIndex = factions.Count() - 1;
					}
					var faction = factions.ElementAtOrDefault( factionIndex );
					GameEvents.Events.instance.Raise(new GameEvents.SelectFactionEvent() { Faction = (faction == null ? Character.Faction.None : faction.Faction) });
				}
			}
		}
	}
	#endregion

	#region Event handlers
	public void Startup() {
		// With no spotted enemies, only the empty-state object is shown.
		if(GameState.instance.EnemiesSpotted != null && GameState.instance.EnemiesSpotted.Count > 0) {
			setUpFactionNav();
		} else {

			if(detail) 			detail.SetActive( false );
			if(factionNav) 		factionNav.SetActive( false );
			if(grid) 		grid.SetActive( false );
			if(none) 		none.SetActive( true );
		}
	}

	public void SetCharacter ( Character enemy ) {
		// Finds the spotted enemy whose asset ID matches; character becomes null when none
		// matches.
		character 			= GameState.instance.EnemiesSpotted.FirstOrDefault( c => c.Asset.ID == enemy.ID );
	}

	void onSelectFaction( GameEvents.SelectFactionEvent e ) {
		// Faction.None maps to the all-factions tab at index 0; any other faction maps to the
		// index of the first asset with that faction.
		factionIndex 		= e.Faction == Character.Faction.None ? 0 : Utils.IndexOf( factions, f => f != null && f.Faction == e.Faction );
		showCharacters( e.Faction ) ;
	}

	void onShowCharacter( GameEvents.ShowCharacterEvent e ) {
		character = e.Character;
		showCharacter();
	}

	void onPreviewCharacter( GameEvents.PreviewCharacterEvent e ) {
		character = e.Character;
		showCharacter();
	}
	#endregion

	#region Privates
	// Set up list of factions matching Enemies
	void setUpFactionNav() {
		if(factionGrid && factionNav) {
			factionNav.SetActive(true);
			factions = new List<FactionAsset>();
			// The leading null stands for the all-factions tab and gets its own prefab below.
			factions.Add( null );
			// Adds one asset per distinct faction among spotted enemies, sorted by display name in
			// descending order.
			factions.AddRange(
				GameState.instance.EnemiesSpotted.Select(e => e.FactionAssoc).Distinct().Select( x => AssetFinder.AllFactions.FirstOrDefault(f=> f.Faction == x))
					.OrderByDescending( o => o.NameDisplay )
					.ToList()
			);

			UIUtils.ClearChildren( factionGrid );
			foreach( var faction in factions ) {
				if( faction == null ) {
					UIUtils.InstantiatePrefab( allFactionPrefab, factionGrid, null );
				}else{
					UIUtils.InstantiatePrefab( factionPrefab, factionGrid, null )
						.SendMessage( "SetFaction", faction );
				}
			}
			// Selecting through the event runs onSelectFaction, so the index and grid are set up
			// the same way as for a shoulder-button choice.
			GameEvents.Events.instance.Raise(new GameEvents.SelectFactionEvent());
		}
	}

	void showCharacters( Character.Faction faction = Character.Faction.None ) {
		// With Faction.None, the filter compares each enemy's faction with itself, so every enemy
		// passes; results are sorted by faction, then by highest level first.
		var enemies = GameState.instance.EnemiesSpotted
			.Where( e => e.FactionAssoc == (faction == Character.Faction.None ? e.FactionAssoc : faction) )
			.OrderBy( o => o.FactionAssoc ).ThenByDescending( o => o.Level ).ToList();

		// keep the current character set
		if( character == null || !enemies.Contains(character) ) {
			if( enemies.Count > 0) character = enemies.First();
		}

		if( none ) 		none.SetActive( false );

		// show the grid
		if( grid ) {
			grid.SetActive( true );
			grid.SendMessage( "SetCharacters", enemies );
		}

		// send an event to the character info after it is open
		if ( character != null) StartCoroutine( initialSelect() );

		// Resume UI when screen closed
		InputConsolidated.AddPanel(panel);
	}

	IEnumerator initialSelect() {
		detail.SetActive( false ); // this actually hides the inspector
		
		yield return null;
		yield return null;
		// The character is checked again after the two-frame wait, because event handlers may have
		// replaced it in the meantime.
		if ( character != null) {
			GameEvents.Events.instance.Raise(new GameEvents.ShowCharacterEvent() { Character = character });
			GameEvents.Events.instance.Raise(new GameEvents.ScrollToEvent() { Character = character });
		}
	}

	void showCharacter() {
		// The detail panel is visible only while a character is set.
		if( character != null) {
			detail.SetActive( true );
			detail.SendMessage( "SetCharacter", character );
		}else{
			detail.SetActive( false );
		}
	}
	#endregion
}
