/*
 * Resolves one attack against any number of entities and records one DamageSummary per entity.
 * GetDamageSummary accepts only entities that IsDamaged allows. It first makes sure the Target has
 * a summary, then rolls hit or miss, dodge and critical, and works out damage and status effects.
 * The result is stored in attackSummaries, so later calls for the same entity return the same
 * summary. Area membership comes from the AttackArea collider or from bounds built lazily from
 * TargetLocation and the attacker's Area stat. IsKill, IsCritical and IsHit then query the stored
 * summaries, counting only Character entities.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameEvents {
    public class DamageEvent : GameEvent {
        public IEntity Attacker;

        private Vector3 attackLocation;
        /// <summary>
        /// Follows the live Attacker's position; the stored value is returned only when Attacker is
        /// null.
        /// </summary>
        public Vector3 AttackLocation {
            get {
                return (Attacker != null) ? Attacker.Position : attackLocation;
            }
            set {
                attackLocation = value;
            }
        }

        public IEntity Target;
        private Vector3 targetLocation;
        public Vector3 TargetLocation {
            get {
                return (Target != null) ? Target.Position : targetLocation;
            }
            set {
                // Clearing the cached bounds makes the next area check rebuild them around the new
                // location.
                _attackAreaBounds = null;
                targetLocation = value;
            }
        }

        /// <summary>
        /// Stays null until first read. It also stays null while the attacker's Area stat is 0 or
        /// less, in which case it is rebuilt on every read.
        /// </summary>
        private Bounds? _attackAreaBounds;
        private Bounds? attackAreaBounds {
            get {
                if (_attackAreaBounds == null && Attacker.GetTotalStatValue (PlayerStat.Type.Area) > 0) {
                    _attackAreaBounds = StatCalculator.GetAreaAttackBounds (TargetLocation, Attacker);
                }
                return _attackAreaBounds;
            }
        }
        private bool isAttackAreaDefined {
            get {
                // Bullet-spread weapons and attackers without a positive Area stat never use an
                // area, even when AttackArea is set.
                if (Attacker.Weapon.Special == UsableSpecial.BulletSpread || Attacker.GetTotalStatValue (PlayerStat.Type.Area) <= 0) { return false; }
                return (AttackArea != null) || attackAreaBounds != null;
            }
        }
        public Collider2D AttackArea;
        public bool IsSneakAttack;

        /// <summary>
        /// Holds at most one summary per entity, because addEntitySummary looks up the entity
        /// before adding.
        /// </summary>
        private List<DamageSummary> attackSummaries;

        private bool isAreaHit (IEntity entity) {
            return isAreaHit (entity.Position);
        }

        private bool isAreaHit (Vector3 position) {
            if (isAttackAreaDefined) {
                // && binds tighter than ||, so a point inside either the collider or the bounds
                // counts as hit.
                return AttackArea != null && AttackArea.OverlapPoint (position) || attackAreaBounds != null && attackAreaBounds.Value.Contains (position);
            }
            return false;
        }

        private bool isTutorial {
            get {
                return GameState.CurrentMission != null && GameState.CurrentMission.IsTutorial;
            }
        }

        private bool isDemo {
            get { return GameManager.IsDemoScene; }
        }

        private bool canDamage (IEntity entity) {
            // In a tutorial where a team member has died, a non-player attacker can only damage
            // characters whose Health is under 3. Example: defender at 5 health gives false, so
            // the roll is skipped and the result is Miss.
            if (isTutorial && Attacker != null && !Attacker.IsPlayerCharacter && entity as Character != null) {
                if (GameState.Team.Any (c => c.Dead)) {
                    return entity.GetTotalStatValue (PlayerStat.Type.Health) < 3;
                }
            }
            return true;
        }

        private DamageSummary addEntitySummary (IEntity entity) {
            // Recording the Target first lets the EnvironmentDetails check in IsDamaged find the
            // target's cover among the summaries.
            if (Target != null && entity != Target && !attackSummaries.Where(s => s.Entity == Target).Any()) {
                addEntitySummary (Target);
            }
            // An existing summary is returned unchanged. The result is null when IsDamaged rejects
            // the entity.
            var summary = attackSummaries.Where (s => s.Entity == entity).FirstOrDefault ();
            if (summary == null && IsDamaged (entity)) {
                summary = new DamageSummary {
                    HitChance = new HitChance { Attacker = Attacker, Defender = entity },
                    Entity = entity
                };
                attackSummaries.Add (summary);
                // Precedence: a dead entity gets None. In a tutorial, attackers tagged Player
                // always hit. Explosive cover, area damage and environment attackers always hit.
                // Everything else rolls.
                if (entity.Dead) {
                    summary.Result = AttackResult.None;
                } else if (isTutorial && Attacker.Object.CompareTag ("Player")) {
                    summary.Result = AttackResult.Hit;
                } else if (Attacker as ExplosiveCover != null || Attacker as AreaDamage != null || Attacker as EnvironmentDetails != null) {
                    summary.Result = AttackResult.Hit;
                } else {
                    if (canDamage (entity) && isHit (summary.HitChance.ChanceToHit)) {
                        summary.Result = AttackResult.Hit;
                    } else {
                        summary.Result = AttackResult.Miss;
                    }
                    var character = summary.Entity as Character;
                    // A dodge turns a hit into Dodge and happens at most once per character,
                    // because HasDodged is set. It is never rolled in the demo scene or against
                    // stunned characters.
                    if (Balancing.CanEnemyDodge
                        && character != null
                        && !isDemo
                        && summary.IsHit
                        && summary.Entity as Character != null
                        && !character.HasStatusEffect(CharacterStatus.Effect.Stunned)
                        && !character.HasDodged
                        && Utils.PercentChance(summary.HitChance.GetDodgeChance())) {
                        summary.Result = AttackResult.Dodge;
                        character.HasDodged = true;
                    }
                }
                // Enemy character attackers can only crit when Balancing.CanEnemyCritical is set;
                // every other attacker always gets the roll. A failed roll resets a result to Hit.
                if (summary.IsHit) {
                    var attacker = Attacker as Character;
                    if (attacker != null && attacker.IsEnemyCharacter && Balancing.CanEnemyCritical && Utils.PercentChance (summary.HitChance.GetCriticalChance ())) {
                        summary.Result = AttackResult.Critical;
                    } else if (!(attacker != null && attacker.IsEnemyCharacter) && Utils.PercentChance (summary.HitChance.GetCriticalChance ())) {
                        summary.Result = AttackResult.Critical;
                    } else {
                        summary.Result = AttackResult.Hit;
                    }
                    // Damage is computed after the critical roll, so a Critical result reaches
                    // StatCalculator.
                    summary.Damage = getDamage(summary);
                }
            }
            return summary;
        }

        public DamageSummary GetDamageSummary (IEntity entity) {
            return addEntitySummary (entity);
        }

        /// <summary>
        /// The demo scene always hits; otherwise this uses the same best-of-five roll.
        /// </summary>
        public static bool IsAreaHit (HitChance summary) {
            return GameManager.IsDemoScene || isHit (summary.ChanceToHit);
        }

        /// <summary>
        /// Meaningful only after summaries are collected; non-Character entities are ignored.
        /// </summary>
        public bool IsKill () {
            return attackSummaries.Where (s => s.Entity as Character != null && s.Entity.Dead).Any ();
        }

        public bool IsCritical () {
            return attackSummaries.Where (s => s.Entity as Character != null && s.Result == AttackResult.Critical).Any ();
        }

        public bool IsHit () {
            return attackSummaries.Where (s => s.Entity as Character != null && s.Result == AttackResult.Hit).Any ();
        }

        /// <summary>
        /// Checks in order. Null and ReallyDead entities are excluded, and the attacker never hits
        /// itself. The Target always counts, as does anything at TargetLocation's normalized grid
        /// spot. EnvironmentDetails without an area count only if they are a recorded cover.
        /// Otherwise living entities inside the area count.
        /// </summary>
        public bool IsDamaged (IEntity entity) {
            if (entity == null) { return false; }
            if (entity.ReallyDead) { return false; }
            if (Attacker == entity) { return false; }
            if (Target == entity) { return true; }
            if (Utils.Approximately (TargetLocation, BoardManager.instance.GetNormalizedLocation (entity.Position))) {
                return true;
            }
            if (entity as EnvironmentDetails != null && !isAttackAreaDefined) {
                return attackSummaries.Any (s => s.Cover != null && s.Cover.Entity == entity);
            }
            return !entity.Dead && isAreaHit (entity);
        }

        private int getDamage (DamageSummary summary) {
            int damage = 0;
            if (summary.IsHit) {
                // A low-profile character with recorded cover takes 0 damage once. The flag is
                // cleared and the message is set, so the next hit lands normally.
                if (summary.Entity as Character != null && attackSummaries.Where(s => s.Entity == summary.Entity && s.Cover != null).Any ()) {
                    var character = (Character)summary.Entity;
                    if (character.IsLowProfile) {
                        summary.Message = I2.Loc.ScriptLocalization.skill_name_low_profile;
                        character.IsLowProfile = false;
                        return 0;
                    }
                }
                damage = StatCalculator.GetDamage (summary.HitChance.Attacker, summary.Entity, summary.HitChance.Distance, IsSneakAttack, summary.Result == AttackResult.Critical);
            }
            if (summary.IsHit && summary.HitChance.Defender as Character != null) {
                var defender = (Character)summary.HitChance.Defender;
                // Usable weapons supply their own attack effects; otherwise the attacker's effects
                // apply.
                var effects = summary.HitChance.Attacker.Weapon.EquipmentType == EquipmentType.Usable ? summary.HitChance.Attacker.Weapon.GetAttackEffects () : summary.HitChance.Attacker.GetAttackEffects ();
                foreach (var effect in effects) {
                    var defense = defender.GetEffectDefense (effect.Effect) + defender.GetTotalStatValue (PlayerStat.Type.StatusDefenseChance);
                    Debug.LogFormat("apply {0}: attack {1}, defend {2}", effect.Effect, effect.AttackChance, defense);
                    // A defense of 100 or more blocks the effect outright. Example: attack chance
                    // 60 and defense 30 apply the effect only when the 60% roll succeeds and the
                    // 30% roll fails.
                    if (defense < 100) {
                        var attackRoll = Utils.PercentChance (effect.AttackChance);
                        var defendRoll = Utils.PercentChance (defense);
                        if (attackRoll == true && defendRoll == false) {
                            summary.Effects.Add (effect.Effect);
                        }
                    }
                }
            }
            return damage;
        }

        /// <summary>
        /// At 100 or above the result is always a hit, and at 0 always a miss. Otherwise it makes
        /// five Random.Range(0,100) rolls, each 0 to 99, and needs at least 3 below chance.
        /// Example: 70 gives about 84%, 50 gives exactly 50%, and 30 gives about 16%, so odds are
        /// pulled away from the middle.
        /// </summary>
        private static bool isHit (int chance) {
            int attempts = 0;
            int hits = 0;
            if (chance >= 100) {
                Debug.Log("hit summary: 100% chance");
                return true;
            }
            if (chance == 0) {
                Debug.Log("hit summary: 0% chance");
                return false;
            }
            while (attempts < 5) {
                if (Random.Range(0,100) < chance) {
                    hits++;
                }
                attempts++;
            }
            Debug.Log(string.Format("hit summary: {2}% chance, rolls {0}/{1}", hits, attempts, chance));
            return hits > 2;
        }

        public DamageEvent () {
            attackSummaries = new List<DamageSummary> ();
        }

        public class DamageSummary {
            public IEntity Entity;

            private Cover cover;
            public Cover Cover {
                // Read from HitChance, so HitChance must be set before Cover is used.
                get { return HitChance.Cover; }
            }

            public HitChance HitChance;
            public AttackResult Result;
            public int Damage;

            private string message;
            public string Message {
                // An explicit message wins. Otherwise Dodge and Miss show text, and every other
                // result, including None, shows the damage number.
                get {
                    if (string.IsNullOrEmpty (message)) {
                        switch (Result) {
                            case AttackResult.Dodge:
                                return I2.Loc.ScriptLocalization.dodge;
                            case AttackResult.Miss:
                                return I2.Loc.ScriptLocalization.code_hitchance_miss;
                            default:
                                return Damage.ToString ();
                        }
                    }
                    return message;
                }
                set { message = value; }
            }

            public List<CharacterStatus.Effect> Effects;

            public bool IsHit { get {
                    // Critical counts as a hit for damage and effects.
                    return Result == AttackResult.Hit || Result == AttackResult.Critical;
                }
            }
            public DamageSummary () {
                Effects = new List<CharacterStatus.Effect> ();
            }
        }
    }
}
