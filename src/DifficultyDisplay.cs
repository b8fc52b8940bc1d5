/*
 * Draws one Image per difficulty, in ascending enum order. All entries up to and including the
 * given asset take that asset's colour, and later entries are drawn disabled.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class DifficultyDisplay : MonoBehaviour {
    [SerializeField]
    private Transform parent;

    public void SetDifficulty(DifficultyAsset asset) {
        UIUtils.ClearChildren(parent);
        bool isPassed = false;
        foreach (var d in AssetFinder.AllDiffifulties.OrderBy(d => (int) d.Difficulty)) {
            var go = new GameObject(d.NameDisplay);
            var img = go.AddComponent<Image>();
            go.transform.SetParent(parent, false);
            if (isPassed) {
                img.color = GameColors.disabledColor;
            }
            else {
                img.color = asset.Color;
            }
            // isPassed is set after colouring, so the matching entry is still coloured. If the
            // asset is 2nd of 4, entries 1 and 2 are coloured and entries 3 and 4 are disabled. If
            // the asset is not found, every entry is coloured.
            if (!isPassed) {
                isPassed = (d == asset);
            }
        }
    }

    public void SetDisplayItem(IDisplay item) {
        if (item is DifficultyAsset) {
            SetDifficulty((DifficultyAsset)item);
        }
    }
}
