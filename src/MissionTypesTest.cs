/*
 * Fills an item grid with the missions generated for a chosen map area type each time the button
 * is clicked. The click handler clears the grid, shows the type name, builds a new MapArea of that
 * type and sets the grid's constraint count from the area's map width. It then adds one cell per
 * mission, labelled with the mission type and tinted by its colour group.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class MissionTypesTest : ItemGrid {

    [SerializeField]
    ButtonUI button;

    [SerializeField]
    Mission.Difficulty Difficulty;

    [SerializeField]
    MapAreaType mapAreaType;

    [SerializeField]
    TextMeshProUGUI typeDisplay;

    void Start() {
        if (button) {
            button.OnClick = onClickButton;
        }
    }

    void onClickButton() {

        clearGrid(false);

        if (typeDisplay) {
            typeDisplay.text = mapAreaType.ToString();
        }

        var mapArea = new MapArea { MapAreaType = mapAreaType };
        // The width is a float, so it is rounded to a whole count; for example, a width of 4.0
        // gives a constraint count of 4.
        grid.constraintCount = Mathf.RoundToInt(mapArea.MapDimensions.x);

        foreach (var mission in mapArea.Missions) {
            var display = addToGrid();
            var text = display.GetComponentInChildren<TextMeshProUGUI>();
            var img = display.GetComponentInChildren<Image>();
            text.text = mission.MissionType.ToString();
            img.color = getColor(mission.MissionType);
        }
    }

    /// <summary>
    /// Maps mission types to colour groups so that related types share a tint; any type not listed
    /// falls through to white.
    /// </summary>
    Color getColor(MissionType type) {

        switch (type) {

        case MissionType.None:
        case MissionType.Tutorial:
        case MissionType.OutOfFuel:
        case MissionType.Final:
            return Color.white;


        case MissionType.ArmorLoot:
        case MissionType.WeaponLoot:
            return Color.blue;


        case MissionType.Merchant:
        case MissionType.Slavers:
            return Color.magenta;


        case MissionType.FuelDepot:
        case MissionType.Friendly:
        case MissionType.Repair:
            return Color.yellow;


        case MissionType.Hazard:
            return Color.green;


        case MissionType.Abandoned:
            return Color.gray;


        case MissionType.Pirates:
            return Color.cyan;


        case MissionType.Hostage:
        case MissionType.MiniBoss:
        case MissionType.Stronghold:
            return Color.red;



        default:
            return Color.white;
        }
    }
}
