/*
 * The show button toggles a mission panel and sends it SetMission with GameState.CurrentMission
 * each time it becomes visible. The panel's hide button and any ShowMapEvent close it.
 */
using UnityEngine;

public class ShowMissionHUD : MonoBehaviour
{
	[SerializeField] ButtonUI missionShowButton;
	[SerializeField] GameObject missionDisplay;
	[SerializeField] ButtonUI missionDisplayHideButton;

	void Awake()
	{
		if (missionDisplay)
		{
			missionDisplay.SetActive(false);
			if (!missionDisplayHideButton)
			{
				missionDisplayHideButton = missionDisplay.GetComponentInChildren<ButtonUI>();
			}
		}
		if (missionDisplayHideButton)
		{
			missionDisplayHideButton.OnClick = onHideMission;
		}
		if (missionShowButton)
		{
			missionShowButton.OnClick= onDisplayMission;
		}
	}

	void OnEnable()
	{
		GameEvents.Events.instance.AddListener<GameEvents.ShowMapEvent>(onShowMap);
	}

	void OnDisable()
	{
		GameEvents.Events.instance.RemoveListener<GameEvents.ShowMapEvent>(onShowMap);
	}

	void onShowMap(GameEvents.ShowMapEvent e)
	{
		onHideMission();
	}

	void onDisplayMission()
	{
		if (missionDisplay)
		{
			missionDisplay.SetActive(!missionDisplay.activeSelf);
			// activeInHierarchy is checked rather than activeSelf, so SetMission is not sent while
			// a parent is inactive.
			if (missionDisplay.activeInHierarchy)
			{
				missionDisplay.SendMessage("SetMission", GameState.CurrentMission);
			}
		}
	}

	void onHideMission()
	{
		if (missionDisplay)
		{
			missionDisplay.SetActive(false);
		}
	}
}
