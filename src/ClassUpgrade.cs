/*
 * PointUpgrade variant bound to one character class. SetClass stores the class and rebuilds the
 * point grid, and the overrides tie event filtering, the current value, each stat point's setup
 * and the detail display to that class. SetClass needs to run before the base class calls these
 * overrides.
 */
using UnityEngine;
using GameEvents;

public class ClassUpgrade : PointUpgrade
{
    private CharacterClass classToUpgrade;

    public void SetClass(CharacterClass toUpgrade)
    {
        classToUpgrade = toUpgrade;
        createGrid();
    }

    protected override bool isPointChanged(ChangeStatPointEvent e)
    {
        // Only point changes for this class's type count as relevant.
        return e.Class == classToUpgrade.Class;
    }

    protected override int getStatValue()
    {
        // The current value is read from the shared characterStats for this class.
        return characterStats.GetStatValue(classToUpgrade);
    }

    protected override void setStatDetails(StatPoint statPoint)
    {
        statPoint.SetClass(classToUpgrade);
    }

    protected override void showStatDisplay()
    {
        if (classToUpgrade != null)
        {
            Events.instance.Raise(new ShowDisplayItemEvent {DisplayItem = classToUpgrade});
        }
    }
}
