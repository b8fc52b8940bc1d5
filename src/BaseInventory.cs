using System;
using System.Collections.Generic;
using System.Linq;
using FullSerializer;
using UnityEngine;

/// <summary>
/// What the player keeps at the base between objectives: the team, the lost, the mercs for hire,
/// the equipment, the credits, the subs and the campaign stats. Saved with SaveData.
/// </summary>
[Serializable][fsObject(Processor = typeof(SerializableProcessor))]
public class BaseInventory : ISerializable
{
	[SerializeField] List<Character> team;
	[SerializeField] List<Character> lost;
	[SerializeField] List<Character> mercs;
	[SerializeField] List<IEquipment> equipment;
	[SerializeField] List<Sub> subs;
	[SerializeField] GameStats stats;

	public int Credits;

	public List<Character> Team => team;
	public List<Character> Lost => lost;
	public List<IEquipment> Equipment => equipment;
	public List<Sub> Subs => subs;
	public GameStats Stats => stats;

	public List<Character> Mercs
	{
		get { return mercs; }
		set { mercs = value ?? new List<Character>(); }
	}

	public BaseInventory()
	{
		team = new List<Character>();
		lost = new List<Character>();
		mercs = new List<Character>();
		equipment = new List<IEquipment>();
		subs = new List<Sub>();
		stats = new GameStats();
	}

	public void DepositCredits(int value)
	{
		Credits += value;
		if (Credits < 0)
		{
			Credits = 0;
		}
	}

	/// <summary>
	/// A character joins the base team; a hired merc leaves the list for hire.
	/// </summary>
	public void AddTeamMember(Character character)
	{
		if (!team.Contains(character))
		{
			team.Add(character);
		}
		mercs.Remove(character);
	}

	/// <summary>
	/// An objective ended: its crew, the equipment it found, its credits left and its own sub come back to the base;
	/// the dead are lost; the campaign stats count it.
	/// </summary>
	public void ProcessObjective(Objective objective)
	{
		Inventory inventory = objective.Inventory;

		foreach (Character character in inventory.Team.ToList())
		{
			if (character.Dead)
			{
				loseTeamMember(character);
			}
			else
			{
				AddTeamMember(character);
			}
		}

		foreach (Character character in inventory.Lost)
		{
			loseTeamMember(character);
		}

		foreach (IEquipment item in inventory.GetEquipment())
		{
			if (!equipment.Contains(item))
			{
				equipment.Add(item);
			}
		}

		DepositCredits(inventory.Credits);
		inventory.Credits = 0;

		if (inventory.Sub != null && !inventory.Sub.IsRented && !subs.Contains(inventory.Sub))
		{
			subs.Add(inventory.Sub);
		}

		stats.Missions++;
		if (objective.ObjectiveStatus == Objective.Status.Completed)
		{
			stats.Wins++;
		}
		updateRank();
	}

	/// <summary>
	/// The player's level is the level of the best character on the team (so losing them demotes the player);
	/// the score is the experience the whole roster, lost ones included, ever earned.
	/// </summary>
	private void updateRank()
	{
		int previous = stats.Level;
		stats.Level = team.Count > 0 ? team.Max(c => c.Level) : 0;
		stats.TotalExperience = team.Concat(lost).Sum(c => c.GameStats.TotalExperience);

		if (stats.Level != previous)
		{
			GameEvents.Events.instance.Raise(new GameEvents.LevelUpPlayerEvent { Previous = previous });
		}
	}

	private void loseTeamMember(Character character)
	{
		team.Remove(character);
		if (!lost.Contains(character))
		{
			lost.Add(character);
		}
	}

	public void OnSerializing()
	{
	}

	public void OnDeserialized()
	{
		if (team == null) team = new List<Character>();
		if (lost == null) lost = new List<Character>();
		if (mercs == null) mercs = new List<Character>();
		if (equipment == null) equipment = new List<IEquipment>();
		if (subs == null) subs = new List<Sub>();
		if (stats == null) stats = new GameStats();
	}
}
