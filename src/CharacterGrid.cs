/*
 * Fills a grid with one entry per team character, handing each entry its character through a
 * SetCharacter message. When a locked prefab is assigned, it pads the grid up to six slots.
 * Padding slots become open slots while the slot count is below the team-size stat, and locked
 * slots after that. The first character entry is passed to the parent InitialSelect.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterGrid : ItemGrid {
    [SerializeField]
    GameObject availablePrefab;
    [SerializeField]
    GameObject lockedPrefab;

    InitialSelect selection;

    protected override void Awake() {
        base.Awake();
        selection = GetComponentInParent<InitialSelect>();
    }

    public void SetMission(Mission mission) {
        SetCharacters(GameState.Team);
    }

    public void SetCharacters(List<Character> characters) {
        clearGrid(true);
        initialized = true;

        GameObject initialSelection = null;
        foreach (var c in characters) {
            var go = addToGrid();
            go.SendMessage("SetCharacter", c);
            if (initialSelection == null) {
                initialSelection = go;
            }
        }
        if (lockedPrefab) {
            // parent.childCount already counts the character entries. With 2 characters and a team
            // size of 4, slots 3 and 4 are open and slots 5 and 6 are locked. The loop depends on
            // each addToGrid call adding a child under parent.
            while (parent.childCount < 6) {
                if (parent.childCount < GameState.CurrentObjective.Inventory.Sub.GetStatValue(PlayerStat.Type.TeamSize)) {
                    addToGrid(availablePrefab, PoolManager.Object.None);
                }
                else {
                    addToGrid(lockedPrefab, PoolManager.Object.None);
                }
            }
        }
        setScrollSize(parent.childCount);
        // The empty indicator depends only on the character count, so padding slots do not hide
        // it.
        if (empty) {
            empty.SetActive(characters.Count == 0);
        }
        if (initialSelection != null && selection) {
            selection.initialSelection = initialSelection;
        }
    }
}
