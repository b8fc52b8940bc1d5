/*
 * Grid that lists character classes, putting a locked placeholder in place of any class missing
 * from the game's available set. SetCharacter shows just that character's class and makes each
 * item receive the character before its class.
 */
using System.Collections.Generic;
using System.Linq;
using GameEvents;
using UnityEngine;

public class ClassGrid : ItemGrid
{
    [SerializeField] private GameObject lockedPrefab;
    [SerializeField] private bool clearInitialSelection = true;

    private Character character;

    private void OnEnable()
    {
    }

    private void OnDisable()
    {
    }

    // Use this for initialization
    void Start()
    {
    }

    public void SetCharacter(Character character)
    {
        this.character = character;
        SetClasses(new List<CharacterClass>
        {
            character.ClassAsset
        });
    }

    public void SetClasses(IEnumerable<CharacterClass> classes)
    {
        clearGrid(false);
        if (empty)
        {
            empty.SetActive(false);
        }

        if (gridItemPrefab != null)
        {
            // Queried with no character, so availability is checked against the general set rather
            // than one character's.
            var available = GameState.GetAvailableClasses(null);

            foreach (var c in classes)
            {
                // Null entries and ClassType.None produce no grid item.
                if (c == null || c.Class == Character.ClassType.None)
                {
                    continue;
                }

                // The locked placeholder is used only when lockedPrefab is assigned; otherwise
                // unavailable classes appear as normal items.
                if (lockedPrefab && !available.Contains(c))
                {
                    addToGrid(lockedPrefab, PoolManager.Object.None);
                }
                else
                {
                    var item = addToGrid();
                    if (character != null)
                    {
                        // SetCharacter is sent before SetClass so the item already knows the
                        // character when it handles the class.
                        item.SendMessage("SetCharacter", character);
                    }
                    item.SendMessage("SetClass", c);
                }
            }

            if (clearInitialSelection)
            {
                // A ShowDisplayItemEvent with a null item clears the current selection for its
                // listeners.
                Events.instance.Raise(new ShowDisplayItemEvent {DisplayItem = null});
            }
        }

        // Based on the input count, not the items added: a list holding only null or None classes
        // adds nothing yet keeps the empty marker hidden.
        if (classes == null || classes.Count() == 0)
        {
            if (empty)
            {
                empty.SetActive(true);
            }
        }
    }
}
