/*
 * Non-combat character placed in the scene: its name and dialog come from an NPCAsset, its
 * position from the attached GameObject, and its worn equipment from the Body list that
 * NPCAssembly fills. Combat members return fixed values, so it is never dead, unarmed and unable
 * to take damage. Visibility changes raise a single NPCVisibleEvent the first time the NPC
 * appears.
 */
using System;
using System.Collections.Generic;
using GameEvents;
using UnityEngine;
using Dialog;

public class NPC : IEntity, IPortrait
{
    public NPCAsset Asset;
    public GameObject Object { get; set; }
    /// <summary>
    /// Reads the transform on every call, so Object must be assigned before Position is used.
    /// </summary>
    public Vector3 Position { get { return Object.transform.position; } }
    public bool IsPlayerCharacter { get { return true; } }
    public List<IEquipment> Body;
    public CharacterBody.GenderType Gender;
    public List<IEquipment> Parts { get { return Body; } }
    private DialogTree dialog;
    public DialogTree Dialog
    {
        get
        {
            // Built on first access and then cached; when the asset has no dialog text this stays
            // null, which makes CanInteract false.
            if (dialog == null && Asset.Dialog != null)
            {
                dialog = new DialogTree { DialogAsset = Asset.Dialog };
            }

            return dialog;
        }
    }
    public String Name { get { return Asset.Name; } }
    public Sprite Avatar { get { return null; } }
    public int Attack { get { return 0; } }
    public int Critical { get { return 0;  } }
    public int Armor { get { return 0; } }
    public float Range { get { return 0; } }
    public bool IsDefending
    {
        get 
		{ 
			return false; 
        }
        set
		{
        }
    }
    private bool isVisible;
    private bool hasBeenSeen;
    public bool IsVisible
    {   
        get
        {
            return isVisible; 
        }
        set
        {
            // Only a hidden-to-visible transition counts, so setting true while already visible
            // raises nothing.
            bool visibleChanged = !isVisible && value;
            bool hiddenChanged = isVisible && !value;
            isVisible = value;
            if (!hasBeenSeen && visibleChanged)
            {
                // The event is handed to GameManager.RegisterUnPauseEvent instead of being raised
                // immediately.
                GameManager.RegisterUnPauseEvent(() =>
                {
                    GameEvents.Events.instance.Raise(new NPCVisibleEvent() { NPC = this });
                });
            }

            // Marks the NPC as seen on its first visible assignment, so later hide and show cycles
            // never raise the event again.
            if (!hasBeenSeen && value)
            {
                hasBeenSeen = true;
            }
        }
    }
	public bool IsSelectable { get { return true; } }
	public bool IsDisplayOnly { get { return false; } }
    public bool Dead { get { return false; } }
    public bool ReallyDead { get { return Dead; } }
    public bool CanAttack { get { return false; } }
    public bool CanInteract { get { return Dialog != null; } }
    public bool CanReceiveDamage { get { return false; } }
    public IWeapon Weapon { get { return null; } }
    public StatusEffectStat[] GetAttackEffects()
    {
        return null;
    }

    public int GetEffectDefense(CharacterStatus.Effect effect)
    {
        return 0;
    }

    public int GetTotalStatValue(PlayerStat.Type stat)
    {
        return 0;
    }
}
