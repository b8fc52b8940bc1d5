using System;
using System.Collections.Generic;
using System.Linq;
using Dialog;
using FullSerializer;
using GameEvents;
using UnityEngine;

/// <summary>
/// A character of the game: a crew member, a merc, a companion, an enemy or a turret.
/// Built by CharacterAssembly, saved with the team (Inventory), placed on the board by ArenaManager.CreateCharacter
/// (which sets Object), and played in battle by the components of its board object (CharacterBattle, CharacterApply, ...).
/// </summary>
[Serializable]
[fsObject(Processor = typeof(SerializableProcessor))]
public class Character : IEntity, IStats, IPortrait, IDamageable, IPurchaseable, IDisplay, ICharacter, ISerializable
{
	public enum Faction
	{
		None,
		Turrets,
		Pirates,
		Raiders,
		AIAndroids,
		FeralAndroids,
		Cultists,
		Human,
	}

	public enum ClassType
	{
		None,
		AnnihilatorMech,
		Swashbuckler,
		Saboteur,
		Soldier,
		Butcher,
		Deadeye,
		AnnihilatorHealer,
		ButcherSniper,
		Scourge,
		ScourgeSniper,
		Warden,
		Wrecker,
		AnnihilatorCyborg,
		Hazard,
		Annihilator,
		ButcherJunkie,
		Assault,
		Wildcat,
		Rookie,
		AnnihilatorStealth,
		HazardBomber,
		HazardSniper,
		Sanguin,
		Other,
	}

	/// <summary>
	/// Actions a turn when neither the asset nor the equipment say otherwise
	/// </summary>
	public const int DefaultMoves = 2;

	/// <summary>
	/// Highest level a character reaches (the last level of GameStats' experience table)
	/// </summary>
	public const int MaxLevel = 10;

	#region Saved

	[SerializeField]
	private string id;
	[SerializeField]
	private string name;
	[SerializeField]
	private string assetId;
	[SerializeField]
	private CharacterBody.GenderType gender;
	[SerializeField]
	private Faction faction = Faction.Human;
	[SerializeField]
	private string voiceId;
	[SerializeField]
	private string tag;
	[SerializeField]
	private int health;
	[SerializeField]
	private CharacterStats stats = new CharacterStats();
	[SerializeField]
	private GameStats gameStats = new GameStats();
	[SerializeField]
	private List<IEquipment> inventory = new List<IEquipment>();
	[SerializeField]
	private List<IEquipment> defaultInventory = new List<IEquipment>();
	[SerializeField]
	private List<IEquipment> body = new List<IEquipment>();

	public bool IsMerc { get; set; }
	public bool IsLocked { get; set; }
	public bool IsCompanion { get; set; }

	#endregion

	#region Runtime

	private CharacterAsset asset;
	private VoicePack voice;
	private Stats baseStats;
	private Vector3 position;
	private bool isVisible;
	private bool hasBeenSeen;
	private bool isTurret;
	private bool hasRevived;
	private int movesLeft;
	private AlertLevel alertLevel;
	private List<CharacterStatus> currentStatusEffects = new List<CharacterStatus>();
	private Dictionary<SkillAsset, UsableSkill> usableSkills = new Dictionary<SkillAsset, UsableSkill>();
	private List<SkillAsset> skillsCache;
	private UsableSpecial[] specialsCache;
	private List<IUsable> passiveEffects = new List<IUsable>();

	[fsIgnore] public GameObject Object { get; set; }
	[fsIgnore] public DialogTree Dialog { get; set; }
	[fsIgnore] public Vector3 Facing { get; set; }
	[fsIgnore] public EquipmentType WeaponType { get; set; }
	[fsIgnore] public bool AsyncAttacking { get; set; }
	[fsIgnore] public bool Overwatch { get; set; }
	[fsIgnore] public bool IsDefending { get; set; }
	[fsIgnore] public bool IsAI { get; set; }
	[fsIgnore] public bool IsBoss { get; set; }
	[fsIgnore] public bool GetsBossHealthBoost { get; set; }
	[fsIgnore] public bool IsInBattle { get; set; }
	[fsIgnore] public bool Activated { get; set; }
	[fsIgnore] public bool IsFiring { get; set; }
	[fsIgnore] public bool Aiming { get; set; }
	[fsIgnore] public bool IsSelectingArea { get; set; }
	[fsIgnore] public bool InCover { get; set; }
	[fsIgnore] public bool IsNextToCover { get; set; }
	[fsIgnore] public bool InDoor { get; set; }
	[fsIgnore] public bool IsLowProfile { get; set; }
	[fsIgnore] public bool HasMoved { get; set; }
	[fsIgnore] public bool HasDodged { get; set; }
	[fsIgnore] public bool CanMoveOnly { get; set; }
	[fsIgnore] public bool CanAttackOnly { get; set; }
	[fsIgnore] public bool DidGetKill { get; set; }
	[fsIgnore] public bool DidGetKillShot { get; set; }
	[fsIgnore] public bool IsDeferring { get; set; }
	[fsIgnore] public bool IsMovementInterrupted { get; set; }
	[fsIgnore] public bool WasDead { get; set; }
	[fsIgnore] public bool ReallyDead { get; set; }
	[fsIgnore] public int MovementsOnTurn { get; set; }
	[fsIgnore] public int InterruptRefund { get; set; }
	[fsIgnore] public int OverwatchAttacks { get; set; }
	[fsIgnore] public int CloseCombatAttacks { get; set; }
	[fsIgnore] public bool IsMoving { get; set; }

	#endregion

	static Character()
	{
		// Changes raised from the UI and the battle that no board object applies to the character itself
		Events.instance.AddListener<LevelUpEvent>(onLevelUp);
		Events.instance.AddListener<RemoveEquipmentEvent>(onRemoveEquipment);
		Events.instance.AddListener<ReplaceEquipmentEvent>(onReplaceEquipment);
		Events.instance.AddListener<UpdateCharacterNameEvent>(onUpdateCharacterName);
		Events.instance.AddListener<PreviewNameEvent>(onPreviewName);
		Events.instance.AddListener<AttackEvent>(onAttack);
		Events.instance.AddListener<MoveToEvent>(onMoveTo);
		Events.instance.AddListener<MoveToLocationEvent>(onMoveToLocation);
		Events.instance.AddListener<MoveCompletedEvent>(onMoveCompleted);
		Events.instance.AddListener<EndMoveEvent>(onEndMove);
		Events.instance.AddListener<DeathEvent>(onDeath);
	}

	public Character()
	{
		id = Guid.NewGuid().ToString();
		WeaponType = EquipmentType.Weapon;
	}

	#region Identity

	public string ID
	{
		get { return id; }
	}

	public string Name
	{
		get { return name; }
		set { name = value; }
	}

	public string NameDisplay
	{
		get { return name; }
	}

	public string DescriptionDisplay
	{
		get
		{
			var klass = ClassAsset;
			return klass != null ? klass.Name : "";
		}
	}

	public string HelpDisplay
	{
		get
		{
			var klass = ClassAsset;
			return klass != null ? klass.Description : "";
		}
	}

	public Sprite IconDisplay
	{
		get { return Avatar; }
	}

	public Sprite IconLargeDisplay
	{
		get
		{
			var klass = ClassAsset;
			return klass != null ? klass.IconLarge : Avatar;
		}
	}

	public Color ColorDisplay
	{
		get
		{
			var klass = ClassAsset;
			return klass != null ? klass.Color : Color.white;
		}
	}

	public string FirstName
	{
		get { return string.IsNullOrEmpty(name) ? "" : name.Split(' ')[0]; }
	}

	public CharacterAsset Asset
	{
		get
		{
			return asset;
		}
		set
		{
			asset = value;
			assetId = asset != null ? asset.ID : null;
			if (asset != null)
			{
				faction = asset.Faction;
			}
			baseStats = null;
			clearCache();
		}
	}

	public CharacterBody.GenderType Gender
	{
		get
		{
			return gender;
		}
		set
		{
			gender = value;
			foreach (var part in body.Concat(inventory).Concat(defaultInventory))
			{
				part.Gender = gender;
			}
		}
	}

	public VoicePack Voice
	{
		get
		{
			return voice;
		}
		set
		{
			voice = value;
			voiceId = voice != null ? voice.ID : null;
		}
	}

	public Faction FactionAssoc
	{
		get { return faction; }
		set { faction = value; }
	}

	public CharacterStats Stats
	{
		get { return stats; }
	}

	public GameStats GameStats
	{
		get { return gameStats; }
	}

	public ClassType Class
	{
		get { return stats.Class; }
	}

	public CharacterClass ClassAsset
	{
		get { return AssetFinder.AllCharacterClasses.FirstOrDefault(c => c.Class == Class); }
	}

	/// <summary>
	/// Weapon classes of the character's classes; others are used with a penalty
	/// </summary>
	public Weapon.ClassType[] WeaponClasses
	{
		get
		{
			return stats.GetClasses()
				.Where(c => c.Weapons != null)
				.SelectMany(c => c.Weapons)
				.Distinct()
				.ToArray();
		}
	}

	public IEnumerable<WeaponClass> WeaponClassAssets
	{
		get
		{
			var classes = WeaponClasses;
			return AssetFinder.AllWeaponClasses.Where(w => classes.Contains(w.Class));
		}
	}

	public bool IsWeaponPenalty(Weapon.ClassType klass)
	{
		return !WeaponClasses.Contains(klass);
	}

	/// <summary>
	/// The weapon in hand is not of the character's classes
	/// </summary>
	public bool IsWeaponPenalty()
	{
		var weapon = GetEquipment(EquipmentType.Weapon) as IWeapon;
		return weapon != null && IsWeaponPenalty(weapon.Class);
	}

	public bool IsTurret
	{
		get { return isTurret || gender == CharacterBody.GenderType.Turret; }
		set { isTurret = value; }
	}

	public bool IsMech
	{
		get { return Class == ClassType.AnnihilatorMech; }
	}

	public Sprite Avatar
	{
		get
		{
			return body.OfType<Equipment>().Select(e => e.Portrait).FirstOrDefault(p => p != null);
		}
	}

	/// <summary>
	/// Everything drawn on the character: body parts and worn equipment
	/// </summary>
	public List<IEquipment> Parts
	{
		get { return body.Concat(inventory).ToList(); }
	}

	public IEnumerable<IEquipment> Body
	{
		get { return body; }
	}

	public Vector3 SpriteScale
	{
		get { return asset != null ? asset.SpriteScale : Vector3.one; }
	}

	public GameObject HitEffectPrefab
	{
		get { return asset != null ? asset.HitEffectPrefab : null; }
	}

	public GameObject DeathEffectPrefab
	{
		get { return asset != null ? asset.DeathEffectPrefab : null; }
	}

	#endregion

	#region Board

	public Vector3 Position
	{
		get { return Object != null ? Object.transform.position : position; }
		set { position = value; }
	}

	/// <summary>
	/// The character's team: Player, Companion, Enemy or Turret (the tag of its board object)
	/// </summary>
	public string Tag
	{
		get
		{
			return Object != null ? Object.tag : tag;
		}
		set
		{
			tag = value;
			if (Object != null)
			{
				Object.tag = value;
			}
		}
	}

	public bool CompareTag(string other)
	{
		return Object != null ? Object.CompareTag(other) : tag == other;
	}

	public bool CompareTag(GameObject other)
	{
		return other != null && CompareTag(other.tag);
	}

	/// <summary>
	/// Player or companion: the side the player plays
	/// </summary>
	public bool IsPlayer
	{
		get { return CompareTag("Player") || CompareTag("Companion"); }
	}

	public bool IsPlayerCharacter
	{
		get { return CompareTag("Player"); }
	}

	public bool IsEnemyCharacter
	{
		get { return CompareTag("Enemy") || CompareTag("Turret"); }
	}

	public bool IsPlayerControlled()
	{
		return CharacterUtils.IsPlayerControlled(this);
	}

	/// <summary>
	/// A crew member moved by the AI behind the follow leader
	/// </summary>
	public bool IsFollowing
	{
		get { return IsAI && IsPlayerCharacter; }
	}

	public string EnemyTeamTag
	{
		get { return IsEnemyCharacter ? "Player" : "Enemy"; }
	}

	public bool IsSameTeam(Character other)
	{
		return other != null && (IsPlayer == other.IsPlayer) && (IsEnemyCharacter == other.IsEnemyCharacter);
	}

	public bool IsVisible
	{
		get
		{
			return isVisible;
		}
		set
		{
			bool becameVisible = !isVisible && value;
			isVisible = value;
			if (!hasBeenSeen && becameVisible)
			{
				hasBeenSeen = true;
				if (!IsPlayerCharacter && Object != null)
				{
					GameManager.RegisterUnPauseEvent(() =>
					{
						Events.instance.Raise(new EnemyVisibleEvent() { Character = this });
					});
				}
			}
		}
	}

	public bool CanUseCover
	{
		get { return !IsTurret && !IsMech; }
	}

	public bool CanUseDeathAnimation
	{
		get { return !IsTurret && !IsMech; }
	}

	public float VisibleRange
	{
		get
		{
			int range = StatCalculator.GetVisibleRange(this);
			// enemies look harder as the alert rises
			if (IsEnemyCharacter)
			{
				range += (int)alertLevel;
			}
			return range;
		}
	}

	public float AudibleRange
	{
		get { return StatCalculator.GetAudibleRange(this); }
	}

	/// <summary>
	/// Squares a move action covers
	/// </summary>
	public int Movement
	{
		get { return StatCalculator.GetSquaresPerAction(this); }
	}

	public void UpdateAlertState(AlertLevel level)
	{
		alertLevel = level;
	}

	/// <summary>
	/// Ends the turn in cover while defending: the next shot hitting the cover does no damage
	/// </summary>
	public void SetLowProfile()
	{
		IsLowProfile = InCover && IsDefending;
	}

	#endregion

	#region Health

	public int Health
	{
		get { return health; }
	}

	public int HealthMax
	{
		get { return StatCalculator.GetHealthMax(this); }
	}

	/// <summary>
	/// Takes that much health away; a negative value heals
	/// </summary>
	public int Damage
	{
		set
		{
			// the dead take no damage and no healing: they are revived
			if (Dead)
			{
				return;
			}
			health = Mathf.Clamp(health - value, 0, HealthMax);
		}
	}

	public bool Dead
	{
		get { return health <= 0; }
	}

	public bool CanReceiveDamage
	{
		get { return !Dead; }
	}

	public void ResetHealth()
	{
		health = HealthMax;
	}

	public bool CanRevive()
	{
		return Dead && !hasRevived && reviveSpecial(GetAllSpecials()) != UsableSpecial.None;
	}

	/// <summary>
	/// Gets back up by the character's own revive skill (once a mission)
	/// </summary>
	public bool Revive()
	{
		if (!CanRevive())
		{
			return false;
		}
		hasRevived = true;
		return revive(reviveSpecial(GetAllSpecials()));
	}

	/// <summary>
	/// Brought back by a revive item
	/// </summary>
	public bool Revive(IUsable item)
	{
		if (!Dead || item == null)
		{
			return false;
		}
		return revive(reviveSpecial(new UsableSpecial[] { item.Special }));
	}

	private bool revive(UsableSpecial special)
	{
		switch (special)
		{
			case UsableSpecial.Revive1:
				health = 1;
				break;
			case UsableSpecial.Revive33:
				health = Mathf.Max(1, Mathf.CeilToInt(HealthMax * 0.33f));
				break;
			case UsableSpecial.Revive:
				health = HealthMax;
				break;
			default:
				return false;
		}
		ReallyDead = false;
		currentStatusEffects.Clear();
		return true;
	}

	private static UsableSpecial reviveSpecial(IEnumerable<UsableSpecial> specials)
	{
		if (specials.Contains(UsableSpecial.Revive))
		{
			return UsableSpecial.Revive;
		}
		if (specials.Contains(UsableSpecial.Revive33))
		{
			return UsableSpecial.Revive33;
		}
		if (specials.Contains(UsableSpecial.Revive1))
		{
			return UsableSpecial.Revive1;
		}
		return UsableSpecial.None;
	}

	#endregion

	#region Status effects

	public List<CharacterStatus> CurrenStatusEffects
	{
		get { return currentStatusEffects; }
	}

	public bool HasStatusEffect(CharacterStatus.Effect effect)
	{
		return currentStatusEffects.Any(s => s.StatusEffect == effect);
	}

	public void ApplyStatusEffect(CharacterStatus status)
	{
		if (status == null || status.Asset == null || Dead)
		{
			return;
		}
		var current = currentStatusEffects.FirstOrDefault(s => s.StatusEffect == status.StatusEffect);
		if (current != null)
		{
			current.Extend(status);
		}
		else
		{
			currentStatusEffects.Add(status);
		}
	}

	public void ClearStatusEffect(CharacterStatus.Effect effect)
	{
		currentStatusEffects.RemoveAll(s => s.StatusEffect == effect);
	}

	public void ClearAllStatusEffects()
	{
		currentStatusEffects.Clear();
	}

	public int GetEffectDefense(CharacterStatus.Effect effect)
	{
		return inventory.OfType<IStats>().Sum(i => i.GetEffectDefense(effect))
			+ getSkills().Where(s => s.Stats != null && s.Stats.StatusEffects != null).Sum(s => s.Stats.GetEffectDefense(effect));
	}

	public StatusEffectStat[] GetAttackEffects()
	{
		var effects = new List<StatusEffectStat>();
		if (Weapon != null)
		{
			effects.AddRange(Weapon.GetAttackEffects() ?? new StatusEffectStat[0]);
		}
		foreach (var item in inventory.Where(i => i.Type != EquipmentType.Weapon && i.Type != EquipmentType.Usable).OfType<IStats>())
		{
			effects.AddRange(item.GetAttackEffects() ?? new StatusEffectStat[0]);
		}
		return effects.ToArray();
	}

	public StatusEffectStat[] GetAllEffects()
	{
		return inventory.OfType<IStats>().SelectMany(i => i.GetAllEffects() ?? new StatusEffectStat[0]).ToArray();
	}

	#endregion

	#region Stats

	private Stats BaseStats
	{
		get
		{
			if (baseStats == null)
			{
				baseStats = new Stats();
				if (asset != null && asset.Stats != null)
				{
					baseStats.CopyStats(asset.Stats);
				}
			}
			return baseStats;
		}
	}

	/// <summary>
	/// The character's own value: level-up points, the moves and health of the moment, or the base stats of its asset
	/// </summary>
	public int GetStatValue(PlayerStat.Type stat)
	{
		switch (stat)
		{
			case PlayerStat.Type.Constitution:
			case PlayerStat.Type.Awareness:
			case PlayerStat.Type.Reaction:
			case PlayerStat.Type.Speed:
			case PlayerStat.Type.Grit:
				return stats.GetStatValue(stat);
			case PlayerStat.Type.MovesLeft:
				return movesLeft;
			case PlayerStat.Type.Health:
				return health;
			case PlayerStat.Type.Moves:
				return Moves;
			default:
				return BaseStats.GetStatValue(stat);
		}
	}

	/// <summary>
	/// Points in a class
	/// </summary>
	public int GetStatValue(ClassType klass)
	{
		return stats.GetStatValue(klass);
	}

	public void SetStatValue(PlayerStat.Type stat, int value)
	{
		switch (stat)
		{
			case PlayerStat.Type.MovesLeft:
				movesLeft = Mathf.Max(0, value);
				break;
			case PlayerStat.Type.Health:
				health = Mathf.Clamp(value, 0, HealthMax);
				break;
			default:
				BaseStats.SetStatValue(stat, value);
				break;
		}
	}

	/// <summary>
	/// The character's value with its equipment and skills
	/// </summary>
	public int GetTotalStatValue(PlayerStat.Type stat)
	{
		switch (stat)
		{
			case PlayerStat.Type.Health:
			case PlayerStat.Type.MovesLeft:
			case PlayerStat.Type.Moves:
				return GetStatValue(stat);
			case PlayerStat.Type.VisibleRange:
				return Mathf.RoundToInt(VisibleRange);
			case PlayerStat.Type.StatusDefenseChance:
				return StatCalculator.GetStatusDefenseChance(this);
			case PlayerStat.Type.Initiative:
				return StatCalculator.GetInitiative(this);
			default:
				return GetStatValue(stat) + equipmentStatValue(stat, true) + skillStatValue(stat) + passiveStatValue(stat);
		}
	}

	public string GetTotalStatDisplayValue(PlayerStat.Type stat)
	{
		switch (stat)
		{
			case PlayerStat.Type.Attack:
				return Critical > 0 ? string.Format("{0}-{1}", Attack + DamageBonus, Critical + DamageBonus) : (Attack + DamageBonus).ToString();
			case PlayerStat.Type.Health:
				return string.Format("{0}/{1}", Health, HealthMax);
			case PlayerStat.Type.Range:
				return Range.ToString();
			default:
				return GetTotalStatValue(stat).ToString();
		}
	}

	/// <summary>
	/// Bonus of the worn equipment (usables count only when used)
	/// </summary>
	private int equipmentStatValue(PlayerStat.Type stat, bool withWeapon)
	{
		return inventory
			.Where(i => i.Type != EquipmentType.Usable && (withWeapon || i.Type != EquipmentType.Weapon))
			.OfType<IStats>()
			.Sum(i => i.GetStatValue(stat));
	}

	/// <summary>
	/// Bonus of the passive skills; an active skill's stats count only while it is used (PassiveEffects)
	/// </summary>
	private int skillStatValue(PlayerStat.Type stat)
	{
		return getSkills().Where(s => !s.Active && s.Stats != null).Sum(s => s.Stats.GetStatValue(stat));
	}

	/// <summary>
	/// Damage of the weapon in hand (or of the usable being thrown)
	/// </summary>
	public int Attack
	{
		get { return Weapon != null ? Weapon.Attack : GetStatValue(PlayerStat.Type.Attack); }
	}

	public int Critical
	{
		get { return Weapon != null ? Weapon.Critical : GetStatValue(PlayerStat.Type.Critical); }
	}

	/// <summary>
	/// Damage added to every hit by the character, its armor, items and skills
	/// </summary>
	public int DamageBonus
	{
		get { return GetStatValue(PlayerStat.Type.Attack) + equipmentStatValue(PlayerStat.Type.Attack, false) + skillStatValue(PlayerStat.Type.Attack) + passiveStatValue(PlayerStat.Type.Attack); }
	}

	public int Armor
	{
		get { return GetTotalStatValue(PlayerStat.Type.Armor); }
	}

	public float Range
	{
		get { return Weapon != null ? Weapon.Range : GetTotalStatValue(PlayerStat.Type.Range); }
	}

	/// <summary>
	/// Actions a turn
	/// </summary>
	public int Moves
	{
		get
		{
			int moves = BaseStats.GetStatValue(PlayerStat.Type.Moves);
			if (moves <= 0)
			{
				moves = DefaultMoves;
			}
			return Mathf.Max(1, moves + equipmentStatValue(PlayerStat.Type.Moves, true) + skillStatValue(PlayerStat.Type.Moves));
		}
	}

	public int MovesLeft
	{
		get { return movesLeft; }
	}

	#endregion

	#region Skills and specials

	/// <summary>
	/// Skills unlocked by the points in the character's classes and stats
	/// </summary>
	private List<SkillAsset> getSkills()
	{
		if (skillsCache == null)
		{
			skillsCache = AssetFinder.AllSkills.Where(s =>
				(s.Class != ClassType.None && stats.Classes.Contains(s.Class) && stats.GetStatValue(s.Class) >= s.Level)
				|| (s.Class == ClassType.None && s.Stat != PlayerStat.Type.None && stats.GetStatValue(s.Stat) >= s.Level))
				.ToList();
		}
		return skillsCache;
	}

	public UsableSpecial[] GetAllSpecials()
	{
		if (specialsCache == null)
		{
			// usables bring their special when used, not when carried
			specialsCache = getSkills().Select(s => s.Special)
				.Concat(inventory.Where(i => i.Type != EquipmentType.Usable).OfType<IStats>().SelectMany(e => e.GetAllSpecials()))
				.Where(s => s != UsableSpecial.None)
				.Distinct()
				.ToArray();
		}
		return specialsCache;
	}

	public bool HasSpecial(UsableSpecial special)
	{
		return GetAllSpecials().Contains(special);
	}

	/// <summary>
	/// The skill or item that brings a special, to read its stats
	/// </summary>
	public IStats GetSpecial(UsableSpecial special)
	{
		var skill = getSkills().FirstOrDefault(s => s.Special == special);
		if (skill != null)
		{
			return skill.Stats;
		}
		return inventory.Where(i => i.Type != EquipmentType.Usable).OfType<Equipment>().FirstOrDefault(e => e.Special == special);
	}

	/// <summary>
	/// Skills the player picks in battle
	/// </summary>
	public IEnumerable<IUsable> Usables
	{
		get
		{
			foreach (var skill in getSkills().Where(s => s.Active))
			{
				UsableSkill usable;
				if (!usableSkills.TryGetValue(skill, out usable))
				{
					usable = new UsableSkill() { Asset = skill };
					usableSkills.Add(skill, usable);
				}
				yield return usable;
			}
		}
	}

	/// <summary>
	/// Usables used on the character that last some turns (war cry, stims): their stats add to the character's
	/// </summary>
	public List<IUsable> PassiveEffects
	{
		get { return passiveEffects; }
	}

	private int passiveStatValue(PlayerStat.Type stat)
	{
		return passiveEffects.Sum(p => p.GetStatValue(stat));
	}

	public bool CanUseItem(IUsable usable)
	{
		return usable != null && usable.CanUse() && movesLeft > 0 && !Dead && !HasStatusEffect(CharacterStatus.Effect.Stunned);
	}

	/// <summary>
	/// The character uses (or receives) a usable: spends a use, heals by its Health, empties the clip for EmptyClip
	/// </summary>
	public void UseItem(IUsable item)
	{
		if (item == null)
		{
			return;
		}
		item.Use();
		int heal = item.GetStatValue(PlayerStat.Type.Health);
		if (heal > 0 && !Dead)
		{
			Damage = -heal;
		}
		if (item.Special == UsableSpecial.EmptyClip && Weapon != null)
		{
			Weapon.AmmoLeft = 0;
		}
		if (item.TurnsLeft > 0 && !passiveEffects.Contains(item))
		{
			passiveEffects.Add(item);
		}
		clearCache();
	}

	public void ShowSkillMessage(UsableSpecial special)
	{
		var skill = getSkills().FirstOrDefault(s => s.Special == special) ?? AssetFinder.AllSkills.FirstOrDefault(s => s.Special == special);
		Events.instance.Raise(new ShowMessageEvent()
		{
			Receiver = this,
			Message = skill != null ? skill.NameDisplay : special.ToString(),
			MessageType = ShowMessageEvent.Type.Skill,
		});
	}

	/// <summary>
	/// Forgets the skills and specials worked out from classes and equipment, after they change
	/// </summary>
	public void clearCache()
	{
		skillsCache = null;
		specialsCache = null;
	}

	#endregion

	#region Equipment

	/// <summary>
	/// Equipped weapon, armor, usable and item
	/// </summary>
	public List<IEquipment> Inventory
	{
		get { return inventory; }
	}

	/// <summary>
	/// The equipment the character came with; it comes back when the slot is emptied
	/// </summary>
	public IEnumerable<IEquipment> DefaultInventory
	{
		get { return defaultInventory; }
	}

	/// <summary>
	/// The weapon in hand: the usable while one is being thrown, else the equipped weapon
	/// </summary>
	public IWeapon Weapon
	{
		get
		{
			if (WeaponType == EquipmentType.Usable)
			{
				var usable = inventory.FirstOrDefault(i => i.Type == EquipmentType.Usable && i is IWeapon);
				if (usable != null)
				{
					return (IWeapon)usable;
				}
			}
			return GetEquipment(EquipmentType.Weapon) as IWeapon;
		}
	}

	public IEquipment GetEquipment(EquipmentType type)
	{
		return inventory.FirstOrDefault(i => i.Type == type) ?? body.FirstOrDefault(i => i.Type == type);
	}

	public bool HasEquipment(IEquipment equipment)
	{
		return inventory.Contains(equipment);
	}

	public bool CanRemoveItem(IEquipment equipment)
	{
		return inventory.Contains(equipment) && !defaultInventory.Contains(equipment);
	}

	private static bool isBodyPart(EquipmentType type)
	{
		return !CharacterUtils.GetEquipmentSlots().Contains(type);
	}

	/// <summary>
	/// Equips an item in place of another (or of the item in its slot); body parts replace the part of their type
	/// </summary>
	public void ReplaceItem(IEquipment toAdd, IEquipment toRemove = null)
	{
		if (toAdd == null)
		{
			if (toRemove != null)
			{
				RemoveItem(toRemove);
			}
			return;
		}
		if (inventory.Contains(toAdd) || body.Contains(toAdd))
		{
			return;
		}
		toAdd.Gender = gender;
		if (isBodyPart(toAdd.Type))
		{
			body.RemoveAll(b => b.Type == toAdd.Type);
			body.Add(toAdd);
		}
		else
		{
			if (toRemove == null || !inventory.Contains(toRemove))
			{
				toRemove = inventory.FirstOrDefault(i => i.Type == toAdd.Type);
			}
			if (toRemove != null)
			{
				inventory.Remove(toRemove);
			}
			inventory.Add(toAdd);
		}
		clearCache();
		if (toAdd.Type == EquipmentType.Weapon || toAdd.Type == EquipmentType.Item)
		{
			Reload();
		}
	}

	/// <summary>
	/// Takes an item off; the default item of its slot, if any, comes back
	/// </summary>
	public void RemoveItem(IEquipment item)
	{
		if (item == null)
		{
			return;
		}
		body.Remove(item);
		if (inventory.Remove(item))
		{
			var fallback = defaultInventory.FirstOrDefault(d => d.Type == item.Type && d != item);
			if (fallback != null && !inventory.Any(i => i.Type == item.Type))
			{
				inventory.Add(fallback);
			}
			clearCache();
			if (item.Type == EquipmentType.Weapon || item.Type == EquipmentType.Item)
			{
				Reload();
			}
		}
	}

	/// <summary>
	/// Gives back all equipment but the default
	/// </summary>
	public void ClearInventory()
	{
		inventory = new List<IEquipment>(defaultInventory);
		clearCache();
		Reload();
	}

	/// <summary>
	/// Equipment the character was built with (CharacterAssembly)
	/// </summary>
	public void AddDefaultItem(IEquipment item)
	{
		if (item == null)
		{
			return;
		}
		if (isBodyPart(item.Type))
		{
			ReplaceItem(item);
			return;
		}
		defaultInventory.RemoveAll(d => d.Type == item.Type);
		defaultInventory.Add(item);
		ReplaceItem(item);
	}

	public bool CanFire()
	{
		return !Dead && Weapon != null && Weapon.AmmoLeft > 0 && !HasStatusEffect(CharacterStatus.Effect.Stunned);
	}

	public bool CanReload
	{
		get
		{
			var weapon = GetEquipment(EquipmentType.Weapon) as IWeapon;
			return !Dead && weapon != null && movesLeft > 0 && !CanMoveOnly && weapon.AmmoLeft < weapon.AmmoCount;
		}
	}

	/// <summary>
	/// Fills the clip of the weapon: its Ammo with the items' and skills' bonus
	/// </summary>
	public void Reload()
	{
		var weapon = GetEquipment(EquipmentType.Weapon) as IWeapon;
		if (weapon == null)
		{
			return;
		}
		weapon.AmmoCount = Mathf.Max(1, equipmentStatValue(PlayerStat.Type.Ammo, true) + skillStatValue(PlayerStat.Type.Ammo));
		weapon.AmmoLeft = weapon.AmmoCount;
	}

	#endregion

	#region Turns

	public bool CanMove
	{
		get { return !Dead && movesLeft > 0 && !CanAttackOnly && !IsTurret && !HasStatusEffect(CharacterStatus.Effect.Stunned); }
	}

	public bool CanAttack
	{
		get { return !Dead && movesLeft > 0 && !CanMoveOnly && Weapon != null && !HasStatusEffect(CharacterStatus.Effect.Stunned); }
	}

	/// <summary>
	/// Can't use items or reload: stunned, or left with a move only
	/// </summary>
	public bool IsRestricted
	{
		get { return HasStatusEffect(CharacterStatus.Effect.Stunned) || CanMoveOnly; }
	}

	/// <summary>
	/// Gets the character ready for a mission: healed, reloaded, rested
	/// </summary>
	public void Initialize()
	{
		clearCache();
		currentStatusEffects.Clear();
		passiveEffects.Clear();
		hasRevived = false;
		hasBeenSeen = false;
		if (!Dead)
		{
			ResetHealth();
		}
		ReallyDead = Dead;
		WasDead = false;
		Overwatch = false;
		IsDefending = false;
		IsLowProfile = false;
		AsyncAttacking = false;
		IsFiring = false;
		WeaponType = EquipmentType.Weapon;
		resetTurn();
		IsDeferring = false;
		movesLeft = Moves;
		Reload();
		foreach (var usable in Usables.Concat(inventory.OfType<IUsable>()))
		{
			usable.Reset();
		}
	}

	/// <summary>
	/// Start of the character's turn: status effects tick and wear off, cooldowns run down
	/// </summary>
	public void IncrementTurn()
	{
		// a deferred turn resumes: it was counted when it first started
		if (IsDeferring)
		{
			IsDeferring = false;
			return;
		}
		resetTurn();
		gameStats.Turns++;

		currentStatusEffects.RemoveAll(s => s.Expired);
		foreach (var status in currentStatusEffects.ToList())
		{
			if (status.HealthChange != 0)
			{
				Events.instance.Raise(new StatusHealthChangeEvent()
				{
					Character = this,
					HealthChange = status.HealthChange,
				});
			}
			status.Increment();
		}

		foreach (var usable in Usables.Concat(inventory.OfType<IUsable>()))
		{
			usable.Increment();
		}
		passiveEffects.RemoveAll(p => p.TurnsLeft <= 0);

		if (HasSpecial(UsableSpecial.AutoReload) && Weapon != null && Weapon.AmmoLeft == 0)
		{
			Reload();
		}
	}

	public void EndTurn()
	{
		movesLeft = 0;
		Aiming = false;
		IsSelectingArea = false;
		WeaponType = EquipmentType.Weapon;
	}

	private void resetTurn()
	{
		MovementsOnTurn = 0;
		InterruptRefund = 0;
		OverwatchAttacks = 0;
		CloseCombatAttacks = 0;
		HasMoved = false;
		HasDodged = false;
		CanMoveOnly = false;
		CanAttackOnly = false;
		DidGetKill = false;
		DidGetKillShot = false;
		IsMovementInterrupted = false;
	}

	#endregion

	#region Experience

	public int Level
	{
		get { return gameStats.Level; }
	}

	public bool IsLevelUp
	{
		get { return Level < MaxLevel && gameStats.IsLevelUp(); }
	}

	/// <summary>
	/// Experience a character earns for killing this one
	/// </summary>
	public int XpEarned
	{
		get { return asset != null && asset.XpEarned > 0 ? asset.XpEarned : 10 * Mathf.Max(1, Level); }
	}

	/// <summary>
	/// Mercs learn at half the rate of the crew
	/// </summary>
	public float XpMultiplier
	{
		get { return IsMerc ? 0.5f : 1f; }
	}

	public void AddExperience(int xp)
	{
		gameStats.AddExperience(Mathf.Max(0, xp));
	}

	public void AddExperience(Mission.Experience experience)
	{
		AddExperience(experience.PlayerXP);
		gameStats.Missions++;
		gameStats.Hits += experience.Hits;
		gameStats.Damage += experience.Damage;
		gameStats.Kills += experience.Kills.Count;
	}

	/// <summary>
	/// Takes the level: adds the points chosen and heals
	/// </summary>
	public void LevelUp(CharacterStats change)
	{
		if (!IsLevelUp)
		{
			return;
		}
		stats.AddStats(change);
		gameStats.LevelUp();
		clearCache();
		ResetHealth();
	}

	/// <summary>
	/// Sets the level of a new character, without the experience
	/// </summary>
	public void SetLevel(int level)
	{
		gameStats.Level = Mathf.Clamp(level, 0, MaxLevel);
		gameStats.Experience = 0;
	}

	#endregion

	#region IPurchaseable

	public int Cost
	{
		get { return StatCalculator.GetCost(this); }
	}

	public int Quantity
	{
		get { return 1; }
	}

	public bool CanBuy(int credits, int teamSize, int maxTeamSize)
	{
		return credits >= Cost && teamSize < maxTeamSize;
	}

	#endregion

	#region Events

	private static void onLevelUp(LevelUpEvent e)
	{
		if (e.Character != null && e.StatsChange != null)
		{
			e.Character.LevelUp(e.StatsChange);
		}
	}

	private static void onRemoveEquipment(RemoveEquipmentEvent e)
	{
		if (e.Character != null)
		{
			e.Character.RemoveItem(e.ToRemove);
		}
	}

	private static void onReplaceEquipment(ReplaceEquipmentEvent e)
	{
		// on the board CharacterApply equips the character
		if (e.Character != null && e.Character.Object == null)
		{
			e.Character.ReplaceItem(e.ToAdd, e.ToRemove);
		}
	}

	private static void onMoveTo(MoveToEvent e)
	{
		if (e.Character != null)
		{
			e.Character.IsMoving = true;
		}
	}

	private static void onMoveToLocation(MoveToLocationEvent e)
	{
		if (e.Character != null)
		{
			e.Character.IsMoving = true;
		}
	}

	private static void onMoveCompleted(MoveCompletedEvent e)
	{
		if (e.Character != null)
		{
			e.Character.IsMoving = false;
		}
	}

	private static void onEndMove(EndMoveEvent e)
	{
		if (e.Character != null)
		{
			e.Character.IsMoving = false;
		}
	}

	private static void onDeath(DeathEvent e)
	{
		if (e.Character != null)
		{
			e.Character.IsMoving = false;
			e.Character.passiveEffects.Clear();
		}
	}

	private static void onUpdateCharacterName(UpdateCharacterNameEvent e)
	{
		if (e.Character != null && !string.IsNullOrEmpty(e.Name))
		{
			e.Character.Name = e.Name;
		}
	}

	// the name edit (CharacterNameEdit) names the character it shows
	private static void onPreviewName(PreviewNameEvent e)
	{
		onUpdateCharacterName(new UpdateCharacterNameEvent { Character = e.Character, Name = e.Name });
	}

	/// <summary>
	/// A shot spends a round of the clip; thrown usables spend their uses instead (CharacterApply)
	/// </summary>
	private static void onAttack(AttackEvent e)
	{
		var attacker = e.Attacker as Character;
		if (attacker != null && attacker.Weapon is Weapon && attacker.Weapon.AmmoLeft > 0)
		{
			attacker.Weapon.AmmoLeft--;
		}
	}

	#endregion

	#region ISerializable

	public void OnSerializing()
	{
	}

	public void OnDeserialized()
	{
		if (stats == null)
		{
			stats = new CharacterStats();
		}
		if (gameStats == null)
		{
			gameStats = new GameStats();
		}
		inventory = inventory == null ? new List<IEquipment>() : inventory.Where(i => i != null).ToList();
		defaultInventory = defaultInventory == null ? new List<IEquipment>() : defaultInventory.Where(i => i != null).ToList();
		body = body == null ? new List<IEquipment>() : body.Where(i => i != null).ToList();
		if (!string.IsNullOrEmpty(assetId))
		{
			asset = AssetFinder.AllCharacters.Concat(AssetFinder.AllCompanions).FirstOrDefault(a => a.ID == assetId);
		}
		if (!string.IsNullOrEmpty(voiceId))
		{
			voice = AssetFinder.AllVoices.FirstOrDefault(v => v.ID == voiceId);
		}
		currentStatusEffects = new List<CharacterStatus>();
		passiveEffects = new List<IUsable>();
		usableSkills = new Dictionary<SkillAsset, UsableSkill>();
		WeaponType = EquipmentType.Weapon;
		clearCache();
		Reload();
	}

	#endregion

	/// <summary>
	/// Takes on who another character is and what it has earned and carries (an edited copy handed back)
	/// </summary>
	public void SetCharacter(Character details)
	{
		if (details == null || details == this)
		{
			return;
		}
		name = details.name;
		gender = details.gender;
		Voice = details.voice;
		stats = details.stats;
		gameStats = details.gameStats;
		inventory = new List<IEquipment>(details.inventory);
		defaultInventory = new List<IEquipment>(details.defaultInventory);
		body = new List<IEquipment>(details.body);
		health = details.health;
		clearCache();
	}

	public override string ToString()
	{
		return name;
	}
}
