/*
 * Tracks the characters, pods, loot and activation rooms of a tactical level and reacts to game
 * events that change them. One scene instance registers itself in Awake, and static accessors read
 * its lists, returning null or empty results when no instance exists. Static queries build each
 * side's opponents and hit chances in shared scratch buffers that every call clears, so a returned
 * collection stays valid only until the next call of the same kind. Event handlers queue sighting
 * cinematics, wake and disperse enemy pods, raise turret alarms, count loot and combat experience,
 * and raise the end of the mission once no player character in battle is alive.
 */
using GameEvents;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Pathfinding;
using UnityEngine;
using DG.Tweening;
using I2.Loc;

public class ArenaManager : MonoBehaviour {

    /// <summary>
    /// Maps each registered activatable to its room, filled by AddActivationRoom; stays null until
    /// the first registration, and onNodeActivated indexes it directly.
    /// </summary>
    private Dictionary<IActivateable, Room> activationRooms;
    /// <summary>
    /// Groups of non-turret enemies that wake, are sighted and disperse together; null until
    /// AddEnemyPod first runs.
    /// </summary>
    private List<EnemyPod> enemyPods;
	/// <summary>
	/// Turret groups keyed by room, activated as a unit by an alarm; null until AddTurretPod first
	/// runs.
	/// </summary>
	private List<EnemyPod> turretPods;
	private bool hasAlarmTriggered;
	/// <summary>
	/// Target of the most recent MoveToEvent; disperseEnemies forbids this cell so no enemy
	/// disperses onto the spot a player character is heading for.
	/// </summary>
	private Vector3 lastMoveToPos;

	public enum CharacterType {
	    Player,
	    Enemy,
	    Companion
	}

	/// <summary>
	/// Set from SelectEvent and reset to null in OnDisable so a stale target does not outlive the
	/// manager.
	/// </summary>
	public static IEntity CurrentTarget;

	/// <summary>
	/// Reusable scratch buffers with room for 100 entries; each query clears its buffer, so results
	/// are overwritten by the next call rather than allocated anew.
	/// </summary>
	private static List<Character> teamTemp;
	private	static List<Character> enemiesTemp;
	private static List<Character> targetsTemp;
	private static Dictionary<Character, HitChance> hitchanceTemp;
	/// <summary>
	/// Separate from hitchanceTemp because FindBestTargets enumerates the GetEnemyHitChance
	/// dictionary while filling its own result; sharing one buffer would clear the collection being
	/// read.
	/// </summary>
	private static Dictionary<Character, HitChance> hitchanceTempAlt;

	private static Character editorCurrentPlayer;
	/// <summary>
	/// Singleton set in Awake; every static accessor checks it before touching instance lists.
	/// </summary>
	private static ArenaManager instance;

	[SerializeField] 
	private GameObject enemyPrefab;
	
	[SerializeField] 
	private GameObject playerPrefab;
	[SerializeField] 
	private GameObject turretPrefab;

	/// <summary>
	/// Every Enemy-tagged and Turret-tagged character spawned through CreateCharacter, dead ones
	/// included until onDeath removes them a second after a death that cannot be revived.
	/// </summary>
	private List<Character> enemies;
	private List<Character> turrets;
	/// <summary>
	/// Last player-tagged character that attacked or fired an empty clip; receives the kills, hits
	/// and damage credited in onDeath and processHits until another player attack replaces it.
	/// </summary>
	private Character attacker = null;

	private MissionManager missionManager;
    private List<Loot> lootInLevel;
    private Door[] doors;

    /// <summary>
    /// First activatable whose IsGoal is set, or null when none of the registered ones is a goal.
    /// </summary>
    private IActivateable goal
    {
        get { return activationRooms.Keys.FirstOrDefault(a => a.IsGoal); }
    }

	public static Character FindClosestTarget() {
		return FindClosestTarget(CurrentPlayer);
	}

	/// <summary>
	/// Ranks only visible opponents by squared distance, which keeps the same order as real
	/// distance without a square root; returns null when there are no opponents or none is visible.
	/// </summary>
	public static Character FindClosestTarget(Character character) {
		List<Character> enemies = GetEnemies(character.Tag);
		if (enemies.Count() > 0) {
			return enemies.Where(c => c.IsVisible).OrderBy(o => (o.Object.transform.position - character.Position).sqrMagnitude).FirstOrDefault();
		}
		return null;
	}

	/// <summary>
	/// Reach is twice the Range stat: with Range 5, only visible opponents closer than 10 units are
	/// returned, nearest first; without an instance the result is an empty array.
	/// </summary>
	public static Character[] GetEnemiesInRange(Character character) {
        if (Enemies == null) {
            return new Character[0];
        }
		return GetEnemies(character).Where(c => c.IsVisible && Vector3.Distance(character.Position, c.Object.transform.position) < character.GetTotalStatValue(PlayerStat.Type.Range) * 2).OrderBy(o => (o.Object.transform.position - character.Position).sqrMagnitude).ToArray();
	}

	/// <summary>
	/// Tag-based check that ignores turrets, dead characters and distance: any visible living
	/// non-turret opponent counts.
	/// </summary>
	public static bool EnemiesInSight(string tag) {
		foreach (Character enemy in GetEnemies(tag)) {
			if (!enemy.IsTurret && enemy.IsVisible && !enemy.Dead) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Player-tagged characters use the tag check with no range limit; anyone else must have a
	/// visible opponent strictly inside its own VisibleRange.
	/// </summary>
	public static bool EnemiesInSight(Character character) {
		if (character.CompareTag("Player")) {
			return EnemiesInSight("Player");
		} 
		foreach (Character enemy in GetEnemies(character)) {
			if (enemy.IsVisible && Vector3.Distance(enemy.Position, character.Position) < character.VisibleRange) {
				return true;
			}
		}
		return false;
	}

	public static Dictionary<Character, HitChance> FindBestTargets() {
		if (CurrentPlayer != null) {
			return FindBestTargets(CurrentPlayer);
		} else {
			return new Dictionary<Character, HitChance>();
		}
	}
		
	/// <summary>
	/// Keeps living, visible targets with a hit chance above zero, sorted by hit chance descending
	/// and then by squared distance, so of two 60% targets the nearer comes first; entries are
	/// added in that ranked order. The result is the shared hitchanceTempAlt, replaced on the next
	/// call.
	/// </summary>
	public static Dictionary<Character, HitChance> FindBestTargets(Character attacker) {
		if (hitchanceTempAlt == null) {
			hitchanceTempAlt = new Dictionary<Character, HitChance>(100);
		} else {
			hitchanceTempAlt.Clear();
		}
		foreach (KeyValuePair<Character, HitChance> combinedChance in GetEnemyHitChance(attacker).Where(e => !e.Key.Dead).Where(k => k.Value.ChanceToHit > 0 && k.Key.IsVisible).OrderByDescending(o => o.Value.ChanceToHit).ThenBy(o => (attacker.Object.transform.position - o.Key.Object.transform.position).sqrMagnitude)) {
			if (!hitchanceTempAlt.ContainsKey(combinedChance.Key)) {
				hitchanceTempAlt.Add(combinedChance.Key, combinedChance.Value);
			}
		}
		return hitchanceTempAlt;
	}

	public static List<Character> GetEnemies(Character character) {
		return GetEnemies(character.Tag);
	}

    /// <summary>
    /// True if any living opponent of the character both has the location within its VisibleRange
    /// and a line of sight to it on the board.
    /// </summary>
    public static bool CanEnemiesSeeLocation(Vector3 location, Character character) {
        foreach (Character c in GetEnemies(character.Tag)) {
            if (!c.Dead && Vector3.Distance(c.Position, location) <= c.VisibleRange && BoardManager.instance.HasLineOfSight(c.Position, location)) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Player members come from the battle manager's team in battle as it returns them; enemies are
    /// filtered to living ones and turrets to living, activated ones. Any other tag returns an
    /// empty list.
    /// </summary>
    public static List<Character> GetTeam(string teamTag) {
        if (teamTemp == null) {
            teamTemp = new List<Character>(100);
        } else {
            teamTemp.Clear();
        }
		if (teamTag == "Player") {
			teamTemp.AddRange(BattleManager.GetTeamInBattle("Player"));
		} else if (teamTag == "Enemy" && Enemies != null) {
			foreach (Character c in Enemies) {
                if (!c.Dead) {
					teamTemp.Add(c);
				}
			}
		} else if (teamTag == "Turret" && Turrets != null) {
			foreach (Character c in Turrets) {
				if (!c.Dead && c.Activated) {
					teamTemp.Add(c);
				}
			}
		}
		return teamTemp;
	}

	/// <summary>
	/// Each side fights the other two: Player faces Enemy and Turret, Enemy faces Player and
	/// Turret, Turret faces Player and Enemy. Each GetTeam call clears teamTemp, so its contents
	/// are copied by AddRange before the next GetTeam runs. Unknown tags give an empty list.
	/// </summary>
	public static List<Character> GetEnemies(string teamTag) {
        if (enemiesTemp == null) {
            enemiesTemp = new List<Character>(100);
        } else {
            enemiesTemp.Clear();
        }
		if (teamTag == "Player") {
			enemiesTemp.AddRange(GetTeam("Enemy"));
			enemiesTemp.AddRange(GetTeam("Turret"));
		} else if (teamTag == "Enemy") {
			enemiesTemp.AddRange(GetTeam("Player"));
			enemiesTemp.AddRange(GetTeam("Turret"));
		} else if (teamTag == "Turret") {
			enemiesTemp.AddRange(GetTeam("Player"));
			enemiesTemp.AddRange(GetTeam("Enemy"));
		}
		return enemiesTemp;		
	}

	public static Dictionary<Character, HitChance> GetEnemyHitChance(Character attacker) {
		return GetEnemyHitChance(attacker, attacker.Position);
	}

    /// <summary>
    /// Lazily filters the shared hit-chance dictionary to visible targets above 30%, so it must be
    /// enumerated before any other GetEnemyHitChance call clears that dictionary.
    /// </summary>
    public static IEnumerable<Character> GetEmptyClipTargets(Character attacker) {
        return GetEnemyHitChance(attacker).Where(t => t.Key.IsVisible && t.Value.ChanceToHit > 30).Select(t => t.Key);
    }

	/// <summary>
	/// Builds one HitChance per living opponent as seen from attackPosition, which may differ from
	/// the attacker's current spot; the key check keeps a character listed twice from throwing on
	/// Add.
	/// </summary>
	public static Dictionary<Character, HitChance> GetEnemyHitChance(Character attacker, Vector3 attackPosition) {
		if (hitchanceTemp == null) {
			hitchanceTemp = new Dictionary<Character, HitChance>(100);
		} else {
			hitchanceTemp.Clear();
		}
		
		// targetsTemp ends up as the same list object as enemiesTemp, not a copy.
		targetsTemp = GetEnemies(attacker);
		if (targetsTemp != null) {
			foreach (Character target in targetsTemp) {
				if (!target.Dead) {
					if (!hitchanceTemp.ContainsKey(target)) {
						HitChance chance = new HitChance {
							Attacker = attacker,
							AttackLocation = attackPosition,
							Defender = target
						};
						hitchanceTemp.Add(target, chance);
					}
				}
			}
		}
		return hitchanceTemp;
	}
	
	public static List<Character> Enemies {
		get {
			if (instance != null) {
				return instance.enemies;
			} else {
				return null;
			}
		}
	}

	public static List<EnemyPod> EnemyPods {
		get {
			if (instance != null) {
				return instance.enemyPods;
			} else {
				return null;
			}
		}

	}

    /// <summary>
    /// Enemies count as defeated only once every enemy is dead and no turret is at once activated,
    /// visible and alive; inactive or hidden turrets do not block the result.
    /// </summary>
    public static bool AreEnemiesDefeated {
		get {
            if (!Enemies.Any(e => !e.Dead)) {
                return !Turrets.Any(e => e.Activated && e.IsVisible && !e.Dead);
            }
            return false;
		}
	}

    public static bool IsLevelEmpty {
        get { return AreEnemiesDefeated && IsLootCollected; }
	}

	public static List<Character> Turrets {
		get {
			if (instance != null) {
				return instance.turrets;
			} else {
				return null;
			}
		}
		
	}

	/// <summary>
	/// During battle the acting character wins; otherwise the first team member, or null without a
	/// team. The setter discards any value assigned.
	/// </summary>
	public static Character CurrentPlayer {
		get {
			if (BattleManager.InBattle && BattleManager.CurrentAttacker != null) {
                return BattleManager.CurrentAttacker;
            } else if (GameState.Team != null) {
                return GameState.Team.FirstOrDefault();
            } else {
                return null;
            }
		}
		set { }
	}
		
	/// <summary>
	/// Routes by the first character only, so a mixed list follows its first entry; an empty list
	/// makes First throw.
	/// </summary>
	public static void AddPod(List<Character> characters, Room room = null) {
		if (characters.First().IsTurret) {
			AddTurretPod(characters, room);
		} else {
			AddEnemyPod(characters, room);
		}
	}

	/// <summary>
	/// A pod for the same room gains the new characters; with a null room a new pod is always
	/// created. Does nothing before the instance exists.
	/// </summary>
	public static void AddTurretPod(List<Character> characters, Room room = null) {
		if (instance != null) {
			if (instance.turretPods == null) {
				instance.turretPods = new List<EnemyPod>();
			}
			EnemyPod pod = null;
			if (room != null) {
				pod = instance.turretPods.Where(p => p.Room == room).FirstOrDefault();
			}
			if (pod == null) {
				pod = new EnemyPod() {
					Room = room
				};
				instance.turretPods.Add(pod);
			}
			pod.AddEnemies(characters);
		}
	}

	/// <summary>
	/// Same merging rule as turret pods, but empty lists are ignored instead of creating an empty
	/// pod.
	/// </summary>
	public static void AddEnemyPod(List<Character> characters, Room room = null) {
		if (instance != null && characters.Count > 0) {
			if (instance.enemyPods == null) {
				instance.enemyPods = new List<EnemyPod>();
			}
			EnemyPod pod = null;
			if (room != null) {
				pod = instance.enemyPods.Where(p => p.Room == room).FirstOrDefault();
			}
			if (pod == null) {
				pod = new EnemyPod() {
					Room = room
				};
				instance.enemyPods.Add(pod);
			}
			pod.AddEnemies(characters);
		}
	}

	/// <summary>
	/// The first room registered for an activatable wins; later registrations of the same one are
	/// ignored.
	/// </summary>
	public static void AddActivationRoom(IActivateable activateable, Room room) {
		if (instance != null) {
			if (instance.activationRooms == null) {
				instance.activationRooms = new Dictionary<IActivateable, Room>();
			}
			if (!instance.activationRooms.ContainsKey(activateable)) {
				instance.activationRooms.Add(activateable, room);
			}
		}
	}

	/// <summary>
	/// Enemies of the turret faction use turretPrefab when one is assigned and fall back to
	/// enemyPrefab; companions reuse the player prefab with the tag changed to Companion. Null
	/// details return null without spawning.
	/// </summary>
	public static GameObject CreateCharacter(Character details, Vector3 position, CharacterType type) {
		if (details == null) {
			return null;
		}
		if (type == CharacterType.Enemy) {
			if (details.Asset.Faction == Character.Faction.Turrets && instance.turretPrefab) {
				return CreateCharacter(details, position, instance.turretPrefab);
			}
			return CreateCharacter(details, position, instance.enemyPrefab);
		} else if (type == CharacterType.Companion) {
			return CreateCharacter(details, position, instance.playerPrefab, "Companion");
		}
		return CreateCharacter(details, position, instance.playerPrefab);
	}

	/// <summary>
	/// The character is initialized and linked to its object before SetCharacter is sent, and
	/// RequireReceiver makes Unity report an error if no component handles it. The object's final
	/// tag, from the prefab or the override, decides whether it joins the enemies or turrets list;
	/// other tags are not tracked.
	/// </summary>
	public static GameObject CreateCharacter(Character details, Vector3 position, GameObject prefab, string tag = null) {
		details.Initialize();
		GameObject characterObject = Instantiate(prefab, position, Quaternion.identity);
		if (!string.IsNullOrEmpty(tag)) {
			characterObject.tag = tag;
		}
		details.Object = characterObject;
		characterObject.SendMessage("SetCharacter", details, SendMessageOptions.RequireReceiver);
		characterObject.SendMessage("SetPatrolling", false, SendMessageOptions.DontRequireReceiver);
		if (instance != null) {
			if (characterObject.CompareTag("Enemy")) {
				instance.enemies.Add(details);
			} else if (characterObject.CompareTag("Turret")) {
				instance.turrets.Add(details);
			}
		}
		return characterObject;
	}

    private List<MissionReward> lootPickedUp
    {
        get { return GameState.CurrentMission.LootPickedUp; }
    }

    /// <summary>
    /// Null outside a mission, so lookups on it need a current mission.
    /// </summary>
    private Dictionary<Character, Mission.Experience> experiences
    {
        get { return GameState.CurrentMission != null ? GameState.CurrentMission.Experiences : null; }
    }

	/// <summary>
	/// A second manager destroys its own object and returns before creating lists, leaving the
	/// first instance in charge.
	/// </summary>
	private void Awake() {
		
		if (instance == null) {
			instance = this;
		} else if (instance != this) {
			Destroy (gameObject);
			return;
		}
		
		enemies = new List<Character>();
		turrets = new List<Character>();
		missionManager = FindObjectOfType<MissionManager>();
	}
		
	/// <summary>
	/// Each subscription here has a matching removal in OnDisable; a handler added to one list and
	/// not the other would keep a destroyed manager receiving events.
	/// </summary>
	private void OnEnable() {
		Events.instance.AddListener<SceneWasLoadedEvent>(onSceneWasLoaded);
		Events.instance.AddListener<DamageEvent>(onDamage);
		Events.instance.AddListener<DeathEvent>(onDeath);
		Events.instance.AddListener<AttackEvent>(onAttack);
		Events.instance.AddListener<EmptyClipEvent>(onEmptyClip);
		Events.instance.AddListener<StartTurnEvent>(onStartTurn);
		Events.instance.AddListener<CollectLootEvent>(onCollectLoot);
        Events.instance.AddListener<DropLootEvent>(onDropLoot);
        Events.instance.AddListener<JoinBattleEvent>(onJoinBattle);
        Events.instance.AddListener<AlarmTriggeredEvent>(onAlarmTriggered);
        Events.instance.AddListener<EnemyVisibleEvent>(onEnemyVisible);
        Events.instance.AddListener<LootVisibleEvent>(onLootVisible);
        Events.instance.AddListener<NodeActivatedEvent>(onNodeActivated);
        Events.instance.AddListener<NodeRegisterEvent>(onNodeRegister);
        Events.instance.AddListener<NodeVisibleEvent>(onNodeVisible);
        Events.instance.AddListener<UnlockableUnlockedEvent>(onDoorUnlocked);
        Events.instance.AddListener<NPCVisibleEvent>(onNPCVisible);
        Events.instance.AddListener<MoveToEvent>(onMoveTo);
        Events.instance.AddListener<EnemyPodAwakeEvent>(onEnemyPodAwake);
		Events.instance.AddListener<CheckEnemyPodAlertedEvent>(onCheckEnemyPodAlerted);
		// Hooks the pathfinding pre-scan so grid graphs are adjusted before every scan.
		AstarPath.OnPreScan += onPreScan;
	}

	private void OnDisable() {
		Events.instance.RemoveListener<SceneWasLoadedEvent>(onSceneWasLoaded);
		Events.instance.RemoveListener<DamageEvent>(onDamage);
		Events.instance.RemoveListener<DeathEvent>(onDeath);
		Events.instance.RemoveListener<AttackEvent>(onAttack);
		Events.instance.RemoveListener<EmptyClipEvent>(onEmptyClip);
		Events.instance.RemoveListener<StartTurnEvent>(onStartTurn);
		Events.instance.RemoveListener<CollectLootEvent>(onCollectLoot);
        Events.instance.RemoveListener<DropLootEvent>(onDropLoot);
        Events.instance.RemoveListener<JoinBattleEvent>(onJoinBattle);
		Events.instance.RemoveListener<AlarmTriggeredEvent>(onAlarmTriggered);
        Events.instance.RemoveListener<EnemyVisibleEvent>(onEnemyVisible);
        Events.instance.RemoveListener<LootVisibleEvent>(onLootVisible);
        Events.instance.RemoveListener<NodeActivatedEvent>(onNodeActivated);
        Events.instance.RemoveListener<NodeRegisterEvent>(onNodeRegister);
        Events.instance.RemoveListener<NodeVisibleEvent>(onNodeVisible);
		Events.instance.RemoveListener<UnlockableUnlockedEvent>(onDoorUnlocked);
        Events.instance.RemoveListener<NPCVisibleEvent>(onNPCVisible);
        Events.instance.RemoveListener<MoveToEvent>(onMoveTo);
        Events.instance.RemoveListener<EnemyPodAwakeEvent>(onEnemyPodAwake);
		Events.instance.RemoveListener<CheckEnemyPodAlertedEvent>(onCheckEnemyPodAlerted);
		AstarPath.OnPreScan -= onPreScan;
		CurrentTarget = null;
	}

	private void Start() {

    }

	/// <summary>
	/// Lets only one sighting cinematic run at a time; further sightings wait in sightedQueue until
	/// OnComplete resets it.
	/// </summary>
	private bool isShowingPod = false;
	private List<Character> sightedQueue;

	/// <summary>
	/// A call made while a sighting is already showing does nothing, but its enemy stays queued and
	/// can be picked by the running cinematic. If the player's active character is walking,
	/// movement is interrupted once the game unpauses.
	/// </summary>
	private IEnumerator handleEnemySighting(Character sightedBy) {
		if (!isShowingPod) {
			isShowingPod = true;
			if (BattleManager.CurrentAttacker != null && BattleManager.CurrentAttacker.CompareTag("Player") && BattleManager.CurrentAttacker.IsMoving) {
				GameManager.RegisterUnPauseEvent(() => {
						Events.instance.Raise(new InterruptMovementEvent());
					}
				);
			}
			// The short wait lets several enemies spotted in the same moment gather in the queue
			// before one is chosen.
			yield return new WaitForSeconds(0.1f);
			// A new enemy type adds 100 to its level: a known level 5 enemy scores 5 and a new
			// level 2 enemy scores 102, so the new one is shown.
			Character toShow = sightedQueue.Where(c => c.IsVisible && !c.Dead).OrderByDescending(c => (GameState.instance.IsNewEnemy(c) ? 100 : 0) + c.Level).FirstOrDefault();
			// Without a sighting character or a visible living enemy the flag is released at once,
			// while the queue is left as it is.
			if (sightedBy == null || toShow == null) isShowingPod = false;
			if (sightedBy != null && toShow != null) {
				Events.instance.Raise(new CinematicEvent() {
					Cinematic = new Cinematic() {
						CinematicType = GameState.instance.IsNewEnemy(toShow) ? Cinematic.Type.NewEnemySighted : Cinematic.Type.EnemySpotted,
						FocusOn = Cinematic.Focus.Target,
						PanTime = 0.5f,
						ExtraDelay = GameState.instance.IsNewEnemy(toShow) ? 1.5f : 1f,
						Targets = new List<IEntity> { toShow },
						OnFocus = () => {
							if (sightedBy != null && !sightedBy.Dead && sightedBy.CompareTag("Player")) {
								Events.instance.Raise(new PlayVoiceClipEvent() {
									Character = sightedBy,
									Phrase = VoicePack.Phrase.EnemySighted
								});
							}
						},
						OnComplete = () => {
							if (sightedBy != null && !sightedBy.Dead && sightedBy.CompareTag("Player")) {
								Bark.all.ShowBark(Bark.Phrase.EnemySighted, sightedBy, toShow);
							}
							// The enemy is recorded as spotted only once the cinematic ends, so
							// its new-enemy status still drives the cinematic type and delay
							// above.
							GameState.instance.SpotEnemy(toShow);
							sightedQueue.Clear();
							isShowingPod = false;
						}
					}
				});
			}
		}
	}

    /// <summary>
    /// Only pods neither dispersed nor activated react; Activated is set before the first yield so
    /// a second wake request for the same pod finds it already active.
    /// </summary>
    private IEnumerator handleEnemyPodAwake(EnemyPod pod) {
		if (!pod.Dispersed && !pod.Activated) {
			Debug.LogFormat("handleEnemyPodAwake for {0} enemies", pod.Characters.Count);
	        if (BattleManager.CurrentAttacker != null && BattleManager.CurrentAttacker.CompareTag("Player") && BattleManager.CurrentAttacker.IsMoving) {
	            GameManager.RegisterUnPauseEvent(() => {
	                Events.instance.Raise(new InterruptMovementEvent());
	                }
	            );
	        }
            pod.Activated = true;
			yield return null;
			// The whole pod joins battle at once, and the frame wait afterwards lets that join
			// take effect before a visible member is chosen.
			Events.instance.Raise(new JoinBattleEvent() {
				Pod = pod.Characters
	        });
			yield return null;
			// The highest-level visible living member becomes the focus; if none is visible a bare
			// PlayerSpotted cinematic runs and the pod does not disperse.
			Character sightedBy = pod.Characters.OrderByDescending(c => c.Level).Where(c => c.IsVisible && !c.Dead).FirstOrDefault();
			if (sightedBy != null) {
				Bark.all.ShowBark(Bark.Phrase.PlayerSpotted, sightedBy);
				pod.Dispersed = false;
				Events.instance.Raise(new CinematicEvent() {
					Cinematic = new Cinematic() {
						CinematicType = Cinematic.Type.PlayerSpotted,
						FocusOn = Cinematic.Focus.Target,
						PanTime = 0.5f,
						Targets = new List<IEntity> { sightedBy },
						OnFocus = () => {
							if (pod != null) {
								// Dispersal starts when the camera reaches the spotter, and
								// YieldUntil holds the cinematic until disperseEnemies marks the
								// pod dispersed.
								StartCoroutine(disperseEnemies(pod));
							} 
						},
						YieldUntil = () => pod.Dispersed,
						OnComplete = () => {
                            Events.instance.Raise(new MapGridRefreshEvent());
                            Events.instance.Raise(new UpdatedParticipantsEvent());
						}
    				}
				});
			} else {
				Events.instance.Raise(new CinematicEvent() {
					Cinematic = new Cinematic() {
						CinematicType = Cinematic.Type.PlayerSpotted
					}
				});
			}
		}
    }

	private void onSelect(SelectEvent e) {
		CurrentTarget = e.Selected;
	}

	private void onCheckEnemyPodAlerted(CheckEnemyPodAlertedEvent e) {
		// Only player-tagged movers can alert pods; the first inactive, undispersed pod with a
		// member not yet in battle and within that member's VisibleRange of the player is woken,
		// and the return limits each check to one pod.
		if (e.Character.CompareTag("Player") && enemyPods != null && Utils.PercentChance(100)) {
			foreach (EnemyPod pod in enemyPods) {
				if (!pod.Activated && !pod.Dispersed) {
					foreach (Character enemy in pod.Characters) {
						if (!enemy.IsInBattle && Vector3.Distance(enemy.Position, e.Character.Position) < enemy.VisibleRange) {
							StartCoroutine(handleEnemyPodAwake(pod));
							return;
						}
					}
				}
			}
		}
	}

	private void onEnemyPodAwake(EnemyPodAwakeEvent e) {
		if (e.Character != null && enemyPods != null) {
			// Wakes the pod that contains the character, if any and not yet activated.
			EnemyPod enemyPod = enemyPods.FirstOrDefault(p => p.Characters.Contains(e.Character));
	        if (enemyPod != null && !enemyPod.Activated) {
				StartCoroutine(handleEnemyPodAwake(enemyPod));
	        }
	    }
    }

	private void onEnemyVisible(EnemyVisibleEvent e) {
		// The spotter is fixed as the current player when the event arrives and captured by the
		// callbacks that run later.
		Character sightedBy = CurrentPlayer;
		if (e.Character.CompareTag("Companion")) {
			Events.instance.Raise(new CinematicEvent() {
				Cinematic = new Cinematic() {
					FocusOn = Cinematic.Focus.Target,
					CinematicType = Cinematic.Type.RewardSighted,
					Targets = new List<IEntity> { e.Character },
					Message = ScriptLocalization.code_hostage_spotted,
					PanTime = 0.5f,
					TextColor = GameColors.Green,
					OnFocus = () => {
						if (sightedBy != null && !sightedBy.Dead) {
							Events.instance.Raise(new PlayVoiceClipEvent() {
								Character = sightedBy,
								Phrase = VoicePack.Phrase.CompanionVisible
							});
						}
					},
					OnComplete = () => {
						Bark.all.ShowBark(Bark.Phrase.CompanionVisible, sightedBy);
					}
				}
			});
		} else if (e.Character.CompareTag("Enemy") && enemyPods != null) {
            EnemyPod enemyPod = enemyPods.FirstOrDefault(p => p.Characters.Contains(e.Character));
			if (sightedQueue == null) {
				sightedQueue = new List<Character>();
			}
			// && binds before ||, so an enemy is queued when its pod has not been sighted yet or
			// its type is new; an enemy without a pod is queued only if its type is new.
			if (enemyPod != null && !enemyPod.Sighted || GameState.instance.IsNewEnemy(e.Character)) {
				sightedQueue.Add(e.Character);
				StartCoroutine(handleEnemySighting(sightedBy));
				if (enemyPod != null) {
					enemyPod.Sighted = true;
				}
			}
		}
	}

	/// <summary>
	/// Serializes dispersals: a later call spins until the running one clears this flag.
	/// </summary>
	private bool isDispersing;
	private List<Move> dispersalMoves;
    /// <summary>
    /// Grid cells no dispersing enemy may pick: the last move-to target, battle participants
    /// outside the pod and cells already chosen by earlier pod members.
    /// </summary>
    private HashSet<Int3> dispersaleForbiddenMoves;
	private List<HitChance> dispersalOverwatchOptions;

	/// <summary>
	/// A pod already dispersed while this call waited exits at once, leaving the pod and flag
	/// untouched.
	/// </summary>
	private IEnumerator disperseEnemies(EnemyPod pod) {
		while (isDispersing) yield return null;
		if (pod.Dispersed) yield break;
		if (dispersalMoves == null) {
			dispersalMoves = new List<Move>(10);
		} else {
			dispersalMoves.Clear();
		}
		isDispersing = true;

		// Moves are planned only when balancing allows dispersal and the player side has the turn;
		// otherwise only overwatch fire below can happen before the pod is marked dispersed.
		if (Balancing.EnemiesCanDisperse && BattleManager.IsAllyTurn("Player") && !pod.Dispersed) {

			float time = Time.time;

			Debug.Log("start enemies dispersal");

            if (dispersaleForbiddenMoves == null) {
                dispersaleForbiddenMoves = new HashSet<Int3>();
                Utils.SetInitialCapacity(dispersaleForbiddenMoves, 10);
            } else {
                dispersaleForbiddenMoves.Clear();
            }

            yield return null;
            Events.instance.Raise(new SelectEvent());

            // first, add the moveto location as a to be avoided forbidden move
            dispersaleForbiddenMoves.Add(new Int3(lastMoveToPos));

            // avoid also raw player positions of those who are shown in battle
		    foreach (Character target in BattleManager.Participants.Except(pod.Characters)) {
                dispersaleForbiddenMoves.Add(new Int3(target.Position));
            }

			Debug.Log("get moves for dispersal");

			foreach (Character enemy in pod.Characters) {
				if (!enemy.IsMoving) {
					// Each idle enemy gets exactly one move for this plan.
					enemy.SetStatValue(PlayerStat.Type.MovesLeft, 1);
					EnemyCommander commander = enemy.Object.GetComponent<EnemyCommander>();
					Move move = null;
					yield return StartCoroutine(commander.GetWalkOptions(dispersaleForbiddenMoves, (Move result) => {
						move = result;
					}, false));
					// A move of 0.1 units or less counts as staying put; such an enemy may instead
					// enter overwatch when balancing allows it.
					if (move != null && Vector3.Distance(move.Target, enemy.Position) > 0.1f) {
						Debug.LogFormat("disperse to {0} in {1} steps after {2}s", move.Target, move.Path != null ? move.Path.vectorPath.Count : 0, Time.time - time);
                        // Reserving the chosen target keeps later pod members from dispersing onto
                        // the same cell.
                        dispersaleForbiddenMoves.Add(new Int3(move.Target));
						dispersalMoves.Add(move);
                    } else if (Balancing.EnemiesCanDisperseAndOverwatch) {
						Events.instance.Raise(new EnterOverwatchEvent() { Character = enemy });
                    }
					yield return null;
				}	
			}
		}
		if (!pod.Dispersed) {
			// Each player character on overwatch fires once at the visible living pod member with
			// the best chance above 30%, and the loop waits for that shot to finish plus half a
			// second before the next.
			if (GameState.Team.Any(c => c.Overwatch)) {
				Debug.Log("overwatch on dispersal");
				foreach (Character character in GameState.Team.Where(c => c.Overwatch)) {
					if (dispersalOverwatchOptions == null) {
						dispersalOverwatchOptions = new List<HitChance>(10);
					} else {
						dispersalOverwatchOptions.Clear();
					}
					foreach (Character enemy in pod.Characters) {
						if (enemy.IsVisible) {
							dispersalOverwatchOptions.Add(new HitChance {
								Attacker = character,
			                    Defender = enemy
							});
						}
					}
					HitChance bestOption = dispersalOverwatchOptions.Where(h => !h.Defender.Dead && h.ChanceToHit > 30).OrderByDescending(o => o.ChanceToHit).FirstOrDefault();

                    Debug.LogFormat("dispersal {0} should fire on {1}", character.Name, bestOption != null ? bestOption.Defender.Name : "null");

                    if (bestOption != null) {
                        Move overwatchMove = new Move {
                            Mover = character,
                            TargetCharacter = bestOption.Defender,
                            Type = MoveType.Attack,
                            ActionType = Move.Action.Async
                        };
                        Events.instance.Raise(new DispersalOverwatchEvent() {
                            Character = character,
                            Move = overwatchMove
                        });
                        while (!overwatchMove.Completed) yield return null;
                        Events.instance.Raise(new DispersalOverwatchCompleteEvent() {
							Character = character
						});
                        yield return new WaitForSeconds(.5f);
                    }
				}
			}
		}
		if (dispersalMoves.Count > 0) {
			Debug.Log("execute dispersal");
			foreach (Move move in dispersalMoves) {
				// Dead movers are marked complete so they never hold up the wait below.
				if (move.Mover.Dead) {
					move.Completed = true;
				} else {
	                Events.instance.Raise(new DisperseEvent() {
	                    Character = move.Mover,
	                    Location = move.Target,
	                    Path = move.Path,
						OnComplete = () => {
							move.Completed = true;
							Events.instance.Raise(new FaceDirectionEvent() { Character = move.Mover, Target = GameState.Team.FirstOrDefault() });
							Events.instance.Raise(new UpdateTargetsEvent());
						}
	                });
					yield return null;
				}
			}

			Debug.Log("wait for dispersal");

			// Waits until every living mover has completed; a mover who dies mid-move stops
			// blocking.
			while (true) {
				bool isMoving = false;
				foreach (Move forwardMove in dispersalMoves) {
					if (!forwardMove.Mover.Dead && !forwardMove.Completed) {
						isMoving = true;
					}
				}
				if (!isMoving) break;
				yield return null;
			}
			yield return new WaitForSeconds(0.5f);
		}
		// Setting Dispersed releases the cinematic waiting in handleEnemyPodAwake; clearing
		// isDispersing lets a queued dispersal proceed.
		pod.Dispersed = true;
		isDispersing = false;
	}

    private void onMoveTo(MoveToEvent e) {
        if (e.Move != null) {
            lastMoveToPos = e.Move.Target;
        }
    }

    /// <summary>
    /// While an unlock cinematic is pending or showing, further unlock events are dropped, not
    /// queued.
    /// </summary>
    private bool isDoorUnlockShowing;

    private void onDoorUnlocked(UnlockableUnlockedEvent e) {
        if (!isDoorUnlockShowing && !GameManager.IsTutorial) {
            isDoorUnlockShowing = true;
            // Skipped in tutorials; the 1.5 second DOTween delay runs before the cinematic is
            // raised.
            DG.Tweening.DOVirtual.DelayedCall(1.5f, () => {
                Events.instance.Raise(new CinematicEvent() {
                    Cinematic = new Cinematic() {
                        FocusOn = Cinematic.Focus.Target,
                        PanTime = 0.5f,
                        CinematicType = Cinematic.Type.RewardSighted,
                        TargetLocations = new List<Vector3>{ CurrentPlayer.Position },
                        Message = GameState.CurrentMission.Scenario.GetNodeUnlockedMessage(e.Unlockable),
                        TextColor = GameColors.Yellow,
                        YieldDelay = 3f,
                        OnComplete = () => {
							isDoorUnlockShowing = false;
						}
                    }                    
                });
            });
        }
    }

    private void onNodeVisible(NodeVisibleEvent e) {
        Character sightedBy = getSightedBy(e.Node.Position);
        Events.instance.Raise(new CinematicEvent() {
            Cinematic = new Cinematic() {
                FocusOn = Cinematic.Focus.Target,
                PanTime = 0.5f,
                CinematicType = Cinematic.Type.RewardSighted,
                TargetLocations = new List<Vector3>{ e.Node.Position },
                Message = GameState.CurrentMission.Scenario.GetNodeSpottedMessage(e.Node),
                TextColor = GameColors.Red,
                YieldDelay = 3f,
                OnFocus = () => {
	                if (sightedBy != null) {
						Events.instance.Raise(new PlayVoiceClipEvent() {
						    Character = sightedBy,
						    Phrase = VoicePack.Phrase.LootFound
						});
					}
               },
               OnComplete = () => {
                   Bark.all.ShowBark(Bark.Phrase.LootFound, sightedBy);
               }
			}
        });
    }

    private void onNPCVisible(NPCVisibleEvent e) {
	    Character sightedBy = getSightedBy(e.NPC.Position);
	    if (e.NPC.Object.CompareTag("Character/Merchant")) {
            Events.instance.Raise(new CinematicEvent() {
                Cinematic = new Cinematic() {
	                FocusOn = Cinematic.Focus.Target,
	                CinematicType = Cinematic.Type.RewardSighted,
	                Targets = new List<IEntity> { e.NPC },
	                Message = ScriptLocalization.code_merchant_spotted,
	                PanTime = 0.5f,
	                TextColor = GameColors.Green,
	                OnFocus = () => {
						Events.instance.Raise(new ShowMessageEvent() {
                            Receiver = e.NPC, Message = "Hey!", MessageType = ShowMessageEvent.Type.Dialog
                        });
                        if (sightedBy != null && !sightedBy.Dead) {
	                        Events.instance.Raise(new PlayVoiceClipEvent() {
	                            Character = sightedBy,
	                            Phrase = VoicePack.Phrase.CompanionVisible
	                        });
                        }
	                },
	                OnComplete = () => {
	                    Bark.all.ShowBark(Bark.Phrase.CompanionVisible, sightedBy);
	                }
				}
			});
	    }
    }

    private void onLootVisible(LootVisibleEvent e) {
	    Character sightedBy = getSightedBy(e.Entity.Position);
	    VoicePack.Phrase phrase = e.Entity is Character ? VoicePack.Phrase.CompanionVisible : VoicePack.Phrase.LootFound;
	    if (e.Entity is Character) {
            Events.instance.Raise(new CinematicEvent() {
                Cinematic = new Cinematic() {
	                FocusOn = Cinematic.Focus.Target,
	                CinematicType = Cinematic.Type.RewardSighted,
	                Targets = new List<IEntity> { e.Entity },
	                Message = ScriptLocalization.code_hostage_spotted,
	                PanTime = 0.5f,
	                TextColor = GameColors.Green,
	                OnFocus = () => {
						Events.instance.Raise(new ShowMessageEvent() {
                            Receiver = e.Entity, Message = "Hey!", MessageType = ShowMessageEvent.Type.Dialog
                        });
                        if (sightedBy != null && !sightedBy.Dead) {
	                        Events.instance.Raise(new PlayVoiceClipEvent() {
	                            Character = sightedBy,
	                            Phrase = VoicePack.Phrase.CompanionVisible
	                        });
                        }
	                },
	                OnComplete = () => {
	                    Bark.all.ShowBark(Bark.Phrase.CompanionVisible, sightedBy);
	                }
				}
			});
	    } else {
            Events.instance.Raise(new CinematicEvent() {
				Cinematic = new Cinematic() {
                    FocusOn = Cinematic.Focus.Target,
					PanTime = 0.5f,
                    CinematicType = Cinematic.Type.RewardSighted,
					Targets = new List<IEntity> { e.Entity },
					Message = ScriptLocalization.code_loot_spotted,
					TextColor = GameColors.Green,
					YieldDelay = 3f,
					OnFocus = () => {
		                if (sightedBy != null) {
	                        Events.instance.Raise(new PlayVoiceClipEvent() {
	                            Character = sightedBy,
	                            Phrase = phrase
	                        });
	                     }
	                },
	                OnComplete = () => {
	                    Bark.all.ShowBark(Bark.Phrase.LootFound, sightedBy);
	                }
				}
			});
		}
    }

    /// <summary>
    /// On the player side's turn the acting character is credited; otherwise the team member
    /// nearest the position by squared distance.
    /// </summary>
    private Character getSightedBy(Vector3 position) {
	    if (BattleManager.IsAllyTurn("Player")) {
			return BattleManager.CurrentAttacker;
	    } 
        return GameState.Team.OrderBy(t => (position - t.Position).sqrMagnitude).FirstOrDefault();
    }

	private void onNodeActivated(NodeActivatedEvent e) {
        // A goal node raises the alarm when the scenario lets goals trigger turrets; other nodes
        // need the scenario flag and a registered room. Either way the alarm comes three seconds
        // later and only if turrets exist.
        if (e.Node.IsGoal && GameState.CurrentMission.Scenario.DoesGoalTriggerTurrets && Turrets.Count > 0) {
            DG.Tweening.DOVirtual.DelayedCall(3f, () =>
               Events.instance.Raise(new AlarmTriggeredEvent() {
                    Room = activationRooms[e.Node]
                })
            );
        } else if (!e.Node.IsGoal && GameState.CurrentMission.Scenario.DoesNodeTriggerTurrets && activationRooms.ContainsKey(e.Node) && Turrets.Count > 0) {
            DG.Tweening.DOVirtual.DelayedCall(3f, () =>
                Events.instance.Raise(new AlarmTriggeredEvent() {
                    Room = activationRooms[e.Node]
                })
            );
        }
        // Non-goal nodes also start the reinforcement coroutine for their room.
        if (!e.Node.IsGoal) {
            StartCoroutine(spawnReinforcements(activationRooms[e.Node]));
        }
    }

    private IEnumerator spawnReinforcements(Room current) {
        yield return new WaitForSeconds(5f);
		while (GameManager.IsPaused) yield return null;
        yield return new WaitForSeconds(1f);
    }

	/// <summary>
	/// The first alarm plays the looping sound and a message once the game unpauses, activating
	/// turrets when it ends; alarms arriving while that is pending activate their turrets at once.
	/// </summary>
	private bool isAlarmShowing;

	private void onAlarmTriggered(AlarmTriggeredEvent e) {
        if (!isAlarmShowing) {
	        isAlarmShowing = true;
	        GameManager.RegisterUnPauseEvent(() => {
		        SoundManager.PlayClipLoop(SoundGameEffects.Type.Alarm, 10f);
                Events.instance.Raise(new CinematicEvent() {
                    Cinematic = new Cinematic() {
                        CinematicType = Cinematic.Type.None,
                        Message = ScriptLocalization.code_defenses_active,
                        TextColor = Color.red,
                        OnComplete = () => {
	                        activateTurrets(e);
	                        if (CurrentPlayer != null) {
								Bark.all.ShowBark(Bark.Phrase.AlarmTriggered, CurrentPlayer);
							}
							isAlarmShowing = false;
                        }
                    }
                });
            });
        } else {
			activateTurrets(e);
		}
    }

    private void onNodeRegister(NodeRegisterEvent e) {
        
    }

    /// <summary>
    /// A room takes precedence; without one the alarm's turret leads to its pod's room.
    /// </summary>
    private void activateTurrets(AlarmTriggeredEvent e) {
        if (e.Room != null) {
            activateTurrets(e.Room);
        } else {
            activateTurrets(e.Turret);
		}
    }

    /// <summary>
    /// A turret in no pod, or in a pod with a null room, activates nothing.
    /// </summary>
    private void activateTurrets(Character turret) {
	    EnemyPod pod = turretPods.FirstOrDefault(t => t.Characters.Contains(turret));
	    if (pod != null) {
			activateTurrets(pod.Room);
	    }
    }

    private void activateTurrets(Room room) {
	    EnemyPod pod = null;
	    if (room != null && turretPods.Any(t => t.Room == room)) {
		    pod = turretPods.FirstOrDefault(t => t.Room == room);
	    }
        // Activated makes each pod fire its TurretActivatedEvents only once, however many alarms
        // reach it.
        if (pod != null && !pod.Activated) {
			pod.Activated = true;
	        foreach (Character turret in pod.Characters) {
	            Events.instance.Raise(new TurretActivatedEvent() {
	                Character = turret
	            });
	        }
        }
    }
		
	private void onSceneWasLoaded(SceneWasLoadedEvent e) {
	}

	/// <summary>
	/// A single player character joins directly; otherwise only the player-tagged members of a pod
	/// are added to the mission's battle list.
	/// </summary>
	private void onJoinBattle(JoinBattleEvent e) {
		if (e.Character != null && e.Character.CompareTag("Player")) {
			GameState.CurrentMission.AddCharacterToBattle(e.Character);
		} else if (e.Pod != null) {
			foreach (Character c in e.Pod) {
				if (c.CompareTag("Player")) {
                    GameState.CurrentMission.AddCharacterToBattle(c);
                }
			}
		}
	}

	/// <summary>
	/// Sets uniformEdgeCosts on every grid graph before scanning, so diagonal steps cost the same
	/// as straight ones.
	/// </summary>
	private void onPreScan(AstarPath astar) {
		foreach (NavGraph graph in AstarPath.active.graphs) {
			if (graph is GridGraph) {
				(graph as GridGraph).uniformEdgeCosts = true;	
			} 
		}
	}

	/// <summary>
	/// Every dropped loot item is tracked until collected, which decides IsLootCollected.
	/// </summary>
	private void onDropLoot(DropLootEvent e) {
		if (lootInLevel == null) lootInLevel = new List<Loot>();
		lootInLevel.Add(e.Loot);
	}

    /// <summary>
    /// Rewards go to the mission only when one is running; the item leaves the level list either
    /// way.
    /// </summary>
    private void onCollectLoot(CollectLootEvent e) {
        if (lootInLevel.Contains(e.Loot)) {
            lootInLevel.Remove(e.Loot);
        }
        foreach (MissionReward reward in e.Loot.Rewards) {
            if (GameState.CurrentMission != null) {
                GameState.CurrentMission.AddLoot(reward);
            }
        }
    }

	/// <summary>
	/// True when no loot was ever dropped or all of it was collected; false without an instance.
	/// </summary>
	public static bool IsLootCollected {
		get {
			return instance != null && (instance.lootInLevel == null || instance.lootInLevel.Count == 0);
		}
	}

	private void onStartTurn(StartTurnEvent e) {
		checkForEndGame();
	}

	/// <summary>
	/// Damage counts toward the last player attacker, if one has been recorded.
	/// </summary>
	private void onDamage(DamageEvent e) {
        if (attacker != null) {
			StartCoroutine(processHits(attacker, e));
		}
	}
		
    private void onDeath(DeathEvent e) {
        Debug.Log(e.Character.Name + " died, sadly");
        // A kill counts once, only for a non-ally victim that cannot revive and an attacker with
        // an experience entry; DidGetKill is set only during the attacker's own turn.
        if (attacker != null && !CharacterUtils.IsAlly(e.Character) && experiences.ContainsKey(attacker)) {
            if (!experiences[attacker].Kills.Contains(e.Character) && !e.Character.CanRevive()) {
                experiences[attacker].Kills.Add(e.Character);
                if (BattleManager.IsTurn(attacker)) {
                    attacker.DidGetKill = true;
                }
            }
        }
		// Removal waits a second and skips characters that can still revive, so they stay in the
		// enemy and turret lists.
		DG.Tweening.DOVirtual.DelayedCall(1f, () => {
			if (e.Character.CompareTag("Enemy") && enemies.Contains(e.Character) && !e.Character.CanRevive()) {
				enemies.Remove(e.Character);
			}
			if (e.Character.CompareTag("Turret") && turrets.Contains(e.Character) && !e.Character.CanRevive()) {
				turrets.Remove(e.Character);
			}
		});
		checkForEndGame();
	}

	private bool teamHasMembers {
		get {
			if (instance != null) {
                return BattleManager.GetTeamInBattle("Player").Any(c => !c.Dead);
			} 
			return false;
		}
	}

	/// <summary>
	/// Ensures TacticalCompletedEvent is raised at most once per manager.
	/// </summary>
	private bool isGameEnded;

	private void checkForEndGame() {
        // The mission ends when no living player character remains in battle, except in cutscenes
        // and demo scenes.
        if (!GameManager.IsCutscene && !teamHasMembers && !isGameEnded && !GameManager.IsDemoScene) {		
            GameState.CurrentMission.Failed = !BattleManager.GetTeamInBattle("Player").Any(c => !c.Dead);
			Events.instance.Raise(new TacticalCompletedEvent() {
				Mission = GameState.CurrentMission
			});
			isGameEnded = true;
		}
	}

	private void onAttack(AttackEvent e) {
		// Only player-tagged Characters are recorded, so enemy attacks never change who earns
		// experience.
		if (e.Attacker.Object.tag == "Player" && e.Attacker is Character) {
			attacker = (Character)e.Attacker;
		}
	}

	private void onEmptyClip(EmptyClipEvent e) {
		if (e.Attacker.Object.tag == "Player" && e.Attacker is Character) {
			attacker = (Character)e.Attacker;
		}
	}

    private IEnumerator processHits(Character character, DamageEvent e) {
		// Waits to the end of the frame before reading the damage summaries, then checks every
		// tracked enemy and turret, dead ones included.
		yield return new WaitForEndOfFrame();
		foreach (Character enemy in Enemies) {			
			processHitForEnemy(character, enemy, e);
		}
		foreach (Character turret in Turrets) {
			processHitForEnemy(character, turret, e);
		}
    }

	private void processHitForEnemy(Character character, Character enemy, DamageEvent e) {
		// Each defender with a hit in the summary adds one hit and its damage to the attacker's
		// experience.
		DamageEvent.DamageSummary summary = e.GetDamageSummary(enemy);
		if (summary != null && summary.IsHit) {
			experiences[character].Hits++;
			experiences[character].Damage += summary.Damage;
		}
	}

	/// <summary>
	/// A group of characters sharing one room and three flags: Sighted once its sighting is queued,
	/// Activated once woken or alarmed, Dispersed once its dispersal finishes. Characters stays
	/// null until the first add.
	/// </summary>
	public class EnemyPod {
		public List<Character> Characters;
		public Room Room;
        public bool Sighted;
		public bool Dispersed;
        public bool Activated;

		public void AddEnemy(Character enemy) {
			if (Characters == null) {
				Characters = new List<Character>();
			}
			Characters.Add(enemy);
		}

		public void AddEnemies(List<Character> enemies) {
			if (Characters == null) {
				Characters = new List<Character>();
			}
			Characters.AddRange(enemies);
		}
	}
}
