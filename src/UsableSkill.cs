using UnityEngine;
using Rewired;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using DG.Tweening;

/// <summary>
/// Skill Wrapper
/// </summary>
public class UsableSkill : Skill, IUsable {
    /// <summary>
    /// Subtracted from the asset cooldown. For example, a cooldown of 3 with a reduction of 1 gives
    /// 2.
    /// </summary>
    private int cooldownReduction;
    /// <summary>
    /// Created in loadAsset. Every member that uses it needs the asset loaded first.
    /// </summary>
    private UsableManager mgr;

    /// <summary>
    /// Key for Skill
    /// </summary>
    /// <value>The ID.</value>
    public string ID {
        get { return Asset.name; }
    }

    /// <summary>
    /// Extend the specified item
    /// </summary>
    /// <param name="item">Item.</param>
    public void Extend(IUsable item) {
        // Adds the other item's remaining turns to this one. For example, 2 left plus 3 gives 5.
        mgr.TurnsLeft += item.TurnsLeft;
    }

    /// <summary>
    /// Gets the special properties.
    /// </summary>
    /// <value>The special.</value>
    public UsableSpecial Special {
        get { return Asset.Special; }
    }

    /// <summary>
    /// Gets the AI decision.
    /// </summary>
    /// <value>The AI decision.</value>
    public AI.AIDecision AIDecision {
        get { return Asset.AIDecision; }
    }

    /// <summary>
    /// Gets the sound effect.
    /// </summary>
    /// <value>The sound effect.</value>
    public AudioClip SoundEffect {
        get { return Asset.SoundEffect; }
    }

    /// <summary>
    /// Uses the item instance
    /// </summary>
    public void Use() {
        mgr.Use();
    }

    /// <summary>
    /// Resets the Item
    /// </summary>
    public void Reset() {
        mgr.Reset();
    }

    /// <summary>
    /// Increment the turns
    /// </summary>
    public void Increment() {
        mgr.Increment();
    }

    ///<Summary>
    ///Health Stat
    ///</Summary>
    public int Health {
        get { return GetStatValue(PlayerStat.Type.Health); }
    }

    ///<Summary>
    ///Shots Stat
    ///</Summary>
    public int Shots {
        get { return GetStatValue(PlayerStat.Type.Shots); }
    }

    /// <summary>
    /// Sets the cooldown reduction.
    /// </summary>
    /// <value>The cooldown reduction.</value>
    public int CooldownReduction {
        set {
            // Setting a reduction also resets the remaining cooldown to the full reduced value.
            // With an asset cooldown of 4 and a reduction of 1, CooldownLeft becomes 3 even if it
            // was 0.
            cooldownReduction = value;
            mgr.Cooldown = Cooldown;
        }
    }

    /// <summary>
    /// Cooldown remaining for Usable Items
    /// </summary>
    public int CooldownLeft {
        get { return mgr.Cooldown; }
    }

    /// <summary>
    /// The Cooldown value
    /// </summary>
    public int Cooldown {
        get {
            return Asset.Cooldown - cooldownReduction;
        }
    }

    public int TurnsLeft {
        get { return mgr.TurnsLeft; }
    }

    /// <summary>
    /// Returns if the Usable Item can be used
    /// </summary>
    /// <returns><c>true</c>, if the item can be used, <c>false</c> otherwise.</returns>
    public bool CanUse() {
        // EmptyClip needs at least two targets and an attacker able to fire. RunAndGun and
        // SnapShot are blocked when the attacker has no ammo left. Without a current attacker,
        // only the manager's check applies.
        if (BattleManager.CurrentAttacker != null && Special == UsableSpecial.EmptyClip) {
            if (ArenaManager.GetEmptyClipTargets(BattleManager.CurrentAttacker).Count() < 2)
                return false;
            if (!BattleManager.CurrentAttacker.CanFire())
                return false;
        } else {
            if (Special == UsableSpecial.RunAndGun || Special == UsableSpecial.SnapShot) {
                if (BattleManager.CurrentAttacker != null && BattleManager.CurrentAttacker.Weapon.AmmoLeft == 0) {
                    return false;
                }
            }
        }

        return this.mgr.CanUse();
    }

    /// <summary>
    /// The max number of Usable instance
    /// </summary>
    /// <value>The uses.</value>
    public int MaxUses {
        // The getter reads the asset's uses, but the setter changes the remaining uses, so setting
        // it does not change the value read back.
        get { return Asset.Uses; }
        set { this.mgr.Uses = value; }
    }

    /// <summary>
    /// How many uses the Usable item has left
    /// </summary>
    /// <value>The uses left.</value>
    public int UsesLeft {
        get { return mgr.Uses; }
    }


    /// <summary>
    /// Gets a value indicating whether this <see cref="UsableSkill"/> is all
    /// </summary>
    /// <value><c>true</c> if all; otherwise, <c>false</c>.</value>
    public bool All {
        get { return Asset.All; }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is self.
    /// </summary>
    /// <value><c>true</c> if this instance is self; otherwise, <c>false</c>.</value>
    public bool Self {
        get { return Asset.Self; }
    }

    /// <summary>
    /// Does it require a location to use the skill?
    /// </summary>
    /// <value>Always <c>false</c>.</value>
    public bool RequireLocation {
        // Always false, whatever the asset's RequireLocation is set to.
        get { return false; }
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="UsableSkill"/> is weapon type
    /// </summary>
    /// <value><c>true</c> if is weapon type; otherwise, <c>false</c>.</value>
    public bool IsWeaponType {
        get { return Asset.IsWeaponType; }
    }

    /// <summary>
    /// Init the Skill based on the specified asset
    /// </summary>
    /// <param name="item">Asset.</param>
    override protected void loadAsset(SkillAsset item) {
        base.loadAsset(item);

        // Starts from the reduced cooldown, the asset's turns and the asset's uses.
        this.mgr = new UsableManager() {
            Cooldown = this.Cooldown,
            TurnsLeft = Asset.Turns,
            Uses = Asset.Uses,
        };
    }

}
