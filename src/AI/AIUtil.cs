/*
 * Helpers for the AI's turn planning: they score hit chances, safety and flanking, enumerate
 * reachable tiles, and swap a character's input component between player, AI and follow control.
 * Hit chances are memoised in two static dictionaries, one per (attacker, attack position,
 * defender, defend position) and one per (attacker, attack position) with all enemy chances. Both
 * caches keep their entries until BustHitChanceCaches empties them. The utility scorers read those
 * caches through GetSafetyChance and the target finders, and GetWalkOptions feeds WalkOptions into
 * the same scoring. Path and reachability queries run asynchronously and report through callbacks,
 * so callers must drive the returned coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Pathfinding;
using PreviewLabs;
using UnityEngine;

namespace AI {
	public static class AIUtil {
		/// <summary>
		/// Cache key comparing attacker and defender by reference equality and both positions with
		/// Vector3's approximate equality; the hash XORs the four member hashes, so Attacker and
		/// Defender must be non-null.
		/// </summary>
		private struct HitChanceKey : IEquatable<HitChanceKey> {
			public IEntity Attacker;
			public Vector3 AttackPos;
			public IEntity Defender;
			public Vector3 DefendPos;

			public HitChanceKey(IEntity attacker, Vector3 attackPos, IEntity defender, Vector3 defendPos) {
				this.Attacker = attacker;
				this.AttackPos = attackPos;
				this.Defender = defender;
				this.DefendPos = defendPos;
			}

			public override bool Equals(object b) {
				if (b == null) return false;

				var b1 = (HitChanceKey)b;
				return this.Attacker == b1.Attacker && this.AttackPos == b1.AttackPos && this.Defender == b1.Defender && this.DefendPos == b1.DefendPos;
			}

			public override int GetHashCode() {
				return this.Attacker.GetHashCode() ^ this.AttackPos.GetHashCode() ^ this.Defender.GetHashCode() ^ this.DefendPos.GetHashCode();
			}

			public bool Equals(HitChanceKey b) {
				return this.Attacker == b.Attacker && this.AttackPos == b.AttackPos && this.Defender == b.Defender && this.DefendPos == b.DefendPos;
			}
		};

		/// <summary>
		/// Holds one HitChance per key for as long as the program runs, until BustHitChanceCaches
		/// clears it.
		/// </summary>
		private static Dictionary<HitChanceKey, HitChance> cache = new Dictionary<HitChanceKey, HitChance>();

		/// <summary>
		/// Builds the HitChance with IgnoreOverwatch set on the first request for a key and hands
		/// back that same object on every later request with equal arguments.
		/// </summary>
		public static HitChance GetCachedHitChance(IEntity attacker, Vector3 attackPos, IEntity defender, Vector3 defendPos) {
			var key = new HitChanceKey(attacker, attackPos, defender, defendPos);
			if (!cache.ContainsKey(key)) {
				cache.Add(key, new HitChance {
					Attacker = attacker,
					AttackLocation = attackPos,
					Defender = defender,
					DefendLocation = defendPos,
					IgnoreOverwatch = true
				});
			}

			return cache[key];
		}

		/// <summary>
		/// Key for the per-attacker cache; same equality and hashing scheme as HitChanceKey,
		/// without the defender.
		/// </summary>
		private struct HitChanceTagKey : IEquatable<HitChanceTagKey> {
			public Character Attacker;
			public Vector3 AttackPos;

			public HitChanceTagKey(Character attacker, Vector3 attackPos) {
				this.Attacker = attacker;
				this.AttackPos = attackPos;
			}

			public override bool Equals(object b) {
				if (b == null) return false;

				var b1 = (HitChanceTagKey)b;
				return this.Attacker == b1.Attacker && this.AttackPos == b1.AttackPos;
			}

			public override int GetHashCode() {
				return this.Attacker.GetHashCode() ^ this.AttackPos.GetHashCode();
			}

			public bool Equals(HitChanceTagKey b) {
				return this.Attacker == b.Attacker && this.AttackPos == b.AttackPos;
			}
		};

		private static Dictionary<HitChanceTagKey, Dictionary<Character, HitChance>> tagCache = new Dictionary<HitChanceTagKey, Dictionary<Character, HitChance>>();

		/// <summary>
		/// Stores whatever dictionary ArenaManager.GetEnemyHitChance returns and gives back that
		/// instance on repeat calls, so changes made to it by a caller stay visible to later
		/// callers.
		/// </summary>
		public static Dictionary<Character, HitChance> GetCachedEnemyHitChance(Character attacker, Vector3 attackPos) {
			var key = new HitChanceTagKey(attacker, attackPos);
			if (!tagCache.ContainsKey(key)) {
				tagCache.Add(key, ArenaManager.GetEnemyHitChance(attacker, attackPos));
			}

			return tagCache[key];
		}

		/// <summary>
		/// Both caches must be cleared together, or FindBestTarget and GetSafetyChance would read
		/// chances computed for an earlier board state.
		/// </summary>
		public static void BustHitChanceCaches() {
			cache.Clear();
			tagCache.Clear();
		}

		/// <summary>
		/// Despite the "lowest" names, each candidate keeps the highest ChanceToHit in its group.
		/// Priority: best Distract holder, then best non-turret, then best of all; returns null
		/// when the cache is empty.
		/// </summary>
		public static HitChance FindBestTarget(Character character, Vector3 attackPos) {
			var tagCache = GetCachedEnemyHitChance(character, attackPos);

			HitChance lowestEnemy = null;
			HitChance lowestPlayer = null;
			HitChance highestDistract = null;
			foreach (var tag in tagCache) {
				if (tag.Key.HasSpecial(UsableSpecial.Distract)) {
					if (highestDistract == null || tag.Value.ChanceToHit > highestDistract.ChanceToHit)
						highestDistract = tag.Value;
				}

				if (!tag.Key.IsTurret) {
					if (lowestPlayer == null || tag.Value.ChanceToHit > lowestPlayer.ChanceToHit) lowestPlayer = tag.Value;
				}

				if (lowestEnemy == null || tag.Value.ChanceToHit > lowestEnemy.ChanceToHit) lowestEnemy = tag.Value;
			}

			if (highestDistract != null) return highestDistract;

			if (lowestPlayer != null) return lowestPlayer;

			return lowestEnemy;
		}

		/// <summary>
		/// Same group priority as FindBestTarget, but the filter is different: the second tier is
		/// characters whose FactionAssoc is None, not non-turrets. The whole winning group comes
		/// back sorted by descending ChanceToHit, and the list is empty when there are no
		/// candidates.
		/// </summary>
		public static List<HitChance> FindTargets(Character character, Vector3 attackPos) {
			var tagCache = GetCachedEnemyHitChance(character, attackPos);
			if (tagCache.Where(t => t.Key.HasSpecial(UsableSpecial.Distract)).Any()) {
				return tagCache
				       .Where(t => t.Key.HasSpecial(UsableSpecial.Distract))
				       .OrderByDescending(o => o.Value.ChanceToHit)
				       .Select(kvp => kvp.Value)
				       .ToList();
			}

			if (tagCache.Where(t => t.Key.FactionAssoc == Character.Faction.None).Any()) {
				return tagCache
				       .Where(t => t.Key.FactionAssoc == Character.Faction.None)
				       .OrderByDescending(o => o.Value.ChanceToHit)
				       .Select(kvp => kvp.Value)
				       .ToList();
			}

			if (tagCache.Any()) {
				return tagCache.OrderByDescending(o => o.Value.ChanceToHit)
				               .Select(kvp => kvp.Value)
				               .ToList();
			}

			return new List<HitChance>();
		}

		/// <summary>
		/// Scores staying put: the character's current position is passed both as the attack
		/// position and, through GetSafetyChance with no simulated enemy moves, as the position
		/// whose safety is measured.
		/// </summary>
		public static float GetUtility(Character character, HitChance target) {
			return GetUtility(character, target.DefendLocation, character.Position, target.ChanceToHit, GetSafetyChance(character.Position, character, null));
		}

		public static float GetUtility(WalkOption walkOption) {
			return GetUtility(walkOption.Character, walkOption.TargetPos, walkOption.TilePos, walkOption.ChanceOfHit, walkOption.ChanceOfSafety, walkOption.EndsTurn);
		}

		/// <summary>
		/// Returns AITuning.SquadFlankingBonus when moving to proposedCharacterPos gives a
		/// direction to the target that no nearby visible squad mate shares. This needs either the
		/// current direction to be shared already or the target to be beyond twice the character's
		/// range. Otherwise it returns 1, including when no squad mate passes the filter.
		/// </summary>
		public static float GetSquadFlankingBonus(Character character, Vector3 targetPos, Vector3 proposedCharacterPos) {
			// Squad is the player team for player-tagged characters and the arena enemies
			// otherwise.
			IEnumerable<Character> squad = character.CompareTag("Player") ? (IEnumerable<Character>)GameState.Team : ArenaManager.Enemies;
			squad = squad.Where(c => (object)c != character && c.IsVisible && Vector3.Distance(targetPos, proposedCharacterPos) < c.Range * 2f);
			if (!squad.Any()) return 1f;

			// Directions are compared after 2D normalisation with Mathf.Approximately, so only
			// squad mates on effectively the same bearing count as sharing it.
			var myCurrDir     = Utils.GetNormalizedDirection((Vector2)(targetPos - character.Position));
			var myProposedDir = Utils.GetNormalizedDirection((Vector2)(targetPos - proposedCharacterPos));
			bool currentDirShared = squad.Any(c => {
				var dir = Utils.GetNormalizedDirection((Vector2)(targetPos - c.Position));
				return Mathf.Approximately(myCurrDir.x, dir.x) && Mathf.Approximately(myCurrDir.y, dir.y);
			});
			bool proposedDirShared = squad.Any(c => {
				var dir = Utils.GetNormalizedDirection((Vector2)(targetPos - c.Position));
				return Mathf.Approximately(myProposedDir.x, dir.x) && Mathf.Approximately(myProposedDir.y, dir.y);
			});
			bool needsFlank = currentDirShared || Vector3.Distance(targetPos, character.Position) > character.Range * 2f;
			if (!proposedDirShared && needsFlank) return AITuning.SquadFlankingBonus;

			return 1f;
		}

		/// <summary>
		/// Example: hit 60, safety 40, weight 0.5 gives 50. With endsTurn true and 2 moves left
		/// that halves to 25. Both desperation factors are 1 because 60 and 40 are above 20, so the
		/// result is 25. Any chance at or below 0 zeroes the utility.
		/// </summary>
		private static float GetUtility(Character character, Vector3 targetLocation, Vector3 characterPosition, float newHitChance, float newSafetyChance, bool endsTurn = false) {
			// The flanking multiplier can push the hit chance above 100, so the product is clamped
			// back to 0–100.
			newHitChance = Mathf.Clamp(newHitChance * GetSquadFlankingBonus(character, targetLocation, characterPosition), 0, 100);
			float u = AITuning.GetHitChanceWeight(character);
			float chanceWeight = newHitChance * u + newSafetyChance * (1 - u);
			// Only halves the score when ending the turn would waste a remaining move; with one
			// move left there is no penalty.
			float endMod       = endsTurn && character.MovesLeft > 1 ? 0.5f : 1;
			// Ramps linearly from 0 at a 0% chance to 1 at 20%, so a hit chance of 10 halves the
			// score.
			float hitDesperation    = Mathf.Clamp(Mathf.InverseLerp(0, 20f, newHitChance), 0, 1.0f);
			float safetyDesperation = Mathf.Clamp(Mathf.InverseLerp(0, 20f, newSafetyChance), 0, 1.0f);
			return chanceWeight * endMod * hitDesperation * safetyDesperation;
		}

		/// <summary>
		/// Uses the planned tile of a simulated move when one exists for that entity, so safety can
		/// be judged against where enemies would stand rather than where they are.
		/// </summary>
		private static Vector3 GetSimPosition(IEntity c, Dictionary<IEntity, WalkOption> simPositions) {
			if (simPositions != null && simPositions.ContainsKey(c) && simPositions[c] != null) {
				return simPositions[c].TilePos;
			}

			return c.Position;
		}

		/// <summary>
		/// Mechs and bosses get a fixed 50, and a defender with no visible enemy gets 100.
		/// Otherwise the result averages three parts, each weighted 0.33: 100 minus the mean enemy
		/// hit chance, 100 minus the worst hit chance, and a cover score. The sum is rounded to an
		/// integer.
		/// </summary>
		public static int GetSafetyChance(Vector3 defendPosition, Character defender, Dictionary<IEntity, WalkOption> simEnemyPositions) {
			if (defender.IsMech || defender.IsBoss) {
				return 50;
			}

			var enemies  = ArenaManager.GetEnemies(defender);
			bool anySeen = enemies.Any(c => c.IsVisible);
			if (!anySeen) {
				return 100;
			}

			float totalHitChance = 0;
			float maxHC = 0;
			float totalCover = 0;
			// Example: two enemies with hit chances 40 and 60, each facing cover modifiers summing
			// to -52. The mean part is 50, the worst-case part is 40, and cover is 52/260*100/2
			// per enemy, so 20. The result is round(0.33*(50+40+20)) = 36.
			for (var i = 0; i < enemies.Count; i++) {
				var enemy   = enemies[i];
				var enemyPos = GetSimPosition(enemy, simEnemyPositions);
				var hc = GetCachedHitChance(enemy, enemyPos, defender, defendPosition);
				var cover = CoverGrouping.New(defender, defendPosition, enemyPos);

				// Cover modifiers are negated so that protective (negative) modifiers add to the
				// score; each enemy's share is normalised by 260 and divided by the enemy count
				// before the clamp to 0–100.
				var totalModifier = cover.AllCover.Sum(c => -c.Modifier);
				totalCover += totalModifier / 260f * 100f / enemies.Count;

				var hitChance = hc.ChanceToHit;
				if (hitChance > maxHC) maxHC = hitChance;
				totalHitChance += (float)hitChance / enemies.Count;
			}

			var chance = 100 - totalHitChance;

			var maxChance = 100 - maxHC;
			totalCover = Mathf.Clamp(totalCover, 0, 100);
			return Mathf.RoundToInt(chance * 0.33f + maxChance * 0.33f + totalCover * 0.33f);
		}

		/// <summary>
		/// Runs each option's path coroutine to completion in sequence, forwarding every yielded
		/// value so the caller's coroutine waits on the same frames.
		/// </summary>
		public static IEnumerator ComputePathDistances(this IEnumerable<WalkOption> options) {
			foreach (var o in options) {
				var coroutine = o.ComputePathDistance();
				while (coroutine.MoveNext()) yield return coroutine.Current;
			}
		}

		public static IEnumerator ComputeMoves(this IEnumerable<IMoveOption> options) {
			foreach (var o in options) {
				var coroutine = o.ComputeMove();
				while (coroutine.MoveNext()) yield return coroutine.Current;
			}
		}

		/// <summary>
		/// Reachable nodes are computed twice: once with all remaining moves and once with one
		/// fewer. A node missing from the smaller set needs the final move, and that flag goes to
		/// WalkOption.New as its third argument. The method yields end-of-frame until both
		/// reachability callbacks have filled their results.
		/// </summary>
		public static IEnumerator GetWalkOptions(Character character, Action<IEnumerable<WalkOption>> callback, IEntity target = null) {
			var steps       = Move.MovesToSteps(character, character.MovesLeft);
			var turnSteps   = Move.MovesToSteps(character, Mathf.Clamp(character.MovesLeft - 1, 0, character.MovesLeft));
			IEnumerable<GraphNode> turnOptions = null;
			ILookup<GraphNode, GraphNode> oneMoveOptions = null;
			BoardUtility.ComputeReachable(character.Position, steps, list => { turnOptions = list.ToArray(); });
			BoardUtility.ComputeReachable(character.Position, turnSteps, list => { oneMoveOptions = list.ToLookup(n => n); });
			while (oneMoveOptions == null || turnOptions == null) {
				yield return new WaitForEndOfFrame();
			}

			IEnumerable<WalkOption> walkOptions;
			// The resulting sequence is lazy, so WalkOption.New and the tile check run when the
			// callback enumerates it, not here.
			if (target == null) {
				walkOptions = turnOptions
				              .Distinct()
				              .Select(n => WalkOption.New(character, (Vector3)n.position, !oneMoveOptions.Contains(n)))
				              .Where(o => o.IsValidTile);
			}
			else {
				walkOptions = turnOptions
				              .Distinct()
				              .Select(n => WalkOption.New(character, (Vector3)n.position, !oneMoveOptions.Contains(n), target))
				              .Where(o => o.IsValidTile);
			}

			callback?.Invoke(walkOptions);
		}

		/// <summary>
		/// Asynchronous: the callback gets -1 if pathfinding reports an error, otherwise the number
		/// of points on the path, which is a point count and not a world distance.
		/// </summary>
		public static void GetPathDistance(Vector3 start, Vector3 end, Action<int> callback) {
			AstarPath.StartPath(ABPath.Construct(start, end, p => {
				if (p.error) {
					callback.Invoke(-1);
					return;
				}

				callback.Invoke(p.vectorPath.Count);
			}));
		}

		/// <summary>
		/// Sorts the list in place using WalkOption's own ordering and keeps the first max entries;
		/// an empty list is returned as the same instance.
		/// </summary>
		public static List<WalkOption> DropOptions(List<WalkOption> options, int max = AITuning.MaxOptions) {
			if (options.Count == 0) return options;

			options.Sort();
			return options.Count > 0 ? options.Take(max).ToList() : new List<WalkOption>();
		}

		public static float ChebyshevDistance(Vector3 a, Vector3 b) {
			return Mathf.Max(Mathf.Abs(a.x - b.x), Mathf.Abs(a.y - b.y), Mathf.Abs(a.z - b.z));
		}

		/// <summary>
		/// A position counts as occupied when any battle participant or arena turret stands within
		/// half a unit of it.
		/// </summary>
		public static bool IsOccupied(this Vector3 position) {
			if (BattleManager.Participants.Any(t => { return Vector3.Distance(position, t.Position) < 0.5f; })) return true;

			if (ArenaManager.Turrets.Any(t => { return Vector3.Distance(position, t.Position) < 0.5f; })) return true;

			return false;
		}

		/// <summary>
		/// Fetches any existing EnemyCommander before destroying PlayerInput so it can be reused,
		/// then binds it to the character and raises InputSwitchedEvent.
		/// </summary>
		public static void SwitchOnAI(Character character) {
			var commander = character.Object.GetComponent<EnemyCommander>();
			UnityEngine.Object.Destroy(character.Object.GetComponent<PlayerInput>());
			if (commander == null) commander = character.Object.AddComponent<EnemyCommander>();

			commander.SetCharacter(character);
			GameEvents.Events.instance.Raise(new GameEvents.InputSwitchedEvent { Input = commander, Character = character });
		}

		public static void SwitchOffAI(Character character) {
			var input = character.Object.GetComponent<PlayerInput>();
			UnityEngine.Object.Destroy(character.Object.GetComponent<EnemyCommander>());
			if (input == null) input = character.Object.AddComponent<PlayerInput>();

			input.SetCharacter(character);
			GameEvents.Events.instance.Raise(new GameEvents.InputSwitchedEvent { Input = input, Character = character });
		}

		/// <summary>
		/// A new FollowCommander is bound to the character and raises InputSwitchedEvent only when
		/// it is first added. An existing one just has its follow target replaced.
		/// </summary>
		public static void SwitchOnFollow(Character character, Character toFollow) {
			var input = character.Object.GetComponent<PlayerInput>();
			var fcom  = character.Object.GetComponent<FollowCommander>();
			if (input != null) {
				UnityEngine.Object.Destroy(input);
			}

			var notFollower = false;
			if (fcom == null) {
				fcom = character.Object.AddComponent<FollowCommander>();
				fcom.SetCharacter(character);
				notFollower = true;
			}

			if (fcom != null) {
				fcom.SetFollowTarget(toFollow);
			}

			if (notFollower) {
				GameEvents.Events.instance.Raise(new GameEvents.InputSwitchedEvent { Input = fcom, Character = character });
			}
		}

		/// <summary>
		/// Acts only when a follower is attached or no PlayerInput exists. Then it removes the
		/// follower, ensures a PlayerInput, binds it, and raises InputSwitchedEvent.
		/// </summary>
		public static void SwitchOffFollow(Character character) {
			var fcom  = character.Object.GetComponent<FollowCommander>();
			var input = character.Object.GetComponent<PlayerInput>();
			if (fcom != null || input == null) {
				UnityEngine.Object.Destroy(fcom);
				if (input == null) {
					input = character.Object.AddComponent<PlayerInput>();
				}

				input.SetCharacter(character);
				GameEvents.Events.instance.Raise(new GameEvents.InputSwitchedEvent { Input = input, Character = character });
			}
		}

		/// <summary>
		/// Characters tagged Player, or without an Asset, always get the default. Others get their
		/// own strategy unless it is None.
		/// </summary>
		public static Strategy SafeGetStrategy(Character character, Strategy charStrat, Strategy defaultStrategy) {
			if (character.Asset != null && !character.CompareTag("Player")) {
				if (charStrat == Strategy.None) {
					return defaultStrategy;
				}
				else {
					return charStrat;
				}
			}
			else {
				return defaultStrategy;
			}
		}

		public static StrategyType SafeGetStrategyType(Character character, StrategyType charStrat, StrategyType defaultStrategy) {
			if (character.Asset != null && !character.CompareTag("Player")) {
				if (charStrat == StrategyType.None) {
					return defaultStrategy;
				}
				else {
					return charStrat;
				}
			}
			else {
				return defaultStrategy;
			}
		}

		/// <summary>
		/// Returns false when there is no current map, the tile is unexplored, or any door's block
		/// overlaps the point. It also returns false beside a closed NS door on its north side when
		/// the tile one step north is unexplored.
		/// </summary>
		public static bool IsExploredAndNotDoor(this Vector3 testPos, Door[] allDoors) {
			var map = GameState.CurrentMission?.Map;
			if (map == null) {
				return false;
			}

			if (!map.IsCleared(Map.Layer.Explored, map.WorldToGrid(testPos))) {
				return false;
			}

			if (allDoors.Any(d => d != null && d.Block.OverlapPoint(testPos))) {
				return false;
			}

			if (allDoors.Any(d => d != null
			                      && !d.IsOpen
			                      && d.IsNS
			                      && d.IsPointOnSide(testPos, BoardUtility.North)
			                      && !map.IsCleared(Map.Layer.Explored, map.WorldToGrid(testPos + BoardUtility.North)))) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Half the number of steps a single move allows.
		/// </summary>
		public static float GetMaxDistanceForFollow(Character character) {
			return Move.MovesToSteps(character, 1) / 2;
		}

		/// <summary>
		/// A null whitelist admits every direction and a null blacklist blocks none. Each option is
		/// judged by the direction of the single cover its tile offers for its own character.
		/// </summary>
		public static IEnumerable<WalkOption> FilterCover(this IEnumerable<WalkOption> allCover, Vector3[] whitelist = null, Vector3[] blacklist = null) {
			return allCover
			       .Select(o => new {o, grouping = CoverGrouping . New(o.Character, o.TilePos)})
			       .Select(a => new {a, allowedByWhitelist = whitelist == null || whitelist.Any(dir => a.grouping.GetSingleCover().Direction.Approximately(dir))})
			       .Select(a => new {a, blockedByBlacklist = blacklist != null && blacklist.Any(dir => a.a.grouping.GetSingleCover().Direction.Approximately(dir))})
			       .Where(a => a.a.allowedByWhitelist && !a.blockedByBlacklist)
			       .Select(a => a.a.a.o)
			       .ToList();
		}

		/// <summary>
		/// Membership is decided purely by straight-line distance: anyone on the tagged team within
		/// twice the character's VisibleRange stat is returned.
		/// </summary>
		public static IEnumerable<Character> GetVisible(Character character, string teamTag) {
			var visibleDistance = character.GetTotalStatValue(PlayerStat.Type.VisibleRange);
			var team = ArenaManager.GetTeam(teamTag);
			return team.Where(a => (a.Position - character.Position).magnitude < visibleDistance * 2);
		}
	}
}
