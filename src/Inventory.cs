/*
 * Keeps the party's credits, submarine, equipment pool, active team and lost members, and works
 * out which equipment a character may take. The equipment getters skip null entries and entries
 * whose Asset is null. The AddEquipment overloads feed into one another: an ID is looked up as an
 * asset, the asset becomes an instance, and the instance is added to the pool without duplicates.
 * After deserialization, any list left null is recreated empty.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using FullSerializer;
using UnityEngine;

[Serializable][fsObject(Processor = typeof(SerializableProcessor))]
public class Inventory : ISerializable
{
	[SerializeField] List<IEquipment> equipment;
	[SerializeField] List<Character> team;
	[SerializeField] List<Character> lost;

	public Sub Sub;
	public int Credits;

	public List<Character> Team => team;
	public List<Character> Lost => lost;
	/// <summary>
	/// Shared buffer that GetAvailableEquipment clears and refills, so every call returns this same
	/// list and replaces what the previous call returned.
	/// </summary>
	private List<IEquipment> returnItems = new List<IEquipment>();


	public Inventory()
	{
		team = new List<Character>();
		lost = new List<Character>();
		equipment = new List<IEquipment>();
	}

	/// <summary>
	/// The balance is clamped at zero instead of going negative, e.g. 50 credits plus -80 leaves 0.
	/// </summary>
	public void DepositCredits(int value)
	{
		Credits += value;
		if (Credits < 0) {
			Credits = 0;
		}
	}

	/// <summary>
	/// Passing null clears the sub; a non-null sub is reset on assignment.
	/// </summary>
	public void AddSub (Sub sub)
	{
		Sub = sub;
		if (Sub != null) {
			Sub.Reset ();
		}
	}

	/// <summary>
	/// Returns a new filtered list, so changing it does not change the pool.
	/// </summary>
	public List<IEquipment> GetEquipment()
	{
		return equipment.Where (e => e != null && e.Asset != null).ToList ();
	}

	public List<IEquipment> GetEquipment (EquipmentType type)
	{
		return equipment.Where (e => e != null && e.Asset != null && e.Type == type).ToList ();
	}

	public List<IEquipment> GetEquipment<T> ()
	{
		return equipment.Where (i => i != null && i.Asset != null && i is T).ToList ();
	}

	/// <summary>
	/// The character's default items come first, unfiltered. Then come pool items of the type that
	/// this character already holds or that no team member holds, so items carried by teammates are
	/// left out.
	/// </summary>
	public List<IEquipment> GetAvailableEquipment (EquipmentType type, Character character)
	{
		returnItems.Clear();
		returnItems.AddRange(character.DefaultInventory.Where(i => i.Type == type));
		returnItems.AddRange(equipment.Where(e => e != null &&
		                                     e.Asset != null && 
		                                     e.Type == type && 
		                                     (character.Inventory.Contains(e) || !Team.Any(c => c.Inventory.Contains(e)))));

		return returnItems;
	}

	/// <summary>
	/// Replaces the pool and drops later duplicates, keeping the first occurrence in order.
	/// </summary>
	public void InitiaizeEquipment (List<IEquipment> items)
	{
		equipment = new List<IEquipment> ();
		foreach (IEquipment item in items) {
			if (!equipment.Contains (item)) {
				equipment.Add (item);
			}
		}
	}

	/// <summary>
	/// An ID with no matching asset in AssetFinder.AllEquipment is ignored.
	/// </summary>
	public void AddEquipment (string filename)
	{
		EquipmentAsset asset = AssetFinder.AllEquipment.FirstOrDefault (e => e.ID == filename);

		if (asset != null) {
			AddEquipment (asset);
		}
	}

	public void AddEquipment (EquipmentAsset asset)
	{
		if (asset != null) {
			// Instances created here get GenderType.None.
			AddEquipment (Utils.CreateEquipmentInstance (asset, CharacterBody.GenderType.None));
		}
	}

	/// <summary>
	/// Null items and items already in the pool are ignored.
	/// </summary>
	public void AddEquipment (IEquipment item)
	{
		if (item != null && !equipment.Contains (item)) {
			equipment.Add (item);
		}
	}

	public void SellEquipment (Equipment item)
	{
		// Only the first team member found holding the item gives it up.
		Character holderCharacter = team.Where (c => c.Inventory.Contains (item)).FirstOrDefault ();
		if (holderCharacter != null) {
			holderCharacter.RemoveItem (item);
		}

		if (equipment.Contains (item)) {
			equipment.Remove (item);
		}
	}

	public void AddTeam (IEnumerable<Character> characters)
	{
		foreach (Character character in characters) {
			AddTeamMember (character);
		}
	}

	public void AddTeamMember (Character character)
	{
		if (!Team.Contains (character)) {
			Team.Add (character);
		}
	}

	/// <summary>
	/// Returns the argument whether or not it was on the team.
	/// </summary>
	public Character RemoveTeamMember (Character character)
	{
		Team.Remove (character);
		return character;
	}

	/// <summary>
	/// Only characters flagged Dead move to Lost, and Lost is not checked for duplicates.
	/// </summary>
	public Character RemoveDeadTeamMember (Character character)
	{
		Team.Remove (character);
		if (character.Dead) {
			Lost.Add (character);
		}
		return character;
	}

	/// <summary>
	/// Lost and the equipment pool stay as they are.
	/// </summary>
	public void ClearTeam ()
	{
		team.Clear ();
	}


	public void OnSerializing()
	{
	}

	/// <summary>
	/// Lists missing from the saved data come back null, so they are recreated here.
	/// </summary>
	public void OnDeserialized()
	{
		if (team == null) {
			team = new List<Character> ();
		}
		if (lost == null) {
			lost = new List<Character> ();
		}
		if (equipment == null) {
			equipment = new List<IEquipment> ();
		}
	}
}
