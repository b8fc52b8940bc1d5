/*
 * Grid of class upgrade entries for one character's stats, followed by an optional add-class
 * button. SetCharacter or SetStats rebuilds it from the stats' classes. AddClass, also reached
 * through AddClassEvent, removes the button, adds the entry and re-adds the button, so the button
 * stays last. The classes list records the shown classes and decides whether the button may
 * appear.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using GameEvents;
using UnityEngine;

public class ClassUpgradeGrid : ItemGrid
{
    [SerializeField] private GameObject addButtonPrefab;

    private GameObject upgradePrefab;
    private List<CharacterClass> classes;

    private GameObject button;
    private CharacterStats characterStats;
    private Character character;

    protected override void Awake()
    {
        base.Awake();
        // Captured after base.Awake so upgrade entries use the grid item prefab while the button
        // uses addButtonPrefab.
        upgradePrefab = gridItemPrefab;
    }

    private void OnEnable()
    {
        Events.instance.AddListener<AddClassEvent>(onAddClass);
    }

    private void OnDisable()
    {
        Events.instance.RemoveListener<AddClassEvent>(onAddClass);
    }

    private void onAddClass(AddClassEvent e)
    {
        // Events without a class, such as the one raised when the chooser is cancelled, are
        // ignored.
        if (e.Class != null)
        {
            AddClass(e.Class);
        }
    }

    public void AddClass(CharacterClass klass)
    {
        removeButton();
        addClassToGrid(klass);
        addButtonToGrid();
    }

    public void SetCharacter(Character character)
    {
        this.character = character;
        SetStats(character.Stats);
    }

    public void SetStats(CharacterStats stats)
    {
        characterStats = stats;
        SetClasses(stats.GetClasses());
    }

    public void SetClasses(List<CharacterClass> klasses)
    {
        clearGrid(false);

        // A fresh list is created on each rebuild; AddClass appends to it, so one of the Set
        // methods has to run first.
        classes = new List<CharacterClass>();

        foreach (var c in klasses)
        {
            if (c.Class == Character.ClassType.None)
            {
                continue;
            }
            addClassToGrid(c);
        }

        addButtonToGrid();
    }

    private void addClassToGrid(CharacterClass klass)
    {
        classes.Add(klass);

        if (upgradePrefab != null)
        {
            var p = addToGrid(upgradePrefab, PoolManager.Object.None);
            // SetStats is sent before SetClass so the entry already has the stats when it receives
            // the class.
            p.SendMessage("SetStats", characterStats);
            p.SendMessage("SetClass", klass);
        }
    }

    private void removeButton()
    {
        if (button)
        {
            Destroy(button);
        }
    }

    private void addButtonToGrid()
    {
        if (addButtonPrefab && canAddClass())
        {
            button = addToGrid(addButtonPrefab, PoolManager.Object.None);
        }
    }

    /// <summary>
    /// With no classes the button shows if any available class is left; with exactly one it shows
    /// only from level 5; with two or more it never shows. Example: one class at level 4 gives no
    /// button, at level 5 it does.
    /// </summary>
    private bool canAddClass()
    {
        var available = GameState.GetAvailableClasses(character);
        if (classes.Count == 0)
        {
            return available.Except(classes).ToList().Count > 0;
        }
        return classes.Count == 1 && character.Level >= 5;
    }
}
