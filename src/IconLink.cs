/*
 * A data asset that pairs an icon sprite with a link string.
 */
using UnityEngine; 

public class IconLink : ScriptableObject
{ 
	public Sprite Icon;
	public string Link;
}
