/*
 * Grid that shows a character's class points as one item per point; for example ClassPoints of 3
 * gives three items.
 */
using UnityEngine;

public class ClassRating : ItemGrid
{
    private Character character;

    public void SetCharacter(Character character)
    {
        this.character = character;
    }

    public void SetClass(CharacterClass klass)
    {
        SetClassType(klass.Class);
    }

    public void SetClassType(Character.ClassType type)
    {
        clearGrid(false);

        // Nothing is drawn without a character or when its stats have no class, leaving the grid
        // empty after the clear.
        if (character != null && character.Stats.Class != Character.ClassType.None)
        {
            var stats = character.Stats;
            for (int i = 0; i < stats.ClassPoints; i++)
            {
                addToGrid();
            }
        }
    }
}
