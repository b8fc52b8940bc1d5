/*
 * Data for one character navigation entry: the screen it opens, its icon, name and help text.
 */
using UnityEngine;

public class CharacterNavigationAsset : ScriptableObject
{
    public CharacterScreensManager.Screen Target;
    public Sprite Icon;
    public string Name;
    [TextArea(2, 4)]
    public string Help;
}
