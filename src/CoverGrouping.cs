/*
 * Collects the cover around a defend location, snapped by BoardManager, and rates each piece
 * against one or more attack positions. The attacker-based factories set the attack position,
 * fetch the surrounding cover and rate it once. setCoverUtilization is latched, so it runs at most
 * once per grouping. The character-only factories rate against every nearby enemy through
 * HitChance, keeping the lowest rating per piece, or rate with no attacker when none is in sight.
 * GetSingleCover then picks one piece: highest utilization first, strongest modifier on a tie.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CoverGrouping
{
    private Vector3 _location;
    public Character Character;
    public bool Cache;

    private List<Cover> allCover;
    private Vector3? attackPosition;
    private bool isCoverUtilizationSet;

    /// <summary>
    /// This one static instance is returned whenever no cover is found. Each such call overwrites
    /// its Character, Location and allCover, changing every earlier reference to it, and its attack
    /// position and rating latch carry over between calls.
    /// </summary>
    private static CoverGrouping nullCover = new CoverGrouping();

    public Vector3 Location
    {
        get { return _location; }
        // Every stored location is snapped through BoardManager, so BoardManager.instance must
        // exist before any grouping is built.
        set { _location = BoardManager.instance.GetNormalizedLocation(value); }
    }

    private bool isMoving
    {
        get { return Character != null && Character.IsMoving; }
    }

    public Vector3 AttackPosition
    {
        set
        {
            attackPosition = BoardManager.instance.GetNormalizedLocation(value);
        }
    }

    private void setAllCover()
    {
        allCover = BoardManager.instance.GetSurroundingCover(Location);
    }

    /// <summary>
    /// The latch means that moving the attack position after the first rating does not re-rate
    /// through this method.
    /// </summary>
    private void setCoverUtilization()
    {
        if (allCover != null && !isCoverUtilizationSet)
        {
            foreach (Cover cover in allCover)
            {
                cover.Utilization = getUtilization(cover);
            }
            isCoverUtilizationSet = true;
        }
    }

    /// <summary>
    /// Checks run in this order: a character that cannot use cover is Flanked; no attacker gives
    /// Full; an attacker within 1.5 units of the location gives Flanked; disabled cover gives None.
    /// Otherwise the angle between the direction to the cover and the direction to the attacker
    /// decides. Example: cover due north with the attacker north-east is 45°, so Full; 60° gives
    /// Half; due east is 90°, so Flanked.
    /// </summary>
    private CoverUtilization getUtilization(Cover cover)
    {
        if (Character != null && !Character.CanUseCover)
        {
            return CoverUtilization.Flanked;
        }

        if (attackPosition == null)
        {
            return CoverUtilization.Full;
        }

        if (Vector3.Distance(attackPosition.Value, Location) < 1.5f)
        {
            return CoverUtilization.Flanked;
        }

        var temp = CoverUtilization.None;
        if (IsViewObstructed() || cover.Enabled == false)
        {
            temp = CoverUtilization.None;
        }
        else
        {
            var attackDir = (attackPosition.Value - Location).normalized;
            var angle = Vector3.Angle(Utils.GetNormalizedDirection(cover.Location - Location), attackDir);
            // Cover that touches both tiles is treated as flanked above 35°. Example: cover at
            // (1,0), defender at (0,0), attacker at (1,1) gives a 45° angle, so Flanked.
            if (isCoverPosition(cover) && angle > 35)
            {
                //hack
                temp = CoverUtilization.Flanked;
            }
            else if (angle < 50)
            {
                temp = CoverUtilization.Full;
            }
            else if (angle < 75)
            {
                temp = CoverUtilization.Half;
            }
            else
            {
                temp = CoverUtilization.Flanked;
            }
        }
        return temp;
    }

    /// <summary>
    /// Returns true only when the cover is one cardinal step from both the defender location and
    /// the attack position. It reads attackPosition.Value, so it must only run once an attack
    /// position is set, as getUtilization ensures.
    /// </summary>
    private bool isCoverPosition(Cover cover)
    {
        var isBefore = false;
        var isAfter = false;
        foreach (var dir in BoardUtility.CardinalDirections)
        {
            if (Utils.Approximately(cover.Location + dir, Location))
            {
                isBefore = true;
            }
            if (Utils.Approximately(cover.Location + dir, attackPosition.Value))
            {
                isAfter = true;
            }
        }
        return isBefore && isAfter;
    }

    public bool IsObstructed()
    {
        return attackPosition != null && IsObstructed(attackPosition.Value);
    }

    /// <summary>
    /// Line of sight is judged by BoardManager from the snapped defend location.
    /// </summary>
    public bool IsObstructed(Vector3 temp)
    {
        return BoardManager.instance.HasLineOfSight(Location, temp) == false;
    }

    private bool IsViewObstructed()
    {
        return false;
    }

    /// <summary>
    /// The list is fetched lazily, replaced by an empty list if BoardManager returns null, and
    /// rated on the first read.
    /// </summary>
    public List<Cover> AllCover
    {
        get
        {
            if (allCover == null) { setAllCover(); }
            if (allCover == null) { allCover = new List<Cover>(); }
            setCoverUtilization();
            return allCover;
        }
    }

    /// <summary>
    /// Without an attack position this always reports false. With one, None counts as flanked as
    /// well as Flanked itself.
    /// </summary>
    public bool IsFlanked()
    {
        if (attackPosition != null)
        {
            var cover = GetSingleCover();
            return cover == null || cover.Utilization == CoverUtilization.Flanked
                                 || cover.Utilization == CoverUtilization.None;
        }
        return false;
    }

    /// <summary>
    /// Both the sum and the count are ints, so the division truncates first. Example: -75, -25 and
    /// 0 give -100 / 3 = -33. This reads the field directly, so it returns 0 before the list is
    /// fetched.
    /// </summary>
    public int GetAverageCover()
    {
        if (allCover != null && allCover.Count > 0)
        {
            return Mathf.RoundToInt(allCover.Select(c => c.AverageCoverUtilization).Sum() / allCover.Count);
        }

        return 0;
    }

    /// <summary>
    /// When nothing faces that way, a fresh empty Cover is returned rather than null.
    /// </summary>
    public Cover GetCoverInDirection(Vector3 direction)
    {
        if (allCover != null)
        {
            var cover = allCover.Where(c => c.Direction == direction).FirstOrDefault();
            if (cover != null)
            {
                return cover;
            }
        }

        return new Cover();
    }

    /// <summary>
    /// While the character is moving and an attack position is set, an empty Cover is returned
    /// instead of a real piece.
    /// </summary>
    public Cover GetSingleCover()
    {
        if (attackPosition != null)
        {
            setCoverUtilization();
            if (!isMoving)
            {
                return getBestCover();
            }
            return new Cover();
        }
        return getBestCover();
    }

    /// <summary>
    /// Only pieces with a negative Modifier are candidates, which excludes Flanked and typeless
    /// cover. A higher Utilization value wins; on a tie the more negative modifier wins, e.g. Heavy
    /// (-65) beats Medium (-50) when both are Full.
    /// </summary>
    private Cover getBestCover()
    {
        if (allCover == null)
        {
            return new Cover();
        }

        Cover bestCover = null;
        for (int index = 0; index < allCover.Count; index++)
        {
            if (allCover[index].Modifier < 0)
            {
                if (bestCover == null)
                {
                    bestCover = allCover[index];
                }
                //more protection
                else if (allCover[index].Utilization > bestCover.Utilization)
                {
                    bestCover = allCover[index];
                }
                //same protection here
                else if (allCover[index].Utilization == bestCover.Utilization)
                {
                    if (allCover[index].Modifier < bestCover.Modifier) //larger bonus
                    {
                        bestCover = allCover[index];
                    }
                }
            }
        }

        //nothing found
        if (bestCover == null)
        {
            bestCover = new Cover();
        }
        return bestCover;
    }

    /// <summary>
    /// Dispatches on the runtime type, so a Character gets the overload that checks whether it can
    /// use cover.
    /// </summary>
    public static CoverGrouping New(IEntity entity, Vector3 defendPosition, Vector3 attackPosition)
    {
        if (entity is Character)
        {
            return New((Character)entity, defendPosition, attackPosition);
        }
        else
        {
            return New(defendPosition, attackPosition);
        }
    }

    public static CoverGrouping New(Vector3 defendPosition, Vector3 attackPosition)
    {

        var s = new CoverGrouping();
        s.Location = defendPosition;
        s.AttackPosition = attackPosition;
        s.setAllCover();
        s.setCoverUtilization();
        return s;
    }

    public static CoverGrouping New(Character character, Vector3 defendPosition, Vector3 attackPosition)
    {
        var s = new CoverGrouping
        {
            Location = defendPosition,
            Character = character,
            AttackPosition = attackPosition
        };
        s.setAllCover();
        s.setCoverUtilization();
        return s;
    }

    public static CoverGrouping New(Character character)
    {
        // With two arguments this resolves to the overload with the cache flag, which defaults to
        // false.
        return New(character, character.Position);
    }

    /// <summary>
    /// Returns the shared nullCover when BoardManager reports no surrounding cover. Otherwise it
    /// rates against visible enemies, or with no attacker when none are in sight.
    /// </summary>
    public static CoverGrouping New(Character character, Vector3 defendPosition, bool cache = false)
    {
        var covers = BoardManager.instance.GetSurroundingCover(defendPosition);
        if (covers != null && covers.Count > 0)
        {
            var s = new CoverGrouping();
            s.Location = defendPosition;
            s.Character = character;
            s.Cache = cache;
            // Both rating helpers call setAllCover again, replacing this list with a fresh fetch
            // for the same location.
            s.allCover = covers;

            if (ArenaManager.EnemiesInSight(character))
            {
                setUtilizationForEnemies(s, character.Tag, defendPosition);
            }
            else
            {
                setUtilization(s, defendPosition);
            }

            return s;
        }

        nullCover.Character = character;
        nullCover.Location = defendPosition;
        nullCover.allCover = covers;
        return nullCover;
    }

    /// <summary>
    /// No attack position is set on this path, so each piece rates Full, or Flanked if the
    /// character cannot use cover.
    /// </summary>
    private static void setUtilization(CoverGrouping grouping, Vector3 defendPosition)
    {
        grouping.setAllCover();
        if (grouping.allCover != null)
        {
            foreach (Cover cover in grouping.allCover)
            {
                cover.DefendPosition = defendPosition;
            }
        }
        grouping.setCoverUtilization();
    }

    /// <summary>
    /// The opposing side is chosen by tag: "Player" rates against ArenaManager.Enemies, anything
    /// else against GameState.Team. Enemies are first limited to twice their range from the defend
    /// location, e.g. within 8 units for a range of 4. Each one then gets its own rating pass.
    /// </summary>
    private static void setUtilizationForEnemies(CoverGrouping grouping, string tag, Vector3 defendPosition, bool allEnemies = false)
    {
        grouping.setAllCover();
        foreach (Cover cover in grouping.allCover)
        {
            cover.DefendPosition = defendPosition;
        }

        IEnumerable<Character> enemies = tag == "Player" ? ArenaManager.Enemies : GameState.Team;
        if (enemies != null)
        {
            if (enemies.Count() > 0)
            {
                if (allEnemies == false) //limit enemies
                {
                    var keptEnemies = new List<Character>();
                    foreach (var e in enemies)
                    {
                        if (Vector3.Distance(e.Position, grouping.Location) <= (e.Range * 2))
                        {
                            var chance = new HitChance
                            {
                                Attacker = e,
                                Defender = grouping.Character,
                                DefendLocation = defendPosition,
                                Cache = grouping.Cache,
                            };
                            // The hit chance is evaluated and discarded; only its evaluation is
                            // kept, ahead of reading AttackLocation below.
                            var uselessTemp = chance.ChanceToHit;
                            // Kept enemies must be visible, alive, and have an attack location
                            // within twice their range.
                            if (e.IsVisible && !e.Dead && Vector3.Distance(chance.AttackLocation, defendPosition) < (e.Range * 2))
                            {
                                keptEnemies.Add(e);
                            }
                        }
                    }
                    enemies = keptEnemies;
                }
                else
                {
                    var keptEnemies = new List<Character>();
                    foreach (var e in enemies)
                    {
                        if (e.Dead == false && Vector3.Distance(e.Position, grouping.Location) <= (e.Range * 2))
                        {
                            keptEnemies.Add(e);
                        }
                    }
                    enemies = keptEnemies;
                }
            }

            foreach (Character attacker in enemies)
            {
                var chance = new HitChance
                {
                    Attacker = attacker,
                    Defender = grouping.Character,
                    DefendLocation = defendPosition,
                    Cache = grouping.Cache,
                };
                var useless = chance.ChanceToHit;
                // The grouping keeps the last attacker's location afterwards. This path never sets
                // the rating latch, so the first AllCover read rates once more against that
                // location.
                grouping.AttackPosition = chance.AttackLocation;

                foreach (Cover cover in grouping.allCover)
                {
                    var covu = grouping.getUtilization(cover);
                    // This repeats the setter's own rule, so a piece's totals and average count
                    // only the ratings actually adopted.
                    if ((cover.Utilization == CoverUtilization.None) || covu < cover.Utilization)
                    {
                        cover.Utilization = covu;
                    }
                }
            }
        }
    }
}
