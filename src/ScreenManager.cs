using System;
using System.Collections.Generic;
using UnityEngine;

// Base of the screen switchers: the children of the screen parent are named after the TScreen values; a
// ShowScreenEvent<TScreen> (or showScreen) shows that screen and hides the others, then startupScreen sets it up.
public abstract class ScreenManager<TScreen> : MonoBehaviour where TScreen : struct, Enum
{
	// Holds one child a screen; this object when not set.
	[SerializeField] protected Transform screenParent;

	protected Dictionary<TScreen, GameObject> screens;
	protected TScreen open;
	protected GameObject openScreen;
	protected GameEvents.ShowScreenEvent<TScreen> lastEvent;

	protected virtual void Awake()
	{
		if (screenParent == null)
		{
			screenParent = transform;
		}
		screens = UIUtils.ParseChildrenToEnum<TScreen>(screenParent);
	}

	protected virtual void OnEnable()
	{
		GameEvents.Events.instance.AddListener<GameEvents.ShowScreenEvent<TScreen>>(onShowScreen);
	}

	protected virtual void OnDisable()
	{
		GameEvents.Events.instance.RemoveListener<GameEvents.ShowScreenEvent<TScreen>>(onShowScreen);
	}

	protected virtual void onShowScreen(GameEvents.ShowScreenEvent<TScreen> e)
	{
		lastEvent = e;
		showScreen(e.Screen);
	}

	protected virtual TScreen getStartScreen()
	{
		return default(TScreen);
	}

	// Sets up the screen just shown (openScreen); called after every switch.
	protected abstract void startupScreen(TScreen screen);

	// Hands the data of the last ShowScreenEvent to the open screen, then starts it up.
	protected void sendScreenData()
	{
		if (openScreen == null)
		{
			return;
		}
		if (lastEvent != null && EqualityComparer<TScreen>.Default.Equals(lastEvent.Screen, open))
		{
			send("SetMission", lastEvent.Mission);
			send("SetZone", lastEvent.Zone);
			send("SetMapArea", lastEvent.MapArea);
			send("SetObjectives", lastEvent.Objectives);
			send("SetObjective", lastEvent.Objective);
			send("SetCharacter", lastEvent.Character);
		}
		openScreen.SendMessage("Startup", null, SendMessageOptions.DontRequireReceiver);
	}

	void send(string message, object value)
	{
		if (value != null)
		{
			openScreen.SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
		}
	}

	protected void showScreen(TScreen screen)
	{
		open = screen;
		openScreen = null;
		foreach (KeyValuePair<TScreen, GameObject> pair in screens)
		{
			bool isOpen = EqualityComparer<TScreen>.Default.Equals(pair.Key, screen);
			if (isOpen)
			{
				openScreen = pair.Value;
			}
			else if (pair.Value.activeSelf)
			{
				pair.Value.SetActive(false);
			}
		}
		if (openScreen != null && !openScreen.activeSelf)
		{
			openScreen.SetActive(true);
		}
		startupScreen(screen);
	}
}
