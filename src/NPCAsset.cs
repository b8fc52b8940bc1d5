/*
 * Editor-authored data for one NPC: name, dialog text, voice, gender, and fixed and random
 * equipment.
 */
using UnityEngine;

public class NPCAsset : ScriptableObject
{

	public string Name;

	public TextAsset Dialog;

	public VoicePack Voice;

	public CharacterBody.GenderType Gender;

	public EquipmentAsset[] InventoryRand;

	public EquipmentAsset[] Inventory;

}
