/*
 * ScriptableObject describing a joystick kind; ID returns the asset's object name.
 */
using System;
using UnityEngine;

public class JoystickAsset : ScriptableObject
{
	public enum Controller
	{
		None, Switch, Xbox, PS4
	}

	public string Name;
	public string JoystickGUID;
	public Sprite Icon;
	public bool Default;
	public Controller Type;

	public string ID
	{
		get
		{
			return name;
		}
	}
}
