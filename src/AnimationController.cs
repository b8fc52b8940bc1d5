/*
 * Drives a character's animator from game events: each handler checks that the event concerns this
 * character, then writes the change to the Character model and the matching animator parameter
 * through the private properties, which keep the two in step. SetCharacter must run before those
 * properties are used, since most of them dereference the character field. Two setCoverAndFacing
 * overloads choose cover and facing. The one taking an entity tries cover toward the nearest
 * target, then along the current facing, then any single cover, and starts a background
 * idle-variation loop; the one taking a direction faces that way and uses cover there if there is
 * any. EnterStateCallback reacts to animator states by clearing one-shot flags after the state's
 * length and by raising death and thrown-item events.
 */
using System;
using System.Collections;
using UnityEngine;

public class AnimationController : StateController<AnimationController.State>, ICharacter, FogSystem.IFogClipped
{
	/// <summary>
	/// Animator states reported to EnterStateCallback; Reload, Throw and the four death variants
	/// are the only ones it acts on.
	/// </summary>
	public enum State
	{
		PlayerDeactivated,
		PlayerActivate,
		Idle,
		Moving,
		Firing,
		Reload,
		Death,
		Throw,
		TurretDead,
		EnergyDead,
		PoisonDead
	}

	private Character character;

	private ICharacterAnimation anim;

	/// <summary>
	/// Starts true, so the object counts as hidden by fog until the fog system sets it through
	/// IsClipped.
	/// </summary>
	private bool isClipped = true;

	/// <summary>
	/// Guard flag so that repeated cover updates start at most one setIdleAlt loop; it is cleared
	/// only when that loop ends.
	/// </summary>
	private bool isIdleAltRunning;

	private bool isInBattle
	{
		get
		{
			return this.character.IsInBattle;
		}
		// Writes through to both the model and the animator. Any true assignment on a turret also
		// plays the turret activation sound, so callers check IsInBattle first to avoid replaying
		// it.
		set
		{
			this.character.IsInBattle = value;
			this.anim.SetBool("IsInBattle", value);

            if ((value) && (this.character.IsTurret))
            {
                SoundManager.PlayClip(SoundGameEffects.Type.ActivateTurret);
            }
		}
	}

	private bool isTurret
	{
		get
		{
			// Null-checked unlike the other properties, so it returns false rather than throwing
			// before SetCharacter has run.
			return this.character != null && this.character.IsTurret;
		}
		set
		{
			this.character.IsTurret = value;
			this.anim.SetBool("IsTurret", value);
		}
	}

	private bool isActivated
	{
		get
		{
			return this.character.Activated;
		}
		// Stored only on the character model; no animator parameter is written.
		set
		{
			this.character.Activated = value;
		}
	}

	private bool isCompanion
	{
		get
		{
			return this.character.IsCompanion;
		}
		set
		{
			this.character.IsCompanion = value;
			this.anim.SetBool("IsCompanion", value);
		}
	}

	private bool inCover
	{
		get
		{
			return this.character.InCover;
		}
		set
		{
			// Cover is sent to the animator as a float, 1 or 0, rather than as a bool.
			this.anim.SetFloat("Cover", value ? 1f : 0f);
			this.character.InCover = value;
		}
	}

	private bool isHit
	{
		get
		{
			// Read back from the animator's Hit float, so it reflects whatever was last written
			// there, compared to 1 with a tolerance.
			return Utils.Approximately(this.anim.GetFloat("Hit"), 1f);
		}
		set
		{
			this.anim.SetFloat("Hit", value ? 1f : 0f);
		}
	}

	private bool overwatch
	{
		get
		{
			return this.character.Overwatch;
		}
		set
		{
			this.character.Overwatch = value;
			this.anim.SetFloat("Overwatch", value ? 1f : 0f);
		}
	}

	private bool reload
	{
		get
		{
			return this.anim.GetBool("Reload");
		}
		set
		{
			this.anim.SetBool("Reload", value);
		}
	}

	private bool throwing
	{
		get
		{
			return this.anim.GetBool("Throw");
		}
		set
		{
			this.anim.SetBool("Throw", value);
		}
	}

	protected bool moving
	{
		get
		{
			return this.character.IsMoving;
		}
		// The getter reads the model but the setter writes only the animator, so assigning this
		// does not change character.IsMoving.
		set
		{
			this.anim.SetBool("Moving", value);
		}
	}

	private bool stunned
	{
		set
		{
			this.anim.SetFloat("Stunned", value ? 1f : 0f);
			// Cover is set to the opposite of stun, so ending a stun also marks the character as
			// in cover again, whatever cover is actually around.
			this.inCover = !value;
		}
	}

	private bool isEnergyDamage
	{
		// These two flags have no getter and are written only in onDamage; they keep their values
		// until the next qualifying damage overwrites them.
		set
		{
			this.anim.SetBool("IsEnergyDamage", value);
		}
	}

	private bool isPoisonDamage
	{
		set
		{
			this.anim.SetBool("IsPoisonDamage", value);
		}
	}

	private Vector2 facing
	{
		get
		{
			return this.character.Facing;
		}
		set
		{
			// Does nothing until Awake has fetched anim.
			if (this.anim != null)
			{
				// While aiming, the direction snaps to eight ways; otherwise
				// Utils.GetNormalizedDirection is used. The animator receives the stored,
				// normalized value, not the raw input.
				if (this.aim)
				{
					this.character.Facing = Utils.GetNormalized8WayDirection(value);
				}
				else
				{
					this.character.Facing = Utils.GetNormalizedDirection(value);
				}
				this.anim.SetFloat("MoveX", this.character.Facing.x);
				this.anim.SetFloat("MoveY", this.character.Facing.y);
			}
		}
	}

	private bool aim
	{
		get
		{
			return this.character.Aiming;
		}
		set
		{
			this.character.Aiming = value;
			this.anim.SetBool("Aim", value);
		}
	}

	private bool recoil
	{
		get
		{
			return this.anim.GetBool("Recoil");
		}
		set
		{
			this.anim.SetBool("Recoil", value);
		}
	}

	public bool IsClipped
	{
		get
		{
			return this.isClipped;
		}
		set
		{

            // An activated turret that is not yet in battle joins it the first time the fog
            // reveals it. isInBattle is set before JoinBattleEvent is raised, so this controller's
            // onJoinBattle finds it already in battle and skips it.
            if(((this.isTurret) && (this.isActivated)) && ((!value) && (!this.isInBattle)))
            {
                this.isInBattle = true;

                GameEvents.Events.instance.Raise(new GameEvents.JoinBattleEvent()
                {
                    Character = this.character
                });
            }

            this.isClipped = value;
		}
	}

	public Vector3 Center
	{
		get
		{
			return base.transform.position;
		}
	}

	protected override void Awake()
	{
		this.anim = base.GetComponent<ICharacterAnimation>();
		base.Awake();
	}

	private void OnEnable()
	{
		// Every handler below is registered here and has a matching RemoveListener call in
		// OnDisable.
		GameEvents.Events.instance.AddListener<GameEvents.EndTurnEvent>(new GameEvents.Events.EventDelegate<GameEvents.EndTurnEvent>(this.onEndTurn));
		GameEvents.Events.instance.AddListener<GameEvents.StartBattleEvent>(new GameEvents.Events.EventDelegate<GameEvents.StartBattleEvent>(this.onStartBattle));
		GameEvents.Events.instance.AddListener<GameEvents.AddCompanionEvent>(new GameEvents.Events.EventDelegate<GameEvents.AddCompanionEvent>(this.onAddCompanion));
		GameEvents.Events.instance.AddListener<GameEvents.StartTurnEvent>(new GameEvents.Events.EventDelegate<GameEvents.StartTurnEvent>(this.onStartTurn));
		GameEvents.Events.instance.AddListener<GameEvents.StartMoveEvent>(new GameEvents.Events.EventDelegate<GameEvents.StartMoveEvent>(this.onStartMove));
		GameEvents.Events.instance.AddListener<GameEvents.EndMoveEvent>(new GameEvents.Events.EventDelegate<GameEvents.EndMoveEvent>(this.onEndMove));
		GameEvents.Events.instance.AddListener<GameEvents.CinematicStartEvent>(new GameEvents.Events.EventDelegate<GameEvents.CinematicStartEvent>(this.onCinematicStart));
		GameEvents.Events.instance.AddListener<GameEvents.CinematicEndEvent>(new GameEvents.Events.EventDelegate<GameEvents.CinematicEndEvent>(this.onCinematicEnd));
		GameEvents.Events.instance.AddListener<GameEvents.ThrowItemEvent>(new GameEvents.Events.EventDelegate<GameEvents.ThrowItemEvent>(this.onThrowItem));
		GameEvents.Events.instance.AddListener<GameEvents.AddStatusEffectEvent>(new GameEvents.Events.EventDelegate<GameEvents.AddStatusEffectEvent>(this.onAddStatusEffect));
		GameEvents.Events.instance.AddListener<GameEvents.CoverChangeEvent>(new GameEvents.Events.EventDelegate<GameEvents.CoverChangeEvent>(this.onCoverChange));
		GameEvents.Events.instance.AddListener<GameEvents.FaceDirectionEvent>(new GameEvents.Events.EventDelegate<GameEvents.FaceDirectionEvent>(this.onFaceDirection));
		GameEvents.Events.instance.AddListener<GameEvents.AimEvent>(new GameEvents.Events.EventDelegate<GameEvents.AimEvent>(this.onAim));
		GameEvents.Events.instance.AddListener<GameEvents.RecoilEvent>(new GameEvents.Events.EventDelegate<GameEvents.RecoilEvent>(this.onRecoil));
		GameEvents.Events.instance.AddListener<GameEvents.DamageEvent>(new GameEvents.Events.EventDelegate<GameEvents.DamageEvent>(this.onDamage));
		GameEvents.Events.instance.AddListener<GameEvents.EnterOverwatchEvent>(new GameEvents.Events.EventDelegate<GameEvents.EnterOverwatchEvent>(this.onEnterOverwatch));
		GameEvents.Events.instance.AddListener<GameEvents.ExitOverwatchEvent>(new GameEvents.Events.EventDelegate<GameEvents.ExitOverwatchEvent>(this.onExitOverwatch));
		GameEvents.Events.instance.AddListener<GameEvents.ShowHitAnimationEvent>(new GameEvents.Events.EventDelegate<GameEvents.ShowHitAnimationEvent>(this.onShowHit));
		GameEvents.Events.instance.AddListener<GameEvents.ShowMovingAnimationEvent>(new GameEvents.Events.EventDelegate<GameEvents.ShowMovingAnimationEvent>(this.onShowMoving));
		GameEvents.Events.instance.AddListener<GameEvents.CoverDestroyedEvent>(new GameEvents.Events.EventDelegate<GameEvents.CoverDestroyedEvent>(this.onCoverDestroyed));
		GameEvents.Events.instance.AddListener<GameEvents.JoinBattleEvent>(new GameEvents.Events.EventDelegate<GameEvents.JoinBattleEvent>(this.onJoinBattle));
        GameEvents.Events.instance.AddListener<GameEvents.TurretActivatedEvent>(new GameEvents.Events.EventDelegate<GameEvents.TurretActivatedEvent>(this.onTurretActivated));
        GameEvents.Events.instance.AddListener<GameEvents.HideCharacterEvent>(new GameEvents.Events.EventDelegate<GameEvents.HideCharacterEvent>(this.onHideCharacter));
        GameEvents.Events.instance.AddListener<GameEvents.MoveToEvent>(new GameEvents.Events.EventDelegate<GameEvents.MoveToEvent>(this.onMoveTo));
        GameEvents.Events.instance.AddListener<GameEvents.ReloadEvent>(new GameEvents.Events.EventDelegate<GameEvents.ReloadEvent>(this.onReload));
    }

    private void OnDisable()
	{
		GameEvents.Events.instance.RemoveListener<GameEvents.EndTurnEvent>(new GameEvents.Events.EventDelegate<GameEvents.EndTurnEvent>(this.onEndTurn));
		GameEvents.Events.instance.RemoveListener<GameEvents.StartBattleEvent>(new GameEvents.Events.EventDelegate<GameEvents.StartBattleEvent>(this.onStartBattle));
		GameEvents.Events.instance.RemoveListener<GameEvents.AddCompanionEvent>(new GameEvents.Events.EventDelegate<GameEvents.AddCompanionEvent>(this.onAddCompanion));
		GameEvents.Events.instance.RemoveListener<GameEvents.StartTurnEvent>(new GameEvents.Events.EventDelegate<GameEvents.StartTurnEvent>(this.onStartTurn));
		GameEvents.Events.instance.RemoveListener<GameEvents.StartMoveEvent>(new GameEvents.Events.EventDelegate<GameEvents.StartMoveEvent>(this.onStartMove));
		GameEvents.Events.instance.RemoveListener<GameEvents.EndMoveEvent>(new GameEvents.Events.EventDelegate<GameEvents.EndMoveEvent>(this.onEndMove));
		GameEvents.Events.instance.RemoveListener<GameEvents.CinematicStartEvent>(new GameEvents.Events.EventDelegate<GameEvents.CinematicStartEvent>(this.onCinematicStart));
		GameEvents.Events.instance.RemoveListener<GameEvents.CinematicEndEvent>(new GameEvents.Events.EventDelegate<GameEvents.CinematicEndEvent>(this.onCinematicEnd));
		GameEvents.Events.instance.RemoveListener<GameEvents.ThrowItemEvent>(new GameEvents.Events.EventDelegate<GameEvents.ThrowItemEvent>(this.onThrowItem));
		GameEvents.Events.instance.RemoveListener<GameEvents.AddStatusEffectEvent>(new GameEvents.Events.EventDelegate<GameEvents.AddStatusEffectEvent>(this.onAddStatusEffect));
		GameEvents.Events.instance.RemoveListener<GameEvents.CoverChangeEvent>(new GameEvents.Events.EventDelegate<GameEvents.CoverChangeEvent>(this.onCoverChange));
		GameEvents.Events.instance.RemoveListener<GameEvents.FaceDirectionEvent>(new GameEvents.Events.EventDelegate<GameEvents.FaceDirectionEvent>(this.onFaceDirection));
		GameEvents.Events.instance.RemoveListener<GameEvents.AimEvent>(new GameEvents.Events.EventDelegate<GameEvents.AimEvent>(this.onAim));
		GameEvents.Events.instance.RemoveListener<GameEvents.RecoilEvent>(new GameEvents.Events.EventDelegate<GameEvents.RecoilEvent>(this.onRecoil));
		GameEvents.Events.instance.RemoveListener<GameEvents.DamageEvent>(new GameEvents.Events.EventDelegate<GameEvents.DamageEvent>(this.onDamage));
		GameEvents.Events.instance.RemoveListener<GameEvents.EnterOverwatchEvent>(new GameEvents.Events.EventDelegate<GameEvents.EnterOverwatchEvent>(this.onEnterOverwatch));
		GameEvents.Events.instance.RemoveListener<GameEvents.ExitOverwatchEvent>(new GameEvents.Events.EventDelegate<GameEvents.ExitOverwatchEvent>(this.onExitOverwatch));
		GameEvents.Events.instance.RemoveListener<GameEvents.ShowHitAnimationEvent>(new GameEvents.Events.EventDelegate<GameEvents.ShowHitAnimationEvent>(this.onShowHit));
		GameEvents.Events.instance.RemoveListener<GameEvents.ShowMovingAnimationEvent>(new GameEvents.Events.EventDelegate<GameEvents.ShowMovingAnimationEvent>(this.onShowMoving));
		GameEvents.Events.instance.RemoveListener<GameEvents.CoverDestroyedEvent>(new GameEvents.Events.EventDelegate<GameEvents.CoverDestroyedEvent>(this.onCoverDestroyed));
		GameEvents.Events.instance.RemoveListener<GameEvents.JoinBattleEvent>(new GameEvents.Events.EventDelegate<GameEvents.JoinBattleEvent>(this.onJoinBattle));
        GameEvents.Events.instance.RemoveListener<GameEvents.TurretActivatedEvent>(new GameEvents.Events.EventDelegate<GameEvents.TurretActivatedEvent>(this.onTurretActivated));
        GameEvents.Events.instance.RemoveListener<GameEvents.HideCharacterEvent>(new GameEvents.Events.EventDelegate<GameEvents.HideCharacterEvent>(this.onHideCharacter));
        GameEvents.Events.instance.RemoveListener<GameEvents.MoveToEvent>(new GameEvents.Events.EventDelegate<GameEvents.MoveToEvent>(this.onMoveTo));
        GameEvents.Events.instance.RemoveListener<GameEvents.ReloadEvent>(new GameEvents.Events.EventDelegate<GameEvents.ReloadEvent>(this.onReload));
	}

	private void Start()
	{
		// Hands this object to the fog system through FogToggleClippingEvent; OnDestroy raises the
		// same event again at the end of the object's life.
		GameEvents.Events.instance.Raise(new GameEvents.FogToggleClippingEvent
		{
			Clipped = this
		});
	}

	private void OnDestroy()
	{
		GameEvents.Events.instance.Raise(new GameEvents.FogToggleClippingEvent
		{
			Clipped = this
		});
	}

    private void onMoveTo(GameEvents.MoveToEvent e)
    {
        // A move order drops aim and cover for this character.
        if(e.Character == this.character)
        {
            this.aim = false;
            this.inCover = false;
        }
    }

    private void onHideCharacter(GameEvents.HideCharacterEvent e)
    {
        if (e.Character == this.character)
        {
            // Deactivating the GameObject runs OnDisable, so this character stops listening to all
            // its events until it is reactivated.
            this.gameObject.SetActive(false);
        }
    }

    private void onTurretActivated(GameEvents.TurretActivatedEvent e)
    {
        // Only turrets respond. Activation is followed by a JoinBattleEvent, which onJoinBattle
        // turns into isInBattle = true and the activation sound.
        if ((e.Character == this.character) && (this.character.IsTurret))
        {
            this.isActivated = true;

            GameEvents.Events.instance.Raise(new GameEvents.JoinBattleEvent()
            {
                Character = this.character
            });
        }
    }

	private void onJoinBattle(GameEvents.JoinBattleEvent e)
	{
		// The IsInBattle check keeps repeated join events from replaying the turret sound.
		if (e.IsCharacter(this.character) && !this.character.IsInBattle)
		{
            Debug.LogFormat("{0} join battle visible {1}", this.character.Name, this.character.IsVisible);
            this.isInBattle = true;
		}
	}

	private void onCoverDestroyed(GameEvents.CoverDestroyedEvent e)
	{
		// Not filtered by character, so any destroyed cover makes every listening character choose
		// its cover again.
		this.setCoverAndFacing(null);
	}

	private void onShowMoving(GameEvents.ShowMovingAnimationEvent e)
	{
		if (e.Character == this.character)
		{
			// Copies the model's moving flag to the animator; the cover call then returns early
			// while the character is moving.
			this.moving = this.character.IsMoving;
			this.setCoverAndFacing(null);
		}
	}

	private void onShowHit(GameEvents.ShowHitAnimationEvent e)
	{
		// Mechs never get the hit parameter.
		if (e.Character == this.character && !this.character.IsMech)
		{
			this.isHit = e.IsHit;
			this.setCoverAndFacing(null);
		}
	}

	private void onStartTurn(GameEvents.StartTurnEvent e)
	{
		if (e.Character == this.character)
		{
			// A new turn for this character ends overwatch and aiming on both the model and the
			// animator.
			this.overwatch = false;
			this.aim = false;
		}
	}

	private void onEnterOverwatch(GameEvents.EnterOverwatchEvent e)
	{
		if (e.Character == this.character)
		{
			this.overwatch = true;
			this.setCoverAndFacing(null);
		}
	}

	private void onExitOverwatch(GameEvents.ExitOverwatchEvent e)
	{
		// Acts only after the model has already cleared Overwatch, so the handler just brings the
		// animator in line with it.
		if (e.Character == this.character && !this.character.Overwatch)
		{
			this.overwatch = false;
			this.setCoverAndFacing(null);
		}
	}

	private void onRecoil(GameEvents.RecoilEvent e)
	{
		if (e.Character == this.character)
		{
			this.recoil = e.IsRecoiling;
		}
	}

	private void onAim(GameEvents.AimEvent e)
	{
		if (e.Character == this.character)
		{
			this.aim = e.IsAiming;
			// While aiming or moving, the character only turns toward e.Direction and leaves
			// cover; otherwise cover is chosen again toward the nearest target.
			if (e.IsAiming || this.character.IsMoving)
			{
				this.setFacingOnly(e.Direction);
				return;
			}
			this.setCoverAndFacing(null);
		}
	}

	protected void onFaceDirection(GameEvents.FaceDirectionEvent e)
	{
		if (e.Character == this.character && !this.character.IsFiring)
		{
			// Ignored while the character is firing. Ignoring cover, moving or a running cutscene
			// means it only turns.
			if (e.IgnoreCover || this.character.IsMoving || GameManager.IsCutscene)
			{
				this.setFacingOnly(e.Direction);
				return;
			}
			// e.Direction binds to the direction overload. The null literal used elsewhere binds
			// to the IEntity overload, because Vector3 is a struct and cannot be null.
			this.setCoverAndFacing(e.Direction);
		}
	}

	private void onCoverChange(GameEvents.CoverChangeEvent e)
	{
		if (e.Character == this.character && !this.character.IsFiring)
		{
			// Entering cover chooses cover again toward e.Target; leaving cover only clears the
			// flag and keeps the current facing.
			if (e.InCover)
			{
				this.setCoverAndFacing(e.Target);
				return;
			}
			this.inCover = e.InCover;
		}
	}

	private void onAddStatusEffect(GameEvents.AddStatusEffectEvent e)
	{
		if (e.Character == this.character && e.StatusEffect.StatusEffect == CharacterStatus.Effect.Stunned)
		{
			// Each stun application starts its own watcher, so several can run at once; each one
			// clears stunned once the effect is gone.
			base.StartCoroutine(this.watchStunned());
		}
	}

	private IEnumerator watchStunned()
	{
		this.stunned = true;
		// Polls the status every 0.1 seconds instead of waiting for a removal event.
		while (this.character.HasStatusEffect(CharacterStatus.Effect.Stunned))
		{
			yield return new WaitForSeconds(0.1f);
		}
		this.stunned = false;
		yield break;
	}

	private void onThrowItem(GameEvents.ThrowItemEvent e)
	{
		if (e.Character == this.character)
		{
			this.throwing = true;
		}
	}

	private void onCinematicStart(GameEvents.CinematicStartEvent e)
	{
		if (e.Cinematic != null && e.Cinematic.Origin == this.character)
		{
			// Only the character the cinematic originates from leaves cover.
			this.inCover = false;
		}
	}

	private void onCinematicEnd(GameEvents.CinematicEndEvent e)
	{
		// Every character chooses cover again when any cinematic ends, but this returns early
		// while GameManager.IsCutscene is still true.
		this.setCoverAndFacing(null);
	}

	private void onStartBattle(GameEvents.StartBattleEvent e)
	{
		setCoverAndFacing(null);
	}

	private void onStartMove(GameEvents.StartMoveEvent e)
	{
		if (e.Character == this.character)
		{
            inCover = false;
            // Starting to move clears cover and the model's firing flag, which onFaceDirection and
            // onCoverChange check.
            this.character.IsFiring = false;
		}
	}

	private void onEndMove(GameEvents.EndMoveEvent e)
	{
		// Reacts only when a different character finishes moving. This character's cover is then
		// chosen again through executeDelayed with a delay of 1.
		if (e.Character != this.character)
		{
			base.StartCoroutine(executeDelayed(1f, delegate
			{
				this.setCoverAndFacing(null);
			}));
		}
	}

	private void onEndTurn(GameEvents.EndTurnEvent e)
	{
		if (e.Character == this.character)
		{
			this.setCoverAndFacing(null);
			// Cover is chosen first, then the model's SetLowProfile runs.
			this.character.SetLowProfile();
		}
	}

	private void onDamage(GameEvents.DamageEvent e)
	{
		// Only enemies that can use a death animation get the energy and poison flags, taken from
		// the attacker's weapon ammo type. For example, Energy ammo sets IsEnergyDamage true and
		// IsPoisonDamage false.
		if (this.character.CompareTag("Enemy") && e.IsDamaged(this.character) && this.character.CanUseDeathAnimation)
		{
			this.isEnergyDamage = (e.Attacker.Weapon.AmmoType == AmmoType.Energy);
			this.isPoisonDamage = (e.Attacker.Weapon.AmmoType == AmmoType.Bio);
		}
		// Every damage event, whoever was hit, makes this character choose cover again after a
		// delay of 1.
		base.StartCoroutine(executeDelayed(1f, delegate
		{
			this.setCoverAndFacing(null);
		}));
	}

	private void onReload(GameEvents.ReloadEvent e)
	{
		if (e.Character == this.character)
		{
			this.reload = true;
		}
	}

	private void onAddCompanion(GameEvents.AddCompanionEvent e)
	{
		if (this.character == e.Character)
		{
			// Sets the model flag directly, skipping the animator parameter and the turret sound
			// that the isInBattle setter would write.
			this.character.IsInBattle = true;
		}
	}

	protected override bool ensureSingleStateCall
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// Receives the entered state and its length. The reload and throw flags are cleared through
	/// executeDelayed once that length has passed.
	/// </summary>
	public override void EnterStateCallback(State state, float length)
	{
		switch (state)
		{
		case State.Reload:
			base.StartCoroutine(executeDelayed(length, delegate
			{
				this.reload = false;
			}));
			return;
		case State.Death:
		case State.TurretDead:
		case State.EnergyDead:
		case State.PoisonDead:
			Debug.LogFormat("{0} has died ({1})", this.character.Name, this.gameObject);
			// All four death states raise the same DeathEvent.
			GameEvents.Events.instance.Raise(new GameEvents.DeathEvent
			{
				Character = this.character
			});
			return;
		case State.Throw:
			// The state length is passed as Delay to whoever handles SpawnThrownItemEvent.
			GameEvents.Events.instance.Raise(new GameEvents.SpawnThrownItemEvent
			{
				Character = this.character,
				Delay = length
			});
			base.StartCoroutine(executeDelayed(length, delegate
			{
				this.throwing = false;
			}));
			return;
		default:
			return;
		}
	}

	/// <summary>
	/// While moving, this overload only turns the character. Otherwise it looks up cover in the
	/// normalized direction. Real cover there puts the character in cover facing that direction. No
	/// cover there but some cover nearby falls back to the single cover through setCoverToUse.
	/// Cover of type None, or no cover at all, leaves cover and faces the direction.
	/// </summary>
	private void setCoverAndFacing(Vector3 direction)
	{
		if (character.IsMoving)
		{
			setFacingOnly(direction);
			return;
		}

		CoverGrouping characterCoverGroup = CoverGrouping.New(character);
		Cover coverInDirection = characterCoverGroup.GetCoverInDirection(Utils.GetNormalizedDirection(direction));

		if (coverInDirection != null && coverInDirection.Type != CoverType.None)
		{
			inCover = true;
			// facing receives the raw direction; the facing setter normalizes it.
			facing = direction;
		}
		else if ((coverInDirection == null) && (characterCoverGroup.AllCover.Count > 0))
		{
			coverInDirection = characterCoverGroup.GetSingleCover();

			if (coverInDirection != null && coverInDirection.Type != CoverType.None)
			{
				setCoverToUse(coverInDirection);
			}
			else
			{
				setFacingOnly(direction);
			}
		}
		else
		{
			inCover = false;
			facing = direction;
		}

		// Uses whichever cover was last looked up, including the single-cover fallback, and is set
		// even when that cover was not entered.
		character.IsNextToCover = coverInDirection != null && coverInDirection.Utilization != CoverUtilization.Flanked;
	}

	/// <summary>
	/// Tries three sources in order and stops at the first that setCoverToUse accepts: cover toward
	/// nearest (or the closest target from ArenaManager), cover along the current facing, then the
	/// single cover. If none is accepted, inCover and facing keep their previous values.
	/// </summary>
	private void setCoverAndFacing(IEntity nearest = null)
	{
		if (character.Dead || character.IsMoving ||
			GameManager.IsTitleScene || GameManager.IsBaseScene || GameManager.IsCutscene)
		{
			return;
		}

		bool coverUsed = false;
		CoverGrouping characterCoverGroup = CoverGrouping.New(character);

		if (nearest == null)
		{
			nearest = ArenaManager.FindClosestTarget(character);
		}

		if (!coverUsed && nearest != null)
		{
			Cover coverInDirection = characterCoverGroup.GetCoverInDirection(nearest.Position - character.Position);
			coverUsed = setCoverToUse(coverInDirection);
		}
		if (!coverUsed)
		{
			Cover coverInDirection2 = characterCoverGroup.GetCoverInDirection(facing);
			coverUsed = setCoverToUse(coverInDirection2);
		}
		if (!coverUsed)
		{
			Cover singleCover = characterCoverGroup.GetSingleCover();
			coverUsed = setCoverToUse(singleCover);
		}

		// Overwrites the IsNextToCover values written by each setCoverToUse call with whether
		// cover was actually used.
		character.IsNextToCover = coverUsed;
		// Started on each pass that gets this far; setIdleAlt exits at once if a loop is already
		// running.
		StartCoroutine(setIdleAlt());
	}

	private void setFacingOnly(Vector3 direction)
	{
		inCover = false;
		facing = direction;
	}

	/// <summary>
	/// Accepts cover only if it has a type, is neither unused nor flanked, and has no entity or a
	/// living one; the character then enters it facing cover.Direction. IsNextToCover is written
	/// first for any non-flanked cover, even one that is then rejected.
	/// </summary>
	private bool setCoverToUse(Cover cover)
	{
		character.IsNextToCover = cover != null && cover.Utilization != CoverUtilization.Flanked;

		if (cover != null
			&& cover.Type != CoverType.None
			&& cover.Utilization != CoverUtilization.None
			&& cover.Utilization != CoverUtilization.Flanked
			&& (cover.Entity == null || !cover.Entity.Dead))
		{
			inCover = true;
			facing = cover.Direction;
			return true;
		}

		return false;
	}

	private IEnumerator setIdleAlt()
	{
		if (isIdleAltRunning)
		{
			yield break;
		}

		isIdleAltRunning = true;
		// Loops until it is this character's turn. The check runs only between cycles, so the exit
		// can lag by up to one full wait.
		while (!BattleManager.IsTurn(character))
		{
			// For example, waitTime 30 and altDelay 2: after 30 seconds, if it is still not its
			// turn and it is out of cover, Idle is set to 1 for 2 seconds, then back to 0.
			float waitTime = UnityEngine.Random.Range(10f, 60f);
			float altDelay = UnityEngine.Random.Range(1f, 5f);
			yield return new WaitForSeconds(waitTime);

			if (!BattleManager.IsTurn(character) && !inCover)
			{
				anim.SetFloat("Idle", 1f);
				yield return new WaitForSeconds(altDelay);
			}

			anim.SetFloat("Idle", 0f);
		}
		isIdleAltRunning = false;
	}

	public void SetCharacter(Character details)
	{
		// Must run before events arrive, since most handlers compare against character and most
		// property accessors dereference it.
		character = details;
		// Flags come from the character's tag. Only the Player and Enemy tags start in battle, so
		// turrets and companions start outside it.
		isTurret = character.CompareTag("Turret");
		isCompanion = character.CompareTag("Companion");
		isInBattle = (character.CompareTag("Player") || character.CompareTag("Enemy"));

		if (character.IsMech)
		{
			// Mechs play their animations at 0.7 speed.
			anim.SetAnimationSpeed(0.7f);
		}
	}
}
