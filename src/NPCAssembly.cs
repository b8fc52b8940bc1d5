/*
 * Builds an NPC from an NPCAsset and a scene GameObject, choosing a random gender when the asset
 * leaves it Null, then dressing the NPC. For each equipment type, every fixed inventory item
 * matching that type and the gender is instantiated. At most one random pick is then added from
 * the random inventory.
 */
using System.Collections.Generic;
using System.Linq;
using GameDataEditor;
using UnityEngine;

public class NPCAssembly
{
    public NPCAsset Asset;
    public GameObject Object;
    private NPC npc;
    /// <summary>
    /// Each call creates a fresh NPC and overwrites the npc field that setEquipment reads, so Body
    /// must exist before setEquipment runs.
    /// </summary>
    public NPC GetNPCCharacter()
    {
        npc = new NPC()
        {
            Asset = Asset,
            Object = Object,
            Gender = Asset.Gender
        };

        if (npc.Gender == CharacterBody.GenderType.Null)
        {
            npc.Gender = CharacterUtils.GetRandomGender();
        }

        npc.Body = new List<IEquipment>();

        setEquipment();

        return npc;
    }

    private void setEquipment()
    {
        var eTypes = getEquipmentTypes();
        for (int i = 0; i < eTypes.Length; i++)
        {
            var type = eTypes[i];
            var equipment = Asset.Inventory.Where(e => e.Type == type && e.HasGender(npc.Gender));
            foreach (EquipmentAsset e in equipment)
            {
                npc.Body.Add(Utils.CreateEquipmentInstance(e, npc.Gender));
            }

            var randEquipment = Asset.InventoryRand.Where(e => e.Type == type && e.HasGender(npc.Gender));
            setRandomEquipment(type, randEquipment);
        }
    }

    //Creates an instance of a random equipment
    private void setRandomEquipment(EquipmentType type, IEnumerable<EquipmentAsset> equipment)
    {
        // An empty match list adds nothing for that type rather than failing.
        if (equipment.Count() > 0)
        {
            npc.Body.Add(Utils.CreateEquipmentInstance(Utils.GetRandom(equipment), npc.Gender));
        }
    }

    private EquipmentType[] getEquipmentTypes()
    {
		return new HashSet<EquipmentType>()
		{
            EquipmentType.Body,
            EquipmentType.Hair,
            EquipmentType.Head,
            EquipmentType.Extra,
            EquipmentType.Armor,
            EquipmentType.Feature,
            EquipmentType.Item,
        }.ToArray();
    }
}
