/*
 * Save-slot row that displays a SaveData summary and reports Load and Delete clicks by sibling
 * index. SetSaveData fills each field only if its widget is assigned, and sends zone, objective
 * and team data to their widgets through SendMessage. A NullReferenceException during filling is
 * logged with a line number instead of propagating. The delete button's visibility is set
 * afterwards either way.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;
using System.Linq;

public class SlotSaveData : SaveSlot
{
	[SerializeField]
	private GameObject zone = null;

	[SerializeField]
	private GameObject objective = null;

	[SerializeField]
	private GameObject newGame = null;

	[SerializeField]
	private GameObject clearedGame = null;

	[SerializeField]
	private GameObject team = null;

	[SerializeField]
	private ButtonUI loadButton = null;

	[SerializeField]
	private ButtonUI deleteButton = null;

	[SerializeField]
	private TextMeshProUGUI difficulty = null;

	[SerializeField]
	private TextMeshProUGUI percentComplete = null;

	[SerializeField]
	private TextMeshProUGUI playTime = null;

	[SerializeField]
    private TextMeshProUGUI percentItems = null;

	public Action<int> OnLoadClicked;
	public Action<int> OnDeleteClicked;

	private SaveData saveData;

	protected override void Awake()
	{
		if (loadButton)
		{
			loadButton.OnClick = onClickLoad;
		}
		if (deleteButton)
		{
			deleteButton.OnClick = onClickDelete;
		}
		base.Awake();
	}

	#region Public

	public void Reset()
	{
		OnLoadClicked = null;
		OnDeleteClicked = null;
	}

	public void SetSaveData(SaveData save)
	{
		try
		{
			saveData = save;

			if (percentComplete)
			{
				// Fractions become whole percents: 0.456 gives 45.6, shown as "46%".
				percentComplete.text = string.Format("{0:0}%", save.PercentComplete * 100);
			}
			if (playTime)
			{
				playTime.text = getPlayTime(save.PlayTime);
			}
			if (difficulty)
			{
				difficulty.text = getDifficulty(save.GameMode);
			}
            if (percentItems)
            {
                percentItems.text = string.Format("{0:0}%", save.PercentEquipment * 100);
            }
			if(zone && (save.WorldMap.CurrentZone != null))
			{
				zone.SendMessage("SetZone", save.WorldMap.CurrentZone);
			}
            // Falls back to the most recent past objective. It is null when there are none, which
            // marks the slot as a new game.
            Objective objective = save.WorldMap.CurrentObjective != null ? save.WorldMap.CurrentObjective : save.WorldMap.PreviousObjectives.LastOrDefault();
			if (this.objective)
			{
				// A cleared save hides the objective even when one exists.
				this.objective.SetActive(objective != null && !save.Cleared);
				if (objective != null && !save.Cleared)
				{
					this.objective.SendMessage("SetObjective", objective);
				}
			}
			if (newGame)
			{
				newGame.SetActive(objective == null);
			}
			if (clearedGame)
			{
				clearedGame.SetActive(save.Cleared);
			}
			// With an active objective, the team comes from that objective's inventory; otherwise
			// it is the last six characters of the save's team.
			List<Character> chars = save.WorldMap.CurrentObjective != null ? save.WorldMap.CurrentObjective.Inventory.Team : save.Inventory.Team.TakeLast(6).ToList();
			if (team)
			{
				team.SendMessage("SetCharacters", chars);
			}
		}
		catch (NullReferenceException ex)
		{
			// Frame 0 is where the exception was thrown. Without file debug info the line number
			// comes back as 0.
			var st = new System.Diagnostics.StackTrace(ex, true);
			var line = st.GetFrame(0).GetFileLineNumber();
			Debug.LogErrorFormat("SlotSaveData.SetSaveData NullReferenceException on line {0}", line);
		}
		if (deleteButton)
		{
			// Delete is hidden only outside the title scene, and only for the save currently
			// loaded.
			deleteButton.gameObject.SetActive(GameManager.IsTitleScene || GameState.instance.SaveData != save);
		}
	}

	#endregion

	#region Button Events

	private void onClickLoad()
	{
		if (OnLoadClicked != null)
		{
			OnLoadClicked(transform.GetSiblingIndex());
		}
	}

	private void onClickDelete()
	{
		if (OnDeleteClicked != null)
		{
			OnDeleteClicked(transform.GetSiblingIndex());
		}
		// After reporting the delete, the base cancel handler runs.
		onClickCancel();
	}

	#endregion

	private string getPlayTime(float playTime)
	{
		// playTime is in milliseconds. From one hour up, the label is whole hours plus minutes/60
		// with one decimal: 5,400,000 ms is 1 h 30 min, giving "1.5 hr", and 7,200,000 gives "2.0
		// hrs". Seconds are dropped.
		TimeSpan span = TimeSpan.FromMilliseconds(playTime);
		if((int)span.TotalHours > 0)
		{
			float time = ((int)span.TotalHours * 1.0f) + span.Minutes / 60.0f;
			return string.Format("{0:0.0} hr{1}", time, time >= 2 ? "s" : "");
		}
		// Under an hour only minutes show: 90,000 ms gives "1 min" and 0 gives "0 min".
		return string.Format("{0} min{1}", span.Minutes, span.Minutes > 1 ? "s" : "");
	}

	private string getDifficulty(GameMode mode)
	{
		switch (mode)
		{
			// Easy and Normal map to localized labels; any other mode shows the literal "None".
			case GameMode.Easy: return I2.Loc.ScriptLocalization.standard;
			case GameMode.Normal: return I2.Loc.ScriptLocalization.hard_core;
		}
		return "None";
	}
}
