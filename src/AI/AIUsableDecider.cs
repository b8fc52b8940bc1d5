/*
 * Chooses one skill or inventory item for an AI character to use, or none. The constructor
 * precomputes the primary target, the good walk options split by whether they end the turn, and
 * the nearby enemies and allies. Decide walks the usables in order and asks TryUsable, which
 * dispatches on each usable's AIDecision to a rule method that returns a Move or null. The first
 * non-null Move wins, and the setup or finisher phase, set from allowSetup, gates most rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AI
{
    public class AIUsableDecider
    {
        private Character character;
        private HitChance target;
        private float chanceOfSafety;
        private IEnumerable<WalkOption> walkOptions;
        private bool isFinisherPhase;
        private WalkOption bestWalkOption;
        private IEnumerable<WalkOption> goodFinishingOptions;
        private IEnumerable<WalkOption> goodSetupOptions;
        private IEnumerable<Character> alliesNearby;
        private IEnumerable<HitChance> allEnemies;
        private IEnumerable<HitChance> enemiesNearby;

        public AIUsableDecider(Character character, IEnumerable<HitChance> targets, float chanceOfSafety, IEnumerable<WalkOption> walkOptions, WalkOption bestWalkOption, bool allowSetup)
        {
            this.character = character;
            // Only the first target is treated as the primary one; it is null when targets is
            // empty, and rules that need it return null.
            target = targets.FirstOrDefault();
            this.chanceOfSafety = chanceOfSafety;
            this.walkOptions = walkOptions;
            this.bestWalkOption = bestWalkOption;
            isFinisherPhase = !allowSetup;
            // Both lists keep only options whose utility exceeds GoodUtility (50); setup options
            // do not end the turn, while finishing options do.
            goodSetupOptions = walkOptions.Where(o => !o.EndsTurn && AIUtil.GetUtility(o) > AITuning.GoodUtility).ToList();
            goodFinishingOptions = walkOptions.Where(o => o.EndsTurn && AIUtil.GetUtility(o) > AITuning.GoodUtility).ToList();
            allEnemies = targets;
            var visibleDistance = character.GetTotalStatValue(PlayerStat.Type.VisibleRange);
            // Enemies whose defend location lies within twice the character's visible range count
            // as nearby.
            enemiesNearby = targets.Where(e => (e.DefendLocation - character.Position).magnitude < visibleDistance * 2);
            alliesNearby = AIUtil.GetVisible(character, character.Tag);
        }

        public Move Decide()
        {
            // Skills come before inventory items, and Distinct drops a usable listed in both, so
            // earlier usables win when several rules would fire.
            foreach (IUsable usable in character.Usables.Concat(character.Inventory.Where(i => i is IUsable).Select(i => i as IUsable)).Distinct())
            {
                Move move = TryUsable(usable);
                if (move != null)
                {
                    return move;
                }
            }
            return null;
        }

        private Move TryUsable(IUsable usable)
        {
            if (!usable.CanUse())
            {
                return null;
            }

            switch (usable.AIDecision)
            {
                case AIDecision.Sentry:
                    return Sentry(usable);
                case AIDecision.RunAndGun:
                    return RunAndGun(usable);
                case AIDecision.FlipTheField:
                    return FlipTheField(usable);
                case AIDecision.EmptyClip:
                    return EmptyClip(usable);
                case AIDecision.Distraction:
                    return Distraction(usable);
                case AIDecision.BoostAim:
                    return BoostAim(usable);
                case AIDecision.Grenade:
                    return Grenade(usable);
                case AIDecision.WarCry:
                    return WarCry(usable);
                case AIDecision.Heal:
                    return Heal(usable);
                case AIDecision.Cutter:
                    return Cutter(usable);
                case AIDecision.None:
                default:
                    return null;
            }
        }

        /// <summary>
        /// Builds the default item move, aimed at the character itself; Heal overrides the target.
        /// </summary>
        private Move MakeDefault(IUsable item)
        {
            return new Move() { Type = MoveType.Item, Item = item, Mover = character, TargetCharacter = character };
        }

        private Move Sentry(IUsable item)
        {
            // Instead of an item move this returns a turn-action attack on the primary target, and
            // only in the setup phase when no good setup walk exists.
            if (!isFinisherPhase && character.CanAttack && target != null && character.Weapon.AmmoLeft > 0 && !goodSetupOptions.Any())
            {
                return new Move() { Mover = character, Type = MoveType.Attack, ActionType = Move.Action.Turn, TargetCharacter = target.Defender, Target = target.Defender.Object.transform.position };
            }
            return null;
        }

        private Move RunAndGun(IUsable item)
        {
            // Fires when no good setup walk exists but at least one good finishing walk does.
            if (!isFinisherPhase && character.CanAttack && character.Weapon.AmmoLeft > 0 && !goodSetupOptions.Any() && goodFinishingOptions.Any())
            {
                return MakeDefault(item);
            }
            return null;
        }

        private Move FlipTheField(IUsable item)
        {
            // Requires the best walk to end the turn and the primary target's hit chance to be
            // below 50.
            if (!character.Dead && !character.HasStatusEffect(CharacterStatus.Effect.Stunned) && !isFinisherPhase && character.CanMove && character.Weapon.AmmoLeft > 0 && bestWalkOption != null && bestWalkOption.EndsTurn && target != null && target.ChanceToHit < AITuning.GoodUtility)
            {
                return MakeDefault(item);
            }
            return null;
        }

        private Move EmptyClip(IUsable item)
        {
            if (isFinisherPhase)
            {
                // Finisher phase only: needs at least three nearby enemies with a hit chance above
                // 50 and at least three rounds left.
                if (enemiesNearby.Count(e => e.ChanceToHit > AITuning.GoodUtility) > 2 && character.CanFire() && character.Weapon.AmmoLeft > 2)
                {
                    return MakeDefault(item);
                }
            }
            return null;
        }

        private Move Distraction(IUsable item)
        {
            // Has no phase check, so it can fire in either phase; it needs at least three nearby
            // enemies, at least three visible allies and armor above 4.
            if (enemiesNearby.Count() > 2 && alliesNearby.Count() > 2 && character.Armor > 4)
            {
                return MakeDefault(item);
            }
            return null;
        }

        private Move BoostAim(IUsable item)
        {
            // The hit chance must lie in 20..70 inclusive and safety must be at least 50.
            if (!isFinisherPhase && character.CanAttack && character.Weapon.AmmoLeft > 0 &&
                target != null && target.ChanceToHit <= 70 && target.ChanceToHit >= AITuning.TerribleShot &&
                chanceOfSafety >= AITuning.GoodUtility)
            {
                return MakeDefault(item);
            }
            return null;
        }

        private Move Cutter(IUsable item)
        {
            // Same as BoostAim, but the hit chance floor is 30 instead of TerribleShot.
            if (!isFinisherPhase && character.CanAttack && character.Weapon.AmmoLeft > 0 &&
                target != null && target.ChanceToHit <= 70 && target.ChanceToHit >= 30 &&
                chanceOfSafety >= AITuning.GoodUtility)
            {
                return MakeDefault(item);
            }
            return null;
        }

        private Move WarCry(IUsable item)
        {
            // First throws if no skill asset has the WarCry decision, so at least one must exist.
            var warCryAsset = AssetFinder.AllSkills.First(s => s.AIDecision == AIDecision.WarCry);

            var allyHealth = alliesNearby.Sum(c => c.Health);
            var enemyHealth = enemiesNearby.Select(e => e.Defender as Character).Sum(c => c.Health);
            // Chargers are visible allies within the war cry's area of effect that do not already
            // carry a WarCry skill as a passive effect.
            var chargers = alliesNearby.Where(c => Vector3.Distance(c.Position, character.Position) <= warCryAsset.Stats.AreaOfAffect).Where(c => !c.PassiveEffects.Any(e => e is Skill && (e as Skill).Asset.AIDecision == AIDecision.WarCry));
            // Example: allied health of 60 against enemy health of 100 gives 60 < 65, so the cry
            // is considered.
            if (allyHealth < enemyHealth * 0.65f)
            {
                // Because && binds tighter than ||, this fires when the only visible ally is the
                // single charger, or when two or more chargers exist.
                if (alliesNearby.Count() == 1 && chargers.Count() == 1 || chargers.Count() > 1)
                {
                    return MakeDefault(item);
                }
            }
            return null;
        }

        private Move Heal(IUsable item)
        {
            // Picks the first visible ally under half of its maximum health.
            var ally = alliesNearby.FirstOrDefault(c => c.Health < c.HealthMax * 0.5f);
            if (ally != null)
            {
                var usable = MakeDefault(item);
                usable.TargetCharacter = ally;
                return usable;
            }
            return null;
        }

        private Move Grenade(IUsable item)
        {
            var grenadeRange = 3;
            if (target == null) return null;
            // The cluster is the nearby enemies whose rounded Chebyshev distance from the primary
            // target is under 3.
            var nearbyEnemies = enemiesNearby.Where(e => Mathf.RoundToInt(AIUtil.ChebyshevDistance(target.DefendLocation, e.DefendLocation)) < grenadeRange).ToList();
            if (isFinisherPhase && nearbyEnemies.Count() > 0)
            {
                // Throws at a lone enemy with a hit chance of 50 or less, or at any cluster of two
                // or more enemies.
                if (allEnemies.Count() == 1 && target.ChanceToHit <= AITuning.GoodUtility || nearbyEnemies.Count() > 1)
                {
                    // Aims at the mean location; for example, enemies at (0,0,0) and (2,0,0) give
                    // (1,0,0).
                    Vector3 midpoint = nearbyEnemies.Select(h => h.DefendLocation).Aggregate(Vector3.zero, (acc, curr) => acc + curr) / nearbyEnemies.Count();

                    // WeaponType is switched to Usable only while the hit chance is computed, so
                    // the chance reflects the usable; it is then restored to Weapon.
                    character.WeaponType = EquipmentType.Usable;
                    var chance = new HitChance() { Attacker = character, DefendLocation = midpoint, IgnoreOverwatch = true }.ChanceToHit;
                    character.WeaponType = EquipmentType.Weapon;
                    if (chance < AITuning.GoodUtility)
                    {
                        return null;
                    }
                    // Aborts if any visible ally stands within 3 units, measured in a straight
                    // line, of the aim point.
                    if (alliesNearby.ToList().Where(e => Vector3.Distance(midpoint, e.Position) <= grenadeRange).Any())
                    {
                        return null;
                    }

                    var usable = new Move() { Type = MoveType.Attack, ActionType = Move.Action.Turn, Mover = character, TargetCharacter = null, Target = midpoint };
                    if (usable.IsValid)
                    {
                        // Events are raised only for a valid move: they switch the area attack off
                        // for the current player with this item and turn the character toward the
                        // aim point.
                        GameEvents.Events.instance.Raise(new GameEvents.ToggleAreaAttackEvent() { Character = ArenaManager.CurrentPlayer, Equipment = item as Equipment, SelectArea = false });
                        GameEvents.Events.instance.Raise(new GameEvents.FaceDirectionEvent() { Character = character, TargetLocation = midpoint });
                        return usable;
                    }
                }
            }
            return null;
        }
    }
}
