/*
 * Binds one Character to the global event bus and turns battle events into changes on that
 * character or into further events. SetCharacter must run before any event arrives, since nearly
 * every handler dereferences the bound character. Some handlers act only when the event names this
 * character; others react to any character, mostly so an idle enemy can wake when it sees or hears
 * something. Attacks, heals, item use, revives and status damage are wrapped in CinematicEvents:
 * OnStart sets AsyncAttacking and OnComplete clears it. Overwatch is split in two: onMoveTo picks
 * a shot point on an enemy's path, and onMoveWaypointReached fires when the mover reaches that
 * point.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
using GameEvents;
using I2.Loc;
using Object = UnityEngine.Object;

public class CharacterApply: MonoBehaviour, ICharacter
{
    /// <summary>
    /// Assigned only in SetCharacter and read by every handler, so an event raised before
    /// SetCharacter would dereference null.
    /// </summary>
    private Character character;
    /// <summary>
    /// Chosen in onMoveTo when an opposing character starts moving. onMoveWaypointReached compares
    /// it with the mover and clears it after the overwatch shot starts.
    /// </summary>
    private Character overwatchTarget;
    /// <summary>
    /// Path point chosen for the overwatch shot. Each reached waypoint is compared with it through
    /// Utils.LessApproximately, not by exact equality.
    /// </summary>
    private Vector3 overwatchShotLocation;
    private bool overwatchAttackInProgress;
    /// <summary>
    /// Set once an enemy has raised EnemyPodAwakeEvent from onDamage. Only onDamage reads it, so
    /// the deferred join checks elsewhere can still raise the wake event again.
    /// </summary>
    private bool hasJoined;

    /// <summary>
    /// Write-only and without backing state: each assignment just raises ShowHitAnimationEvent
    /// carrying the new value.
    /// </summary>
    private bool isHit
    {
        set
        {
            Events.instance.Raise(new GameEvents.ShowHitAnimationEvent(){Character = character, IsHit = value});
        }
    }

    /// <summary>
    /// Reads and writes the character's own flag. Every write raises EnterOverwatchEvent or
    /// ExitOverwatchEvent, even when the value is unchanged, so assigning `overwatch =
    /// character.Overwatch` re-announces the current state.
    /// </summary>
    private bool overwatch
    {
        get { return character.Overwatch; }
        set
        {
            character.Overwatch = value;
            if (value)
            {
                Events.instance.Raise(new GameEvents.EnterOverwatchEvent() {Character = character});
            }
            else
            {
                Events.instance.Raise(new GameEvents.ExitOverwatchEvent() { Character = character } );
            }
        }
    }

    /// <summary>
    /// Subscribes every handler while the component is enabled. OnDisable must remove exactly the
    /// same list, or a disabled or destroyed component would keep receiving events.
    /// </summary>
    private void OnEnable()
    {
        Events.instance.AddListener<GameEvents.SceneStartEvent>(onSceneStart);
        Events.instance.AddListener<GameEvents.JoinBattleEvent>(onJoinBattle);
        Events.instance.AddListener<GameEvents.StartTurnEvent>(onStartTurn);
        Events.instance.AddListener<GameEvents.PostTurnAttackEvent>(onPostTurnAttack);
        Events.instance.AddListener<GameEvents.PostTurnHealEvent>(onPostTurnHeal);
        Events.instance.AddListener<GameEvents.EndTurnEvent>(onEndTurn);
        Events.instance.AddListener<GameEvents.TacticalCompletedEvent>(onTacticalCompleted);
        Events.instance.AddListener<GameEvents.ReadyAttackEvent>(onReadyAttack);
        Events.instance.AddListener<GameEvents.AttackEvent>(onAttack);
        Events.instance.AddListener<GameEvents.UseItemEvent>(onUseItem);
        Events.instance.AddListener<GameEvents.ReloadEvent>(onReload);
        Events.instance.AddListener<GameEvents.MoveToEvent>(onMoveTo);
        Events.instance.AddListener<GameEvents.DamageEvent>(onDamage);
        Events.instance.AddListener<GameEvents.DeathEvent>(onDeath);
        Events.instance.AddListener<GameEvents.ReviveEvent>(onRevive);
        Events.instance.AddListener<GameEvents.AddStatusEffectEvent>(onAddStatusEffect);
        Events.instance.AddListener<GameEvents.ReplaceEquipmentEvent>(onReplaceEquipment);
        Events.instance.AddListener<GameEvents.ToggleAreaAttackEvent>(onToggleAreaAttack);
        Events.instance.AddListener<GameEvents.AreaAttackDisplayEvent>(onAreaAttackDisplay);
        Events.instance.AddListener<GameEvents.AddCompanionEvent>(onAddCompanion);
        Events.instance.AddListener<GameEvents.StatusHealthChangeEvent>(onStatusHealthChange);
        Events.instance.AddListener<GameEvents.EnterOverwatchEvent>(onEnterOverwatch);
        Events.instance.AddListener<GameEvents.EnterDefendEvent>(onEnterDefend);
        Events.instance.AddListener<GameEvents.MoveCompletedEvent>(onMoveCompleted);
        Events.instance.AddListener<GameEvents.DoorOpenedEvent>(onDoorOpened);
        Events.instance.AddListener<GameEvents.MoveWaypointReachedEvent>(onMoveWaypointReached);
        Events.instance.AddListener<GameEvents.AlertLevelChangedEvent>(onAlertLevelChanged);
        Events.instance.AddListener<GameEvents.DispersalOverwatchEvent>(onDispersalOverwatch);
    }

    private void OnDisable()
    {
        Events.instance.RemoveListener<GameEvents.SceneStartEvent>(onSceneStart);
        Events.instance.RemoveListener<GameEvents.JoinBattleEvent>(onJoinBattle);
        Events.instance.RemoveListener<GameEvents.StartTurnEvent>(onStartTurn);
        Events.instance.RemoveListener<GameEvents.PostTurnAttackEvent>(onPostTurnAttack);
        Events.instance.RemoveListener<GameEvents.PostTurnHealEvent>(onPostTurnHeal);
        Events.instance.RemoveListener<GameEvents.EndTurnEvent>(onEndTurn);
        Events.instance.RemoveListener<GameEvents.TacticalCompletedEvent>(onTacticalCompleted);
        Events.instance.RemoveListener<GameEvents.ReadyAttackEvent>(onReadyAttack);
        Events.instance.RemoveListener<GameEvents.AttackEvent>(onAttack);
        Events.instance.RemoveListener<GameEvents.UseItemEvent>(onUseItem);
        Events.instance.RemoveListener<GameEvents.ReloadEvent>(onReload);
        Events.instance.RemoveListener<GameEvents.MoveToEvent>(onMoveTo);
        Events.instance.RemoveListener<GameEvents.DamageEvent>(onDamage);
        Events.instance.RemoveListener<GameEvents.DeathEvent>(onDeath);
        Events.instance.RemoveListener<GameEvents.ReviveEvent>(onRevive);
        Events.instance.RemoveListener<GameEvents.AddStatusEffectEvent>(onAddStatusEffect);
        Events.instance.RemoveListener<GameEvents.ReplaceEquipmentEvent>(onReplaceEquipment);
        Events.instance.RemoveListener<GameEvents.ToggleAreaAttackEvent>(onToggleAreaAttack);
        Events.instance.RemoveListener<GameEvents.AreaAttackDisplayEvent>(onAreaAttackDisplay);
        Events.instance.RemoveListener<GameEvents.AddCompanionEvent>(onAddCompanion);
        Events.instance.RemoveListener<GameEvents.StatusHealthChangeEvent>(onStatusHealthChange);
        Events.instance.RemoveListener<GameEvents.EnterOverwatchEvent>(onEnterOverwatch);
        Events.instance.RemoveListener<GameEvents.EnterDefendEvent>(onEnterDefend);
        Events.instance.RemoveListener<GameEvents.MoveCompletedEvent>(onMoveCompleted);
        Events.instance.RemoveListener<GameEvents.DoorOpenedEvent>(onDoorOpened);
        Events.instance.RemoveListener<GameEvents.MoveWaypointReachedEvent>(onMoveWaypointReached);
        Events.instance.RemoveListener<GameEvents.AlertLevelChangedEvent>(onAlertLevelChanged);
        Events.instance.RemoveListener<GameEvents.DispersalOverwatchEvent>(onDispersalOverwatch);
    }

    /// <summary>
    /// Tracks whether the character stands in a door trigger. Objects on the Door layer count and
    /// all other layers are ignored; this needs a 2D trigger collider on this object.
    /// </summary>
    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.layer == Layers.Door)
        {
            character.InDoor = true;
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if (other.gameObject.layer == Layers.Door)
        {
            character.InDoor = false;
        }
    }

    /// <summary>
    /// Runs the overwatch attack as a coroutine so it can wait frame by frame until the Move is
    /// completed.
    /// </summary>
    private  void onDispersalOverwatch(GameEvents.DispersalOverwatchEvent e)
    {
        if( e.Character == character){
            StartCoroutine(overwatchDispersalAttack(e.Move));
        }
    }

    /// <summary>
    /// Not filtered by character: every bound character updates its alert state from the new level.
    /// </summary>
    private void onAlertLevelChanged(GameEvents.AlertLevelChangedEvent e)
    {
        character.UpdateAlertState(e.AlertLevel);
    }

    /// <summary>
    /// Only an overwatching, living character in battle reacts, and only to a mover from another
    /// team without the NoOverwatch special. A path point becomes a candidate when the event
    /// reports it visible, or always when this character is enemy-side. Candidates need a hit
    /// chance above 30 and must not match the start point. One is then picked at random: for
    /// chances 20, 45, 60 and 10 past the start, the shot lands at the 45 or the 60 point. When
    /// nothing qualifies, the earlier target and location stay as they were.
    /// </summary>
    private void onMoveTo(GameEvents.MoveToEvent e)
    {
        if (BattleManager.InBattle && character.Overwatch && !character.Dead && !character.IsSameTeam(e.Character) && !e.Character.HasSpecial(UsableSpecial.NoOverwatch))
        {
            var path = e.Move.Path.vectorPath;
            var targets = new List<HitChance>();
            
            foreach (var position in path)
            {
                if (e.IsWaypointVisible(position) || character.IsEnemyCharacter)
                {
                    targets.Add(new HitChance(){Attacker = character, DefendLocation = position});
                }
            }

            var hitChance = targets
                .Where(o => o.ChanceToHit > 30 && !Utils.LessApproximately(o.DefendLocation, path.First()))
                .GetRandom();
            
            if (hitChance != null)
            {
                overwatchTarget = e.Character;
                overwatchShotLocation = hitChance.DefendLocation;
                Debug.LogFormat("overwatch on {0} at {1}", overwatchTarget.Name, overwatchShotLocation);
            }            
        }
    }

    /// <summary>
    /// A matching waypoint halts the mover and starts an overwatch cinematic. overwatchTarget is
    /// cleared at once so the same selection cannot fire again at a later waypoint. Otherwise a
    /// Player-tagged mover is checked, by sight only, against this character if it is not yet in
    /// battle.
    /// </summary>
    private void onMoveWaypointReached(GameEvents.MoveWaypointReachedEvent e)
    {
        if (shouldOverwatch(e.Character, e.Waypoint))
        {
            Events.instance.Raise(new GameEvents.MovementStopEvent(){Character = e.Character});
            cinematicAttack(e.Character, GameEvents.Cinematic.Type.Overwatch);
            overwatchTarget = null;
        }
        else
        {
            if (e.Character.CompareTag("Player") && !BattleManager.IsInBattle(character)) checkJoinBattle(e.Character, e.Waypoint, false);
        }       
    }

    /// <summary>
    /// All conditions must hold: this character is overwatching, a target is stored, no
    /// asynchronous attack is running, the mover is that target and still alive, and the waypoint
    /// matches the stored shot point.
    /// </summary>
    private bool shouldOverwatch(Character target, Vector3 waypoint)
    {
        return overwatch
               && overwatchTarget != null
               && !character.AsyncAttacking
               && target == overwatchTarget
               && !overwatchTarget.Dead
               && Utils.LessApproximately(overwatchShotLocation, waypoint);
    }

    /// <summary>
    /// An opened door can expose the current attacker to new sightlines. During the ally turn each
    /// character runs a sight-only join check against that attacker.
    /// </summary>
    private void onDoorOpened(GameEvents.DoorOpenedEvent e)
    {
        if (BattleManager.IsAllyTurn())
        {
            checkJoinBattle(BattleManager.CurrentAttacker, false);
        }
    }

    /// <summary>
    /// Sets the flag directly rather than through the overwatch property. The property would raise
    /// the same EnterOverwatchEvent again from inside its own handler.
    /// </summary>
    private void onEnterOverwatch(GameEvents.EnterOverwatchEvent e)
    {
        if (e.Character == character)
        {
            character.Overwatch = true;
        }
    }

    private void onEnterDefend(GameEvents.EnterDefendEvent e)
    {
        if (e.Character == character)
        {
            character.IsDefending = true;
        }
    }

    /// <summary>
    /// Negative changes are treated as healing and others as damage. The Overclock special's -1
    /// therefore plays a heal cinematic, and its message shows the absolute value, 1.
    /// </summary>
    private void onStatusHealthChange(GameEvents.StatusHealthChangeEvent e)
    {
        if (e.Character == character)
        {
            if (e.HealthChange < 0)
            {
                cinematicHeal(e.HealthChange);
            }
            else
            {
                cinematicDamage(e.HealthChange);
            }
        }
    }

    /// <summary>
    /// Waits one second, then hands the check to PauseActionEvent, so when it runs depends on
    /// whoever handles that event. If this character is a visible enemy at that point,
    /// EnemyVisibleEvent follows two seconds later.
    /// </summary>
    private void onSceneStart(GameEvents.SceneStartEvent e)
    {
        DOVirtual.DelayedCall(1f, () =>
        {
            Events.instance.Raise(new GameEvents.PauseActionEvent()
            {
                Action = () =>
                {
                    if (character.CompareTag("Enemy") && character.IsVisible)
                    {
                        DOVirtual.DelayedCall(2f, () =>
                        {
                            Events.instance.Raise(new GameEvents.EnemyVisibleEvent() {Character = character});
                        });
                    }
                }
            });
        });
    }

    /// <summary>
    /// Plays the joining voice line and reloads, so a new companion starts with a full weapon.
    /// </summary>
    private void onAddCompanion(GameEvents.AddCompanionEvent e)
    {
        if (e.Character == character)
        {
            Events.instance.Raise(new GameEvents.PlayVoiceClipEvent()
            {
                Character = character,
                Phrase = VoicePack.Phrase.AddToTeam
            });
            character.Reload();
        }
    }

    /// <summary>
    /// Turns the character toward the area being previewed.
    /// </summary>
    private void onAreaAttackDisplay (GameEvents.AreaAttackDisplayEvent e)
    {
        if (e.Character == character)
        {
            Events.instance.Raise(new GameEvents.FaceDirectionEvent()
            {
                Character = character,
                TargetLocation = e.Location
            });
        }
    }

    /// <summary>
    /// Stores the selection mode and derives WeaponType from the equipment, or None when there is
    /// none. Entering selection raises AimEvent with aiming on only for a Weapon with a positive
    /// AreaAttackRange. Leaving selection raises no AimEvent.
    /// </summary>
    private void onToggleAreaAttack(GameEvents.ToggleAreaAttackEvent e)
    {
        if (e.Character == character)
        {
            character.IsSelectingArea = e.SelectArea;
            if (e.Equipment == null)
            {
                character.WeaponType = EquipmentType.None;
            }
            else
            {
                character.WeaponType = e.Equipment.Type;
            }
            if(e.SelectArea)
            {
                Events.instance.Raise(new GameEvents.AimEvent()
                {
                    Character = character,
                    IsAiming = character.Weapon is Weapon && (character.Weapon as Weapon).AreaAttackRange > 0
                });
            }
        }
    }

    private void onReplaceEquipment(GameEvents.ReplaceEquipmentEvent e)
    {
        if (character == e.Character)
        {
            character.ReplaceItem(e.ToAdd, e.ToRemove);
        }
    }

    /// <summary>
    /// Each completed move costs at least one movement, so a RequiredMoves of 0 still counts as 1.
    /// With Moves 2, a free step followed by a 2-move run gives 1 + 2 = 3, which reaches the limit.
    /// At the limit the character auto-enters overwatch (OverwatchOnSprint with ammo) or defend
    /// (HunkerDown), in that order of preference. That happens only in battle, outside the title
    /// scene, without RunAndGun, and with no moves left or refunded.
    /// </summary>
    private void onMoveCompleted(GameEvents.MoveCompletedEvent e)
    {
        if (e.Character == character)
        {
            character.MovementsOnTurn += Mathf.Max(1, e.Move.RequiredMoves);
            if (character.MovementsOnTurn >= character.Moves 
                && BattleManager.InBattle 
                && !GameManager.IsTitleScene 
                && !character.HasSpecial(UsableSpecial.RunAndGun) 
                && character.MovesLeft == 0
                && character.InterruptRefund == 0)
            {
                if(character.HasSpecial(UsableSpecial.OverwatchOnSprint) && character.Weapon.AmmoLeft > 0)
                {
                    Events.instance.Raise(new GameEvents.EnterOverwatchEvent() {Character = character});
                }
                else if( character.HasSpecial(UsableSpecial.HunkerDown))
                {
                    Events.instance.Raise(new GameEvents.EnterDefendEvent() {Character = character});
                }
            }
        }
        // Runs for every bound character, not just the mover: any Player-tagged mover triggers a
        // delayed join check that may use hearing.
        if (e.Character != null && e.Character.CompareTag("Player") && e.Character != null) checkJoinBattle(e.Character);
    }

    /// <summary>
    /// Damage to this character plays the hit sequence whatever its tag.
    /// </summary>
    private void onDamage(GameEvents.DamageEvent e)
    {
        if (e.IsDamaged(character))
        {
            StartCoroutine(damageAnimation(e.Attacker, e.GetDamageSummary(character)));
        }

        // A damaged enemy that is outside battle, alive and not yet awake wakes immediately. The
        // else branch also covers an enemy that was not damaged: it wakes if the attack location
        // is within its visible or audible range. hasJoined stops either branch from firing again.
        if (e.IsDamaged(character) && !BattleManager.IsInBattle(character) 
                                   && character.CompareTag("Enemy") 
                                   && !character.Dead
                                   && !hasJoined)
        {
            Debug.LogFormat("{0} is damaged and joining battle", character.Name);
            Events.instance.Raise(new GameEvents.EnemyPodAwakeEvent(){Character = character});
            hasJoined = true;
        }
        else if(character.CompareTag("Enemy") 
                && !character.Dead
                && !hasJoined)
        {
            if (BoardUtility.CanSee(character.Position, e.AttackLocation, character.VisibleRange) || BoardUtility.CanHear(character.Position, e.AttackLocation, character.AudibleRange))
            {
                Debug.LogFormat("{0} sees damage and joining battle", character.Name);
                Events.instance.Raise(new GameEvents.EnemyPodAwakeEvent(){Character = character});
                hasJoined = true;
            }
        }
    }

    /// <summary>
    /// A dying Android enemy first drops its Hair-type part through RemoveEquipmentEvent. The
    /// blobShadow child is then hidden, status effects are cleared and ReallyDead is set.
    /// </summary>
    private void onDeath(GameEvents.DeathEvent e)
    {
        if (e.Character == character)
        {
            if (e.Character.Gender == CharacterBody.GenderType.Android && e.Character.CompareTag("Enemy"))
            {
                IEquipment attachment = character.Parts.Where(p => p.Type == EquipmentType.Hair).FirstOrDefault();
                if(attachment != null)
                {
                    Events.instance.Raise(new GameEvents.RemoveEquipmentEvent()
                    {
                        Character = character,
                        ToRemove = attachment,
                    });
                }
            }
        }
        if (e.Character == character)
        {
            var shadow = Utils.FindTransform(transform, "blobShadow");
            if (shadow != null)
            {
                shadow.gameObject.SetActive(false);
            }
            
            character.ClearAllStatusEffects();
            character.ReallyDead = true;            
        }
    }

    /// <summary>
    /// Restores the blob shadow hidden in onDeath; no other state is reset here.
    /// </summary>
    private void onRevive(GameEvents.ReviveEvent e)
    {
        if (e.Character == character)
        {
            var shadow = Utils.FindTransform(transform, "blobShadow");
            if (shadow != null)
            {
                shadow.gameObject.SetActive(true);
            }
        }        
    }
    
    /// <summary>
    /// A stun applied during this character's own turn ends the turn at once by raising
    /// EndTurnEvent.
    /// </summary>
    private void onAddStatusEffect(GameEvents.AddStatusEffectEvent e)
    {
        if (character == e.Character)
        {
            character.ApplyStatusEffect(e.StatusEffect);
            if (BattleManager.IsTurn(character) && e.Effect == CharacterStatus.Effect.Stunned)
            {
                Events.instance.Raise(new GameEvents.EndTurnEvent() {Character = character});
            }  
        }
    }

    /// <summary>
    /// Revive goes through its own cinematic. Any other type builds a fresh asynchronous attack
    /// Move. The Skip lambda runs at cinematic time and drops the attack below a 30 hit chance, if
    /// either side is dead, or if the weapon cannot fire. The cinematic waits on move.Completed,
    /// which the attack handling is expected to set.
    /// </summary>
    private void onPostTurnAttack(GameEvents.PostTurnAttackEvent e)
    {
        if (character == e.Character)
        {
            Debug.Log(String.Format("{0} executes {1} on {2}", e.Character.Name, e.Type.ToString(), e.Target));
            if (e.Type == GameEvents.Cinematic.Type.Revive)
            {
                cinematicRevive();
                return;
            }
            
            var move = new Move()
            {
                Mover = character,
                TargetCharacter = e.Target,
                Type = MoveType.Attack,
                ActionType = Move.Action.Async,
            };
            
            Events.instance.Raise(new GameEvents.CinematicEvent()
            {
                Cinematic = new GameEvents.Cinematic()
                {
                    CinematicType = e.Type,
                    Origin = character,
                    Targets = new List<IEntity>() {e.Target},
                    OnStart = () =>
                    {
                        if (!character.AsyncAttacking) character.AsyncAttacking = true;
                    },
                    Skip = () => move.HitChance.ChanceToHit < 30 || character.Dead || e.Target.Dead || !character.CanFire(),
                    OnFocus = () =>
                    {
                        Events.instance.Raise(new GameEvents.AttackEvent()
                        {
                            Target = e.Target,
                            Attacker = character,
                            Move = move,
                        });
                    },
                    YieldUntil = () => move.Completed,
                    OnComplete = () => character.AsyncAttacking = false,
                }
            });
        }
    }

    /// <summary>
    /// Routes the post-turn heal amount through the same heal cinematic used for status healing.
    /// </summary>
    private void onPostTurnHeal(GameEvents.PostTurnHealEvent e)
    {
        if (character == e.Character)
        {
            Debug.Log(String.Format("{0} healed for {1}", e.Character.Name, e.Heal.ToString()));
            cinematicHeal(e.Heal);
        }
    }
    
    /// <summary>
    /// On its own turn the character leaves overwatch, which raises ExitOverwatchEvent, and
    /// refreshes its stats. Every character clears its async and firing flags at any turn start.
    /// Each then runs a sight-only join check against the character whose turn begins.
    /// </summary>
    private void onStartTurn(GameEvents.StartTurnEvent e)
    {
        if (e.Character == character)
        {
            overwatch = false;
            refreshStats();
        }
        character.AsyncAttacking = false;
        character.IsFiring = false;
        checkJoinBattle(e.Character, false);
    }

    /// <summary>
    /// Another character's reload is treated as noise, so the join check here may succeed by
    /// hearing as well as sight.
    /// </summary>
    private void onReload(GameEvents.ReloadEvent e)
    {
        if (e.Character == character)
        {
            character.Reload();
            refreshStats();
            Events.instance.Raise(new GameEvents.ShowMessageEvent()
            {
                Receiver = character,
                Message = ScriptLocalization.Reload,
                MessageType = GameEvents.ShowMessageEvent.Type.Skill,
            });
        }
        else
        {
            checkJoinBattle(e.Character, true);
        }
    }

    private void onReadyAttack(GameEvents.ReadyAttackEvent e)
    {
        if (e.Attacker == character)
        {
            cinematicAttack(e.Move, GameEvents.Cinematic.Type.Standard);
        }
    }

    /// <summary>
    /// When this character attacks with a usable weapon, the weapon is consumed. Otherwise only
    /// turn attacks by Characters count, and only while this character is not stunned. The reactive
    /// specials are tried in order and at most one fires: return fire when it is the target,
    /// covering fire when an ally is the target, combined arms when an ally attacks. Overclock then
    /// PowerSurge come last; PowerSurge raises floor(Attack/2), so Attack 5 gives 2, routed to
    /// damage by onStatusHealthChange.
    /// </summary>
    private void onAttack(GameEvents.AttackEvent e)
    {
        if (e.Attacker == character && e.Attacker.Weapon is IUsable)
        {
            character.UseItem((IUsable)e.Attacker.Weapon);
        }
        else if (e.Attacker is Character && e.Move.ActionType == Move.Action.Turn && !character.HasStatusEffect(CharacterStatus.Effect.Stunned))
        {
            if (e.Target == character
                && e.Attacker is Character
                && character.HasSpecial(UsableSpecial.ReturnFireSelf)
                && character.WeaponClasses.Contains(character.Weapon.Class))
            {
                Events.instance.Raise(new GameEvents.RegisterPostTurnEvent()
                {
                    Character = character,
                    Target = (Character) e.Attacker,
                    Type = GameEvents.Cinematic.Type.ReturnFire
                });
            }
            else if (e.Target != null
                     && e.Target is Character
                     && e.Target != character
                     && character.CompareTag(e.Target.Object)
                     && character.HasSpecial(UsableSpecial.ReturnFireAll)
                     && character.WeaponClasses.Contains(character.Weapon.Class))
            {
                Events.instance.Raise(new GameEvents.RegisterPostTurnEvent()
                {
                    Character = character,
                    Target = (Character) e.Attacker,
                    Type = GameEvents.Cinematic.Type.CoveringFire
                });
            }
            else if (e.Attacker != character
                     && character.CompareTag(e.Attacker.Object)
                     && e.Target is Character
                     && character.HasSpecial(UsableSpecial.FireWithAlly)
                     && character.WeaponClasses.Contains(character.Weapon.Class))
            {
                Events.instance.Raise(new GameEvents.RegisterPostTurnEvent()
                {
                    Character = character,
                    Target = (Character)e.Target,
                    Type = GameEvents.Cinematic.Type.CombinedArms
                });
            }
            else if (e.Attacker == character && character.HasSpecial(UsableSpecial.Overclock))
            {
                Events.instance.Raise(new GameEvents.StatusHealthChangeEvent()
                {
                    Character = character,
                    HealthChange = -1,
                });
            }
            else if (e.Attacker == character && character.HasSpecial(UsableSpecial.PowerSurge))
            {
                Events.instance.Raise(new GameEvents.StatusHealthChangeEvent()
                {
                    Character = character,
                    HealthChange = Mathf.FloorToInt(character.Attack / 2f),
                });
            }
        }
        // Every character checks the attacked spot, which may be an empty tile when Target is not
        // a Character, and then the attacker itself.
        checkJoinBattle(e.Target as Character, e.TargetLocation);
        if (e.Target != null && e.Target is Character) checkJoinBattle((Character) e.Attacker);
    }
   
    /// <summary>
    /// Runs at once without the 0.2 second delay, and tests hearing only.
    /// </summary>
    private void checkJoinBattleAudible(Character target)
    {
        if (!BattleManager.IsInBattle(character) && character.CompareTag("Enemy") && !character.Dead && BoardUtility.CanHear(character, target.Position))
        {
            Debug.LogFormat("{0} hears {1} and joining battle", character.Name, target.Name);
            Events.instance.Raise(new GameEvents.EnemyPodAwakeEvent() {Character = character});
        }
    }
    
    /// <summary>
    /// Uses the target's position at call time, so the target must be non-null here.
    /// </summary>
    private void checkJoinBattle(Character target, bool audible = true)
    {
        checkJoinBattle(target, target.Position, audible);
    }

    private void checkJoinBattle(Character target, Vector3 position, bool audible = true)
    {
        StartCoroutine(delayCheckJoinBattle(target, position, audible));
    }

    /// <summary>
    /// The position is fixed when the call is made, but battle membership and death are read after
    /// the 0.2 second wait. With audible set, hearing is tried first and sight second; without it,
    /// only sight. A null target only changes the log text. hasJoined is not set here.
    /// </summary>
    private IEnumerator delayCheckJoinBattle(Character target, Vector3 position, bool audible = true)
    {
        yield return new WaitForSeconds(0.2f);

        if (!BattleManager.IsInBattle(character) && character.CompareTag("Enemy") && !character.Dead)
        {
            if (audible && BoardUtility.CanHear(character, position))
            {
                Debug.LogFormat("{0} hears {1} and joining battle", character.Name, target != null ? target.Name : "enemy");
                Events.instance.Raise(new GameEvents.EnemyPodAwakeEvent() {Character = character});
            }
            else if (BoardUtility.CanSee(character, position))
            {
                Debug.LogFormat("{0} sees {1} and joining battle", character.Name, target != null ? target.Name : "enemy");
                Events.instance.Raise(new GameEvents.EnemyPodAwakeEvent() {Character = character});
            }
        }
    }

    /// <summary>
    /// An EmptyClip item starts its cinematic and is consumed straight away, before the cinematic
    /// reaches focus. Any other item aimed at this character plays a cinematic when a Move is
    /// given. Without one it applies instantly and refreshes stats.
    /// </summary>
    private void onUseItem(GameEvents.UseItemEvent e)
    {
        if (e.Target == character && e.Item.Special == UsableSpecial.EmptyClip)
        {
            cinematicEmptyClip(e.Move);
            character.UseItem(e.Item);
        }
        else if (e.Target == character)
        {
            if (e.Move != null)
            {
                cinematicUseItem(e.Move);
            }
            else
            {
                character.UseItem(e.Item);
                refreshStats();
            }
        }
    }
    
    /// <summary>
    /// A character joining battle turns to face the current player; if this character is the
    /// current player instead, its cache is cleared. Joiners keep any ShowCursor component already
    /// present, and the cursor type follows their side. Any joining enemy, alone or in a pod, is
    /// then tested against this character's hearing.
    /// </summary>
    private void onJoinBattle(GameEvents.JoinBattleEvent e)
    {
        if (e.IsCharacter(character) && !BattleManager.IsInBattle(character))
        {
            Events.instance.Raise(new GameEvents.FaceDirectionEvent()
            {
                Character = character,
                Target = ArenaManager.CurrentPlayer
            });
        }
        else if (character == ArenaManager.CurrentPlayer)
        {
            character.clearCache();
        }

        if (e.IsCharacter(character))
        {
            var showCursor = GetComponent<ShowCursor>();
            if (showCursor == null)
            {
                showCursor = gameObject.AddComponent<ShowCursor>();
            }

            if (character.IsPlayerCharacter)
            {
                showCursor.Type = CustomCursorAsset.CursorType.Interact;
            }
            else if (character.IsEnemyCharacter)
            {
                showCursor.Type = CustomCursorAsset.CursorType.Attack;
            }
        }

        if (e.Character != null && e.Character.CompareTag("Enemy"))
        { 
            checkJoinBattleAudible(e.Character);
        }
        else if (e.Pod != null)
        {
            foreach (var p in e.Pod)
            {
                if (p != null && p.CompareTag("Enemy"))
                {
                    checkJoinBattleAudible(p);
                }
            }
        }
    }

    /// <summary>
    /// Regen queues a 1-point post-turn heal only while below max health, not already Regenerating,
    /// and not deferring. A deferring character also skips EndTurn here.
    /// </summary>
    private void onEndTurn(GameEvents.EndTurnEvent e)
    {
        if (character == e.Character && !character.HasStatusEffect(CharacterStatus.Effect.Regenerating) && character.HasSpecial(UsableSpecial.Regen) && character.Health < character.HealthMax)
        {
            if (!character.IsDeferring)
            {
                Events.instance.Raise(new GameEvents.RegisterPostTurnEvent()
                {
                    Character = character,
                    Target = character,
                    HealAmount = 1,
                });
            }        
        }
        
        if (character == e.Character && !character.IsDeferring)
        {
            character.EndTurn();
        }
    }
    
    /// <summary>
    /// Clears every character's overwatch flag directly, without raising ExitOverwatchEvent.
    /// </summary>
    private void onTacticalCompleted(GameEvents.TacticalCompletedEvent e)
    {
        character.Overwatch = false;
    }

    private void refreshStats()
    {
        Events.instance.Raise(new GameEvents.RefreshStatsEvent() {Entity = character});
    }

    /// <summary>
    /// Companions get a Talk cursor and player characters an Interact cursor. The Companion tag is
    /// checked first, so a Companion-tagged player character gets Talk. The component is added
    /// unconditionally here, while onJoinBattle reuses an existing one.
    /// </summary>
    public void SetCharacter(Character details)
    {
        character = details;
        
        if (character.CompareTag("Companion") || character.IsPlayerCharacter)
        {
            var showCursor = gameObject.AddComponent<ShowCursor>();
            if (character.CompareTag("Companion"))
            {
                showCursor.Type = CustomCursorAsset.CursorType.Talk;
            }
            else if (character.IsPlayerCharacter)
            {
                showCursor.Type = CustomCursorAsset.CursorType.Interact;
            }
        }
    }

    /// <summary>
    /// The item's target is the mover when no target character is given, or the target when it is a
    /// Character. Any other target entity aborts with a warning. Only Skills used by non-player
    /// characters show their name.
    /// </summary>
    private void cinematicUseItem(Move move)
    {
        Character target = null;
        IStats stats = null;
        if (move.TargetCharacter == null)
        {
            target = move.Mover as Character;
        }
        else if (move.TargetCharacter is Character)
        {
            target = move.TargetCharacter as Character;
        }

        if (move.Item is IStats)
        {
            stats = (move.Item as IStats);
        }

        if (target == null)
        {
            Debug.LogWarning("no valid target for item");
            return;
        }

        var message = "";
        if (move.Item is Skill && !move.Mover.IsPlayerCharacter)
        {
            message = (move.Item as Skill).NameDisplay;
        }

        Events.instance.Raise(new GameEvents.CinematicEvent()
        {
            Cinematic = new GameEvents.Cinematic()
            {
                CinematicType = GameEvents.Cinematic.Type.Standard,
                Origin = character,
                Targets = new List<IEntity>() {move.TargetCharacter},
                TargetLocations = new List<Vector3>() {move.Target},
                OnStart = () =>
                {
                    if (!character.AsyncAttacking) character.AsyncAttacking = true;
                },
                TextColor = GameColors.Yellow,
                Message = message,
                OnFocus = () =>
                {
                    // A character-specific skill clip takes priority over the item's own sound;
                    // when neither exists, nothing plays.
                    var clip = character.Voice.GetSkillClip(move.Item.Special);
                    if (clip == null)
                    {
                        clip = move.Item.SoundEffect;
                    }

                    if (clip != null)
                    {
                        SoundManager.PlayClip(clip);
                    }
                    
                    target.UseItem(move.Item);
                    // A positive health stat shows a heal message. Otherwise the revive specials
                    // revive this component's character, not the item's target, and only a
                    // successful Revive raises ReviveEvent.
                    if (move.Item.GetStatValue(PlayerStat.Type.Health) > 0)
                    {
                        Events.instance.Raise(new GameEvents.ShowMessageEvent()
                        {
                            Message = move.Item.GetStatDisplayValue(PlayerStat.Type.Health),
                            MessageType = GameEvents.ShowMessageEvent.Type.Heal,
                            Receiver = target,
                        });
                    }
                    else if (stats != null)
                    {
                        if (stats.HasSpecial(UsableSpecial.Revive) 
                            || stats.HasSpecial(UsableSpecial.Revive1) 
                            || stats.HasSpecial(UsableSpecial.Revive33))
                        {
                            if (character.Revive(move.Item))
                            {
                                Events.instance.Raise(new GameEvents.ReviveEvent() {Character = character});
                            }
                        }                        
                    }

                },
                YieldDelay = 1f, 
                OnComplete = () =>
                {
                    // Marks the move complete after the delay so anything waiting on
                    // move.Completed can proceed.
                    Events.instance.Raise(new GameEvents.RefreshStatsEvent() {Entity = target});
                    move.Completed = true;
                    character.AsyncAttacking = false;
                }
            }
        });
    }

    /// <summary>
    /// Only characters holding one of the three revive specials play the cinematic; the rest just
    /// log.
    /// </summary>
    private void cinematicRevive()
    {
        if (character.HasSpecial(UsableSpecial.Revive)
            || character.HasSpecial(UsableSpecial.Revive1) 
            || character.HasSpecial(UsableSpecial.Revive33))
        {
            Events.instance.Raise(new GameEvents.CinematicEvent()
            {
                Cinematic = new GameEvents.Cinematic()
                {
                    CinematicType = GameEvents.Cinematic.Type.Revive,
                    Origin = character,
                    OnStart = () =>
                    {
                        if (!character.AsyncAttacking) character.AsyncAttacking = true;
                    },
                    OnFocus = () =>
                    {
                        if (character.Revive())
                        {
                            Events.instance.Raise(new GameEvents.ReviveEvent() {Character = character});
                        }
                    },
                    YieldDelay = 1f, 
                    OnComplete = () => character.AsyncAttacking = false,
                }
            });
        }
        else
        {
            Debug.Log("revive interrupted because character can't revive ");
        }
    }

    /// <summary>
    /// Cutscenes skip status damage entirely. Otherwise StatusDamageEvent and the damage number are
    /// raised at focus, with the absolute value shown.
    /// </summary>
    private void cinematicDamage(int toDamage)
    {
        if(GameManager.IsCutscene) return;
        
        Events.instance.Raise(new GameEvents.CinematicEvent()
        {
            Cinematic = new GameEvents.Cinematic()
            {
                CinematicType = GameEvents.Cinematic.Type.Standard,
                Origin = character,
                OnStart = () =>
                {
                    if (!character.AsyncAttacking) character.AsyncAttacking = true;
                },
                OnFocus = () =>
                {
                    Events.instance.Raise(new GameEvents.StatusDamageEvent()
                    {
                        Character = character,
                        Damage = toDamage,
                    });
                    
                    Events.instance.Raise(new GameEvents.ShowMessageEvent()
                    {
                        Receiver = character,
                        MessageType = GameEvents.ShowMessageEvent.Type.Damage,
                        Message = Mathf.Abs(toDamage).ToString()
                    });                    
                },
                YieldDelay = 1f, 
                OnComplete = () => character.AsyncAttacking = false,
            }
        });    
    }
    
        
    /// <summary>
    /// Skipped when the character is already dead. The signed amount is written to Damage, so a
    /// negative value from onStatusHealthChange means healing, while the message shows its absolute
    /// value. Unlike the other cinematics here, no YieldDelay is set.
    /// </summary>
    private void cinematicHeal(int toHeal)
    {
        Events.instance.Raise(new GameEvents.CinematicEvent()
        {
            Cinematic = new GameEvents.Cinematic()
            {
                CinematicType = GameEvents.Cinematic.Type.Standard,
                Origin = character,
                Targets = new List<IEntity>() {character},
                OnStart = () =>
                {
                    if (!character.AsyncAttacking) character.AsyncAttacking = true;
                },
                Skip = () => character.Dead,
                OnFocus = () =>
                {
                    character.Damage = toHeal;
                    Events.instance.Raise(new GameEvents.ShowMessageEvent()
                    {
                        Receiver = character,
                        MessageType = GameEvents.ShowMessageEvent.Type.Heal,
                        Message = Mathf.Abs(toHeal).ToString()
                    });
                    
                    SoundManager.PlayClip(SoundGameEffects.Type.Heal);
                },
                OnComplete = () => character.AsyncAttacking = false,
            }
        });
    }

    private void cinematicEmptyClip(Move move)
    {
        // Targets are fetched once, when the cinematic is raised, and the same list feeds both the
        // cinematic and the EmptyClipEvent queue.
        var targets = ArenaManager.GetEmptyClipTargets(character);
        Events.instance.Raise(new GameEvents.CinematicEvent()
        {
            Cinematic = new GameEvents.Cinematic()
            {
                CinematicType = GameEvents.Cinematic.Type.EmptyClip,
                Origin = character,
                Targets = targets.Cast<IEntity>().ToList(),
                OnStart = () =>
                {
                    if (!character.AsyncAttacking) character.AsyncAttacking = true;
                },
                Skip = () => character.Dead || (!(move.TargetCharacter == null || !move.TargetCharacter.Dead)) || !character.CanFire(),
                OnFocus = () =>
                {
                    Events.instance.Raise(new GameEvents.EmptyClipEvent()
                    {
                        Attacker = character,
                        Targets = new Queue<IEntity>(targets.Cast<IEntity>()),
                        Move = move,
                    });
                },
                YieldUntil = () => move.Completed,
                OnComplete = () => character.AsyncAttacking = false,
            }
        });    
    }

    /// <summary>
    /// The attack is abandoned with the move marked complete when this character is dead, the
    /// target is dead, it is this character's own turn, or it cannot attack. Otherwise it raises
    /// the attack and camera focus, then polls each frame until the attack handling completes the
    /// move. Afterwards it counts an overwatch attack, re-announces the overwatch state and stops
    /// aiming.
    /// </summary>
    private IEnumerator overwatchDispersalAttack(Move move)
    {
        Character target = move.TargetCharacter as Character;
        Debug.LogFormat("dispersal overwatch on {0} can move {1}", target.Name, target.CanMove);
        if (character.Dead || (move.TargetCharacter != null && move.TargetCharacter.Dead) || BattleManager.CurrentAttacker == character || !character.CanAttack)
        {
            move.Completed = true;
            yield break;
        }
            
        if (!character.AsyncAttacking)character.AsyncAttacking = true;
        Events.instance.Raise(new GameEvents.AttackEvent()
        {
            Target = move.TargetCharacter,
            Attacker = character,
            Move = move,
        });

        Events.instance.Raise(new GameEvents.FocusOnTargetEvent()
        {
            OriginEntity = character,
            TargetEntity = move.TargetCharacter,
        });  
        
        while (!move.Completed)
        {
            yield return null;
        }
        
        character.OverwatchAttacks++;
        overwatch = character.Overwatch;
        character.AsyncAttacking = false;
        character.IsFiring = false;
        Events.instance.Raise(new GameEvents.AimEvent(){Character = character, IsAiming = false});    
    }

    /// <summary>
    /// Wraps a bare target into an asynchronous attack Move so overwatch shots follow the same
    /// cinematic path as readied attacks.
    /// </summary>
    private void cinematicAttack(IEntity target, GameEvents.Cinematic.Type type)
    
    {
        var move = new Move()
        {
            Mover = character,
            TargetCharacter = target,
            Type =  MoveType.Attack,
            ActionType = Move.Action.Async,
        };

        cinematicAttack(move, type);
    }

    /// <summary>
    /// Skip has the same rules as the empty-clip cinematic. OnComplete forces the move complete in
    /// case the cinematic ends before the attack does. For Overwatch it also counts the shot and
    /// re-announces whatever overwatch state the character now holds. OnSkipComplete completes the
    /// move as well, so waiters are released when skipped, but it raises no AimEvent.
    /// </summary>
    private void cinematicAttack(Move move, GameEvents.Cinematic.Type type)
    
    {
        Events.instance.Raise(new GameEvents.CinematicEvent()
        {
            Cinematic = new GameEvents.Cinematic()
            {
                CinematicType = type,
                Origin = character,
                Targets = new List<IEntity> { move.TargetCharacter },
                TargetLocations = new List<Vector3> {move.Target},
                OnStart = () =>
                {
                    if (!character.AsyncAttacking) character.AsyncAttacking = true;
                },
                Skip = () => character.Dead ||(!(move.TargetCharacter == null || !move.TargetCharacter.Dead)) || !character.CanFire(),
                OnFocus = () => Events.instance.Raise(new GameEvents.AttackEvent()
                {
                    Target = move.TargetCharacter,
                    Attacker = character,
                    Move = move
                }),
                YieldUntil = () => move.Completed,
                OnComplete = () =>
                {
                    if(!move.Completed) move.Completed = true;
                    if (type == GameEvents.Cinematic.Type.Overwatch)
                    {
                        character.OverwatchAttacks++;
                        overwatch = character.Overwatch;
                    }
                    
                    character.AsyncAttacking = false;
                    character.IsFiring = false;
                    Events.instance.Raise(new GameEvents.AimEvent(){Character = character, IsAiming = false});                        
                },
                OnSkipComplete = () =>
                {
                    if(!move.Completed) move.Completed = true;
                    character.AsyncAttacking = false;
                    character.IsFiring = false;
                }
            }
        });
    }

    /// <summary>
    /// Waits one frame so the damage is applied before Dead is read. A living character shows the
    /// hit for half a second and queues any inflicted status effects. The Mend special queues a
    /// post-turn heal of ceil(20% of damage): 7 damage heals 2, and 1 damage heals 1.
    /// </summary>
    private IEnumerator damageAnimation(IEntity attacker, GameEvents.DamageEvent.DamageSummary attackSummary)

    {
        yield return null; 

        if (!character.Dead)
        {
            isHit = attackSummary.IsHit;
            foreach (var e in attackSummary.Effects)
            {
                Events.instance.Raise(new GameEvents.AddStatusEffectEvent()
                {
                    Character = character,
                    Effect = e
                });
            }
            yield return new WaitForSeconds(0.5f);
            isHit = false;
            if (!GameManager.IsCutscene && character.HasSpecial(UsableSpecial.Mend) && attackSummary.Damage > 0)
            {
                var toHeal = Mathf.CeilToInt(attackSummary.Damage * 0.2f);
                if (toHeal > 0)
                {
                    Events.instance.Raise(new GameEvents.ShowMessageEvent()
                    {
                        Receiver = character,
                        Message = ScriptLocalization.skill_name_mend,
                        MessageType = GameEvents.ShowMessageEvent.Type.Skill,
                    });
                    Events.instance.Raise(new GameEvents.RegisterPostTurnEvent()
                        {
                            Character = character,
                            Target = character,
                            HealAmount = toHeal,
                        }
                    );
                }
            }

            // A damaging hit breaks overwatch a quarter second later. The flag is set directly and
            // ExitOverwatchEvent is raised by hand, followed by a cancel message.
            if (attackSummary.IsHit && attackSummary.Damage > 0 && character.Overwatch)
            {
                yield return new WaitForSeconds(0.25f);
                character.Overwatch = false;
                Events.instance.Raise(new GameEvents.ExitOverwatchEvent() {Character = character});
                Events.instance.Raise(new GameEvents.ShowMessageEvent()
                {
                    Receiver = character,
                    MessageType = GameEvents.ShowMessageEvent.Type.Skill,
                    Message = ScriptLocalization.code_canceled,
                });
            }
        }
    }
}
