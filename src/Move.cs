/*
 * Describes one action a character takes, such as walking, attacking, using an item or reloading,
 * and works out its cost and whether it may run. Target resolves to a targeted entity's
 * board-normalized position or to a stored point. HitChance is built lazily from the mover, target
 * entity, Target and action type. RequiredMoves and IsValid read the mover's state to price and
 * check the action. StepsToMoves and MovesToSteps convert between path steps and moves using the
 * character's Movement.
 */
using System.Linq;
using UnityEngine;

public class Move
{
    public enum Action
    {
        Turn,
        Async
    }

    public Character Mover;

    public MoveType Type;

    public Action ActionType;

    public IUsable Item;

    IWeapon weapon;

    /// <summary>
    /// A weapon set here overrides the mover's current one; when unset, the mover's weapon is used.
    /// </summary>
    public IWeapon Weapon
    {
        get { return weapon ?? Mover.Weapon; }
        set { weapon = value; }
    }

    public IEntity TargetCharacter;
    Vector3 target;
    public bool Completed;
    public bool WasPaused;

    /// <summary>
    /// With a target entity, returns that entity's current position normalized by the board, so the
    /// target follows it; otherwise returns the stored point, which the setter has already
    /// normalized.
    /// </summary>
    public Vector3 Target
    {
        get
        {
            if (TargetCharacter != null)
            {
                if (TargetCharacter.Object.tag == "Cover")
                {
                    return BoardManager.instance.GetNormalizedLocation(TargetCharacter.Position);
                }
                else
                {
                    return BoardManager.instance.GetNormalizedLocation(TargetCharacter.Position);
                }
            }

            return target;
        }
        set
        {
            target = BoardManager.instance.GetNormalizedLocation(value);
        }
    }

    public Pathfinding.Path Path;

    HitChance hitchance;

    /// <summary>
    /// Built on first read from the mover, target entity, Target and whether the action is async,
    /// then cached, so later changes to those are not reflected until a new value is set.
    /// </summary>
    public HitChance HitChance
    {
        get
        {
            if (hitchance == null)
            {
                hitchance = new HitChance()
                {
                    Attacker = Mover,
                    Defender = TargetCharacter,
                    DefendLocation = Target,
                    AsyncAttack = ActionType == Action.Async
                };
            }
            return hitchance;
        }

        set
        {
            hitchance = value;
        }
    }

    /// <summary>
    /// Any chance to hit below 1 counts as none.
    /// </summary>
    public bool NoChanceToHit
    {
        get { return HitChance.ChanceToHit < 1; }
    }

    public bool OutOfRange
    {
        get { return Mover.Weapon != null && HitChance.OutOfRange; }
    }

    public bool OutOfAmmo
    {
        get { return Mover.Weapon != null && Mover.Weapon.AmmoLeft == 0; }
    }

    int moverSpeed
    {
        get
        {
            if (Mover != null)
            {
                return Mover.GetTotalStatValue(PlayerStat.Type.Speed);
            }

            return 0;
        }
    }

    /// <summary>
    /// True for attacks by a mover with CloseRangeFire but not SnapShot, while CloseCombatAttacks
    /// is still 0, at a rounded distance of at most 2: 2.4 qualifies, while 2.6 rounds to 3 and
    /// does not.
    /// </summary>
    public bool IsCloseCombat
    {
        get
        {
            return Type == MoveType.Attack
                && !Mover.HasSpecial(UsableSpecial.SnapShot)
                && Mover.HasSpecial(UsableSpecial.CloseRangeFire)
                && Mover.CloseCombatAttacks == 0
                && Mathf.Round(HitChance.Distance) <= 2;
        }
    }

    /// <summary>
    /// Returning Mover.MovesLeft means the action uses every remaining move. IsValid's MovesLeft
    /// &gt;= RequiredMoves check then always passes for it, even at zero moves.
    /// </summary>
    public int RequiredMoves
    {
        get
        {
            switch (Type)
            {
                case MoveType.Walk:
                    // The path's point count minus one gives the steps; at least one move is
                    // charged, so a one-point path still costs 1.
                    return Mathf.Max(1, StepsToMoves(Mover, Path.vectorPath.Count - 1));
                case MoveType.Attack:
                    if (Mover.HasSpecial(UsableSpecial.SnapShot))
                    {
                        return 0;
                    }
                    else if (IsCloseCombat)
                    {
                        return 0;
                    }
                    else if (Mover.HasSpecial(UsableSpecial.FireOneAction))
                    {
                        return 1;
                    }

                    // A plain attack uses all remaining moves.
                    return Mover.MovesLeft;
                case MoveType.Defend:
                case MoveType.Overwatch:
                case MoveType.PutOutFire:
                    return Mover.MovesLeft;
                case MoveType.Item:

                    switch (Item.Special)
                    {
                        case UsableSpecial.EmptyClip:
                            return Mover.MovesLeft;
                        case UsableSpecial.Stun:
                        case UsableSpecial.RunAndGun:
                        case UsableSpecial.Sprint:
                        case UsableSpecial.DoubleTap:
                        case UsableSpecial.Aim:
                        case UsableSpecial.SnapShot:
                        case UsableSpecial.Cutter:
                            return 0;
                        default:
                            // Weapon-type items use all remaining moves, self-targeted items are
                            // free, and the rest cost one move.
                            if (Item.IsWeaponType)
                            {
                                return Mover.MovesLeft;
                            }
                            else if (Item.Self)
                            {
                                return 0;
                            }

                            return 1;
                    }

                case MoveType.Reload:
                    // Without a weapon penalty a reload costs 1, or nothing with AutoReload; with
                    // the penalty it takes all remaining moves.
                    if (!Mover.IsWeaponPenalty())
                    {
                        return Mover.HasSpecial(UsableSpecial.AutoReload) ? 0 : 1;
                    }
                    else
                    {
                        return Mover.MovesLeft;
                    }
                default:
                    return 1;
            }
        }
    }

    /// <summary>
    /// CanAttackOnly movers may only attack, defend or overwatch, and CanMoveOnly movers may only
    /// walk. A walk needs a non-empty path, checked before RequiredMoves reads its length. An
    /// attack while on overwatch is valid whatever the moves, hit chance or ammo.
    /// </summary>
    public bool IsValid
    {
        get
        {
            if (Mover.CanAttackOnly && Type != MoveType.Attack && Type != MoveType.Defend && Type != MoveType.Overwatch)
            {
                return false;
            }

            if (Mover.CanMoveOnly && Type != MoveType.Walk)
            {
                return false;
            }

            switch (Type)
            {
                case MoveType.Walk:
                    return Path != null && Path.vectorPath.Count > 0
                        && Mover.MovesLeft >= RequiredMoves;
                case MoveType.Attack:
                    return ((Mover.MovesLeft >= RequiredMoves && !NoChanceToHit && Mover.Weapon.AmmoLeft > 0 && Mover.CanFire())
                        || Mover.Overwatch);
                case MoveType.Item:
                    return Item != null && Mover.MovesLeft >= RequiredMoves;
                default:
                    return Mover.MovesLeft >= RequiredMoves;
            }
        }
    }

    /// <summary>
    /// Rounds partial moves up: at Movement 4, 9 steps need ceil(2.25) = 3 moves.
    /// </summary>
    public static int StepsToMoves(Character character, int steps)
    {
        return Mathf.CeilToInt(steps / (float)character.Movement);
    }

    /// <summary>
    /// The reverse without rounding: at Movement 4, 3 moves give 12 steps.
    /// </summary>
    public static int MovesToSteps(Character character, int moves)
    {
        return character.Movement * moves;
    }

    public override string ToString()
    {
        var moverStr = "Mover=null";
        if (Mover != null)
        {
            moverStr = $"MoverMovesLeft={Mover.MovesLeft} MoverCanAttackOnly={Mover.CanAttackOnly} MoverCanMoveOnly={Mover.CanMoveOnly}";
        }

        var pathStr = "Path=null";
        if (Path != null)
        {
            pathStr = $"PathLength={Path.vectorPath.Count}, start={Path.vectorPath.FirstOrDefault()}, end={Path.vectorPath.LastOrDefault()}";
        }

        if (Type == MoveType.Walk)
        {
            // Placeholder {5} is WasPaused, the last argument, so the placeholder order need not
            // match the argument order.
            return string.Format("[Move] [WALK] destination={0} current={1}, IsPaused={2}, WasPaused={5}, {3}, {4}", Target, Mover.Position, GameManager.IsPaused, moverStr, pathStr, WasPaused);
        }

        return string.Format("[Move] IsValid={0} Type={1} ActionType={2} IsPaused={3} NoChanceToHit={4} Item={5} OutOfRange={6} OutOfAmmo={7} RequiredMoves={8} {9} {10}",
            IsValid, Type, ActionType, GameManager.IsPaused, NoChanceToHit, Item, OutOfRange, OutOfAmmo, RequiredMoves, moverStr, pathStr);
    }
}
