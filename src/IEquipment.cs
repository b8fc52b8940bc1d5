using UnityEngine;

/// <summary>
/// A piece of equipment a character can carry: weapon, armour, item, usable.
/// </summary>
public interface IEquipment : IItem
{
	EquipmentType Type { get; }
	EquipmentAsset Asset { get; }
	string ID { get; }
	int Tier { get; }
	UsableSpecial Special { get; }
	CharacterBody.GenderType Gender { get; set; }
	string SpriteID { get; }
	Sprite[] Sprites { get; }
	GameObject Prefab { get; }
	float DropRate { get; }
	bool CanEquip(Character character);
}
