/*
 * Turns skill or equipment lists into IDisplay lists and fills the grid with one entry per item,
 * sending SetDisplayItem to each. Every element must implement IDisplay, or Cast throws.
 */
using System.Collections.Generic;
using System.Linq;

public class DisplayItemGrid : ItemGrid {
    public void SetSkills(List<Skill> skills) {
        SetDisplayItems(skills.Cast<IDisplay>().ToList());
    }

    public void SetEquipment(List<IEquipment> equipment) {
        SetDisplayItems(equipment.Cast<IDisplay>().ToList());
    }

    public void SetDisplayItems(List<IDisplay> items) {
        clearGrid(false);
        // Without a prefab, no entries are added and the empty indicator is left as it was, but
        // the scroll size is still updated.
        if (gridItemPrefab) {
            foreach (var it in items) {
                addToGrid().SendMessage("SetDisplayItem", it);
            }
            if (empty) {
                empty.SetActive(items.Count == 0);
            }
        }
        setScrollSize(parent.childCount);
    }
}
