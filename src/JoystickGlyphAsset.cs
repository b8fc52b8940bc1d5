/*
 * Maps a Rewired joystick to its JoystickAsset and looks up glyph assets by joystick id and
 * element id. GetJoystick matches the hardware type GUID string against every asset, falling back
 * to the first asset flagged Default. GetGlyph then matches the asset's ID against JoystickId.
 * Each lookup returns null when nothing matches.
 */
using Rewired;
using System.Linq;
using UnityEngine;

public class JoystickGlyphAsset : ScriptableObject
{
	public string Name;
	public string JoystickId;
	public int ElementId;
	public string ElementName;
	public Sprite GlyphSm;
	public Sprite GlyphLg;

	public static JoystickAsset GetJoystick(Joystick joystick)
	{
		JoystickAsset joystickAsset = AssetFinder.AllJoysticks.FirstOrDefault(j => j.JoystickGUID == joystick.hardwareTypeGuid.ToString());
		if (joystickAsset == null)
		{
			joystickAsset = AssetFinder.AllJoysticks.FirstOrDefault(j => j.Default);
		}
		return joystickAsset;
	}

	public static JoystickGlyphAsset GetGlyph(Joystick joystick, int elementId)
	{
		JoystickAsset joystickAsset = GetJoystick(joystick);
		if (joystickAsset != null)
		{
			return GetGlyph(joystickAsset.ID, elementId);
		}
		return null;
	}

	public static JoystickGlyphAsset GetGlyph(string joystickId, int elementId)
	{
		return AssetFinder.AllJoystickGlyphs.FirstOrDefault(g => g.JoystickId == joystickId && g.ElementId == elementId);
	}
}
