/*
 * Fills a grid with one navigation button per character-navigation asset and makes the grid a
 * UIPanel. The panel's default selection starts at a mapped button, and the buttons later change
 * it when clicked.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CharacterNavigation : ItemGrid
{
    private Dictionary<CharacterScreensManager.Screen, CharacterNavigationButton> navigation;
    private UIPanel panel;
    protected override void Awake()
    {
        base.Awake();
        navigation = new Dictionary<CharacterScreensManager.Screen, CharacterNavigationButton>();
        // Cleared first so that only buttons built from the assets are in the grid.
        clearGrid();
        foreach (CharacterNavigationAsset asset in AssetFinder.AllCharacterNavigation)
        {
            CharacterNavigationButton component = addToGrid().GetComponent<CharacterNavigationButton>();
            component.Asset = asset;
            // When two assets share a Target, both still get buttons, but only the first is kept
            // in the map.
            if (!navigation.ContainsKey(asset.Target))
            {
                navigation.Add(asset.Target, component);
            }
        }
        panel = UIUtils.GetOrAddComponent<UIPanel>(gameObject);
        // Uses the first entry of navigation.Values; First throws if AssetFinder returned no
        // assets.
        panel.defaultSelect = navigation.Values.First().gameObject;
         
    }
}
