/*
 * Opens a board door when a moving character's path crosses its blocking collider or when
 * something calls Interact. Opening has two phases. Interact flips the open flag, which drives the
 * child animation, sound, indicator and cursor. DoorAnimDone then runs afterDoorOpened, which
 * clears the blocker and tells pathfinding and participants that the map changed. isRunning spans
 * from Interact until the blocker clears, and isOpening keeps afterDoorOpened from overlapping
 * itself. An optional IUnlockable gates opening and sets the light colour.
 */
using System.Collections;
using DG.Tweening;
using GameEvents;
using UnityEngine;


public class Door : Environment, IInteractable {

	[SerializeField] private Collider2D block;
	[SerializeField] private Collider2D range;
	[SerializeField] private AudioClip clip;
	[SerializeField] private SpriteRenderer lightSprite;
	[SerializeField] private GameObject indicator;
	private Vector3 indicatorStartScale;
	private ICharacterAnimation anim;
	private bool isRunning;
	private bool isOpen;
	private IUnlockable unlockable;
	/// <summary>
	/// Set once in Awake. It is true when the door started locked and stays true after unlocking,
	/// so that door always gets a pathfinding rescan instead of a grid refresh.
	/// </summary>
	private bool isLockedDoor;
	private bool isOpening;

	public Collider2D Block {

		get {
			return block;
		}
	}

	/// <summary>
	/// True when the blocker is wider than it is tall; for example, bounds of 3 by 1 give true.
	/// This chooses both the dividing plane and the indicator pulse size.
	/// </summary>
	public bool IsNS {

		get {

			return Block.bounds.size.x > Block.bounds.size.y;
		}
	}

	public Plane DividingPlane {

		get {

			if (!IsNS) {
				return new Plane(BoardUtility.East, transform.position);
			} else {
				return new Plane(BoardUtility.North, transform.position);
			}
		}
	}

	/// <summary>
	/// Returns the dividing plane oriented so the point lies on its positive side, flipping it when
	/// GetSide reports the negative side.
	/// </summary>
	public Plane GetFacingPlane (Vector3 point) {

		if (!DividingPlane.GetSide(point)) {
			return DividingPlane.flipped;
		} else {
			return DividingPlane;
		}
	}

	public bool IsPointOnSide (Vector3 point, Vector3 dir) {

		return DividingPlane.SameSide(point, transform.position + dir);
	}

	public bool IsOpen {

		get {
			return isOpen;
		}
	}

	/// <summary>
	/// Every write replays the animation bool and the sound, stops the indicator pulse tagged with
	/// this door, and resets the cursor that Environment set to Interact.
	/// </summary>
	private bool open {

		get {
			return isOpen;
		}
		set {

			isOpen = value;

			if (anim != null) {
				anim.SetBool("open", isOpen);
			}

			if (clip != null) {
				SoundManager.PlayClip(clip);
			}

			if (indicator) {
				DOTween.Kill(this);
				indicator.SetActive(false);
			}

			var cursor = GetComponent<ShowCursor>();

			if (cursor) {
				cursor.Type = CustomCursorAsset.CursorType.Default;
			}
		}
	}

	private Vector3 playerPosition {

		get {
			return ArenaManager.CurrentPlayer.Position;
		}
	}

	private bool canPlayerOpenDoor {

		get {
			return FollowManager.CurrentState != FollowManager.State.On || ArenaManager.CurrentPlayer == GameState.FollowLeader;
		}
	}

	protected override void Awake () {

		anim = GetComponentInChildren<ICharacterAnimation>();
		unlockable = GetComponent<IUnlockable>();

		if (unlockable != null) {
			isLockedDoor = !unlockable.IsUnlocked;
		}

		if (indicator) {
			indicatorStartScale = indicator.transform.localScale;
		}

		base.Awake();
	}


	private void OnEnable () {

		Events.instance.AddListener(new Events.EventDelegate<MoveToEvent>(onMoveTo));
		Events.instance.AddListener(new Events.EventDelegate<UnlockableUnlockedEvent>(onUnlocked));
		Events.instance.AddListener(new Events.EventDelegate<MoveCompletedEvent>(onMoveCompleted));
		Events.instance.AddListener(new Events.EventDelegate<ChooseEndTurnEvent>(onChooseEndTurn));
		Events.instance.AddListener(new Events.EventDelegate<ChooseOverwatchEvent>(onChooseOverwatch));
		Events.instance.AddListener(new Events.EventDelegate<ChooseReloadEvent>(onChooseReload));
	}


	private void OnDisable () {

		Events.instance.RemoveListener(new Events.EventDelegate<MoveToEvent>(onMoveTo));
		Events.instance.RemoveListener(new Events.EventDelegate<UnlockableUnlockedEvent>(onUnlocked));
		Events.instance.RemoveListener(new Events.EventDelegate<MoveCompletedEvent>(onMoveCompleted));
		Events.instance.RemoveListener(new Events.EventDelegate<ChooseEndTurnEvent>(onChooseEndTurn));
		Events.instance.RemoveListener(new Events.EventDelegate<ChooseOverwatchEvent>(onChooseOverwatch));
		Events.instance.RemoveListener(new Events.EventDelegate<ChooseReloadEvent>(onChooseReload));
	}


	protected override void Start () {

		base.Start();

		setLightSpriteColor();

		if (indicator) {

			// Pulses the indicator toward doorScale forever, tagged with this door so the open
			// setter can kill it.
			indicator.transform.DOScale(doorScale, 1f).SetLoops(-1, LoopType.Yoyo).SetId(this);
		}
	}


	private void checkEnemyAlert (Character character) {

		if (isInDoor(character)) {

			Events.instance.Raise(new CheckEnemyPodAlertedEvent { Character = character, Door = this });
		}
	}


	private void onChooseEndTurn (ChooseEndTurnEvent e) {

		checkEnemyAlert(e.Character);
	}


	private void onChooseOverwatch (ChooseOverwatchEvent e) {

		checkEnemyAlert(e.Character);
	}


	private void onChooseReload (ChooseReloadEvent e) {

		checkEnemyAlert(e.Character);
	}


	private void onUnlocked (UnlockableUnlockedEvent e) {

		if (e.Unlockable == unlockable) {

			// Recolours the light 0.1 seconds after the matching unlock event rather than at once.
			DOVirtual.DelayedCall(0.1f, () => { setLightSpriteColor(); });
		}
	}


	private void onMoveTo (MoveToEvent e) {

		// Any waypoint inside the closed blocker makes the door open itself as the character
		// arrives.
		if (!open && doesPathOverlap(e.Move.Path.vectorPath)) {

			StartCoroutine(watchCharacterDoorOpen(e.Character));
		}
	}


	private bool doesPathOverlap (System.Collections.Generic.List<Vector3> path) {

		foreach (Vector3 p in path) {

			if (block.OverlapPoint(p)) {
				return true;
			}
		}

		return false;
	}


	private Vector2 doorScale { get { return IsNS ? new Vector2(1.15f, 1.35f) : new Vector2(1.25f, 1.05f); } }


	private void onMoveCompleted (MoveCompletedEvent e) {

		if (!DialogDisplayUI.Open && e.Character.CompareTag("Player") && CanInteract && !open) {
			// The conditions are checked again one frame later, where moves left must also be
			// above zero before the player is prompted.
			StartCoroutine(alertIfPlayerCanOpen(e.Character));
		}
	}

	private IEnumerator alertIfPlayerCanOpen (Character character) {

		yield return null;

		if (CanInteract && !open && character.MovesLeft > 0) {
			Events.instance.Raise(new PlayerCanOpenDoorEvent { Character = character, Door = this, DoorLock = unlockable });
		}
	}

	private IEnumerator watchCharacterDoorOpen (Character character) {

		// Polls each frame while the mover is still the current attacker and opens the door once
		// it can. If the attacker changes first, the loop ends with the door still closed.
		while (!isOpen && BattleManager.CurrentAttacker == character) {

			if (CanInteract) {

				Interact();

				Events.instance.Raise(new CinematicEvent { Cinematic = new Cinematic {
					YieldDelay = 1f
				}});
				break;
			}


			yield return null;
		}
	}


	private bool isInDoor (Character character) {


		if (range != null && character != null) {
			return range.bounds.Contains(character.Position);
		}

		return false;
	}

	/// <summary>
	/// Always true in the demo scene and outside battle. In battle, the player must be allowed to
	/// open doors and stand inside the range bounds, and with no range collider that never holds.
	/// </summary>
	public bool CanInteract { get { return GameManager.IsDemoScene || (!BattleManager.InBattle || (canPlayerOpenDoor && canOpenAt(playerPosition))); } }


	private bool canOpenAt (Vector3 position) {

		if (range != null) {
			return range.bounds.Contains(position);
		}

		return false;
	}


	public bool CanAutoInteract (Character actor) {

		return true;
	}


	/// <summary>
	/// Only opens a closed door; the only write here flips closed to open. On failure, the locked
	/// message takes priority over the out-of-reach one, and a call made while an opening is
	/// already running shows no message.
	/// </summary>
	public void Interact (Transform child = null) {

		if (!isOpen) {

			if (unlockable == null || unlockable.IsUnlocked) {

				if (!isRunning && CanInteract) {

					isRunning = true;
					open = !open;
					return;
				}
			}

			if (unlockable != null && !unlockable.IsUnlocked) {
				Events.instance.Raise(new OpenAlertEvent { Message = I2.Loc.ScriptLocalization.code_door_locked });
			} else if (!CanInteract) {
				Events.instance.Raise(new OpenAlertEvent { Message = I2.Loc.ScriptLocalization.code_door_adjacent });
			}
		}
	}


	public void DoorAnimDone (float duration) {

		StartCoroutine(afterDoorOpened(duration));
	}


	private IEnumerator afterDoorOpened (float duration) {

		if (isRunning && !isOpening) {

			isOpening = true;

			yield return new WaitForSeconds(duration);

			if (block != null) {
				// The blocker follows the open flag, so an opened door stops blocking movement.
				block.enabled = !open;
			}

			yield return null;

			Events.instance.Raise(new DoorOpenedEvent { DoorBlock = block });

			isRunning = false;

			// Map updates wait 0.75 seconds after DoorOpenedEvent, and isOpening stays set for
			// another 0.75 seconds after them.
			yield return new WaitForSeconds(0.75f);

			if (isLockedDoor) {
				Events.instance.Raise(new ScanPathfindingEvent());
			} else {
				Events.instance.Raise(new MapGridRefreshEvent());
			}

			Events.instance.Raise(new UpdatedParticipantsEvent());

			yield return new WaitForSeconds(0.75f);

			isOpening = false;
		}
	}


	/// <summary>
	/// Has no effect once the door is open, so an opened doorway is never re-blocked.
	/// </summary>
	public void BlockDoorway (bool blocked) {

		if (block != null && !isOpen) {
			block.enabled = blocked;
		}
	}

	private void setLightSpriteColor () {

		if (lightSprite != null) {
			lightSprite.color = (unlockable == null || unlockable.IsUnlocked) ? GameColors.BlueBright : GameColors.BrightRed;
		}
	}
}
