/*
 * Instantiates the scoreboard modal prefab under this object once, inactive, and activates it
 * whenever a ShowScoreboardEvent arrives while this component is enabled. Without a prefab the
 * event does nothing.
 */
using UnityEngine;
using GameEvents;

public class ScoreboardUI : MonoBehaviour
{
	#region Private Fields

	[SerializeField] private GameObject modalPrefab;

	private GameObject modal;

	#endregion

	#region Monobehaviour Messages
	
	private void Awake()
	{
		if(modalPrefab)
		{
			modal = UIUtils.InstantiatePrefab(modalPrefab, transform);
			// Kept inactive until the first ShowScoreboardEvent. This component never deactivates
			// it again.
			modal.SetActive(false);
		}
	}

	private void OnEnable()
	{
		Events.instance.AddListener<ShowScoreboardEvent>(onShow);
	}

	private void OnDisable()
	{
		Events.instance.RemoveListener<ShowScoreboardEvent>(onShow);
	}

	#endregion

	#region Event Handlers

	private void onShow(ShowScoreboardEvent e)
	{		
		if(modal)
		{
			modal.SetActive(true);
		}
	}

	#endregion
}
