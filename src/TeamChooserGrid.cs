/*
 * Fills a team chooser grid with one item per character, picking a prefab by the character's
 * state, then sends each item the current objective, if one is set, and the character.
 */
using System.Collections.Generic;
using UnityEngine;

public class TeamChooserGrid : ItemGrid {
	[SerializeField] GameObject teamMemberPrefab;
	[SerializeField] GameObject lockedPrefab;

	Objective objective;
	
	/// <summary>
	/// Without a team member prefab, the grid's default item prefab is used for regular characters.
	/// </summary>
	protected override void Awake() {
		base.Awake();
		if(teamMemberPrefab == null) {
			teamMemberPrefab = gridItemPrefab;
		}
	}

	public void SetCharacters(List<Character> characters) {
		clearGrid(false);

		foreach(var dude in characters) {
			GameObject go = null;
			// Locked characters use the locked prefab when one exists, mercenaries use the default
			// grid item, and everyone else uses the team member prefab.
			if(dude.IsLocked && lockedPrefab) {
				go = addToGrid(lockedPrefab, PoolManager.Object.None);
			} else if(dude.IsMerc) {
				go = addToGrid();
			} else {
				go = addToGrid(teamMemberPrefab, PoolManager.Object.None);
			}
			// SetObjective must be called before SetCharacters for items to receive the objective.
			if(objective != null) {
				// DontRequireReceiver lets prefabs without these handlers ignore the messages
				// instead of logging an error.
				go.SendMessage("SetObjective", objective, SendMessageOptions.DontRequireReceiver);
			}
			go.SendMessage("SetCharacter", dude, SendMessageOptions.DontRequireReceiver);
		}
		setScrollSize(parent.childCount);
	}

	public void SetObjective(Objective objective) {
		this.objective = objective;
	}
}
