/*
 * Fixed colours, built once when the class is first used, from 0–255 channel values passed through
 * rgb; several names share the same values, such as BrightRed, CoverUtilFlanked and
 * WeaponRangeInner, all 235, 60, 55.
 */
using UnityEngine;

// The game's palette, shared by the UI, overlays and the map.
public static class GameColors
{
	/// <summary>
	/// Maps 0–255 channels to Unity's 0–1 floats, with alpha opaque unless given: rgb(245, 215, 60,
	/// 200) has alpha 200/255, about 0.78.
	/// </summary>
	static Color rgb(int r, int g, int b, int a = 255)
	{
		// Dividing by 255f keeps this float division; an int divisor would give 0 for every
		// channel below 255.
		return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
	}

	// Main palette
	public static readonly Color DefaultColor = rgb(220, 220, 220);
	/// <summary>
	/// White at zero alpha, unlike Color.clear, which is black at zero alpha.
	/// </summary>
	public static readonly Color Transparent = new Color(1f, 1f, 1f, 0f);
	public static readonly Color Red = rgb(170, 40, 40);
	public static readonly Color BrightRed = rgb(235, 60, 55);
	public static readonly Color ScreenRed = rgb(200, 30, 45);
	public static readonly Color FuelRed = rgb(215, 75, 50);
	public static readonly Color Green = rgb(60, 170, 80);
	public static readonly Color GreenBright = rgb(95, 230, 110);
	public static readonly Color CreditsGreen = rgb(130, 210, 90);
	public static readonly Color BlueBright = rgb(70, 170, 255);
	public static readonly Color Orange = rgb(245, 150, 40);
	public static readonly Color Yellow = rgb(245, 215, 60);
	public static readonly Color Gray2 = rgb(90, 90, 95);

	// UI states
	public static readonly Color ButtonDefault = rgb(255, 255, 255);
	/// <summary>
	/// The same channels as Yellow with alpha 200/255, so what lies under it shows through.
	/// </summary>
	public static readonly Color ControllerSelected = rgb(245, 215, 60, 200);
	public static readonly Color disabledColor = rgb(110, 110, 110, 160);
	public static readonly Color alertColor = rgb(245, 150, 40);
	public static readonly Color deadColor = rgb(70, 70, 70);
	public static readonly Color SellingBackgroundColor = rgb(120, 90, 30);
	public static readonly Color enemyBGColor = rgb(110, 30, 30);
	public static readonly Color allyBGColor = rgb(30, 70, 110);

	// Arena overlays
	public static readonly Color[] OverlayMoves =
	{
		rgb(235, 60, 55),
		rgb(245, 150, 40),
		rgb(245, 215, 60),
		rgb(70, 170, 255),
	};
	/// <summary>
	/// Full, half and flanked cover take the channels of BlueBright, Yellow and BrightRed.
	/// </summary>
	public static readonly Color CoverUtilFull = rgb(70, 170, 255);
	public static readonly Color CoverUtilHalf = rgb(245, 215, 60);
	public static readonly Color CoverUtilFlanked = rgb(235, 60, 55);
	public static readonly Color CoverUtilNone = rgb(200, 200, 200);
	public static readonly Color AudibleRange = rgb(245, 150, 40);
	public static readonly Color EnemyNotActivated = rgb(180, 180, 180);
	public static readonly Color WeaponRangeOuter = rgb(245, 215, 60);
	public static readonly Color WeaponRangeInner = rgb(235, 60, 55);
}
