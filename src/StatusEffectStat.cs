/*
 * Serializable entry pairing one status effect with attack and defend chances.
 */
using System;
using UnityEngine;
#region StatusEffect

[Serializable]
public class StatusEffectStat
{
    public CharacterStatus.Effect Effect;
	public int AttackChance;
	public int DefendChance;
}

#endregion
