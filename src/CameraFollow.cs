/*
 * Moves an orthographic Unity camera each LateUpdate according to a State: following a character,
 * panning to a focus point, dragging with the pointer, stepping with the arrow axis, or tracking
 * the on-screen cursor while a controller stick moves. Game events registered in OnEnable set the
 * state, focus point, pan duration, offset and lock flag, and LateUpdate reads them. Each frame
 * LateUpdate first starts an input state if idle, then checks whether the current state should
 * end, then moves. Every position written goes through clamping to cameraBounds, which
 * setCameraBounds derives from the mission's level bounds and the camera extents. It is then
 * snapped to a 32-pixels-per-unit grid.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class CameraFollow : MonoBehaviour
{
	/// <summary>
	/// Returns the half-width and half-height of the view in world units, e.g. orthographicSize 10
	/// at aspect 16/9 gives (17.78, 10).
	/// </summary>
	public static Vector2 GetCameraExtents(Camera camera)
	{
		return new Vector2(camera.orthographicSize * ScreenResolutionManager.CurrentAspect, camera.orthographicSize);
	}

	public Bounds CameraVisibleBounds
	{
		get
		{
			// Full visible rectangle centred on the camera's x and y, with z and depth set to
			// zero.
			return new Bounds(new Vector3(base.transform.position.x, base.transform.position.y, 0f), new Vector3(this.cam.orthographicSize * ScreenResolutionManager.CurrentAspect * 2f, this.cam.orthographicSize * 2f, 0f));
		}
	}

	public CameraFollow.State CurrentState { get; private set; }

	private float dragSmooth
	{
		get
		{
			// Scales the pointer delta during a drag; it falls as the zoom multiplier rises, and
			// multipliers outside 1 to 5 use 10.
			int num = this.cameraSizeMultiplier;
			switch (num)
			{
			case 1:
				return 50f;
			case 2:
				return 26f;
			case 3:
				return 18f;
			case 4:
				return 12f;
			case 5:
				return 10f;
			default:
				return 10f;
			}
		}
	}

	private float translateSmooth
	{
		get
		{
			// Per-frame step for each unit of arrow-axis input, chosen by screen size and zoom
			// multiplier, plus Settings.ReticleSpeed. For example 1080p at multiplier 2 gives 0.05
			// + ReticleSpeed. Screen sizes not listed get ReticleSpeed alone.
			float num = 0f;
			switch (ScreenResolutionManager.CurrentScreen)
			{
			case ScreenResolutionManager.ScreenSize.r720p:
			{
				int num2 = this.cameraSizeMultiplier;
				switch (num2)
				{
				case 1:
					num = 0.1f;
					break;
				case 2:
					num = 0.05f;
					break;
				case 3:
					num = 0.03f;
					break;
				case 4:
					num = 0.02f;
					break;
				case 5:
					num = 0.01f;
					break;
				default:
					num = 0.05f;
					break;
				}
				break;
			}
			case ScreenResolutionManager.ScreenSize.r1080p:
			{
				int num3 = this.cameraSizeMultiplier;
				switch (num3)
				{
				case 1:
					num = 0.07f;
					break;
				case 2:
					num = 0.05f;
					break;
				case 3:
					num = 0.03f;
					break;
				case 4:
					num = 0.02f;
					break;
				case 5:
					num = 0.01f;
					break;
				default:
					num = 0.05f;
					break;
				}
				break;
			}
			case ScreenResolutionManager.ScreenSize.r4K:
			{
				int num4 = this.cameraSizeMultiplier;
				switch (num4)
				{
				case 1:
					num = 0.15f;
					return num + Settings.ReticleSpeed;
				case 2:
					num = 0.08f;
					return num + Settings.ReticleSpeed;
				case 3:
					num = 0.06f;
					return num + Settings.ReticleSpeed;
				case 4:
					num = 0.05f;
					return num + Settings.ReticleSpeed;
				case 5:
					num = 0.025f;
					return num + Settings.ReticleSpeed;
				}
				num = 0.1f;
				break;
			}
			}
			return num + Settings.ReticleSpeed;
		}
	}

	private Transform cursorTarget
	{
		get
		{
			// Found lazily; if no CursorDisplay exists the field stays null and the search repeats
			// on every access.
			if (this._cursorTarget == null)
			{
				CursorDisplay cursorDisplay = UnityEngine.Object.FindObjectOfType<CursorDisplay>();
				if (cursorDisplay)
				{
					this._cursorTarget = cursorDisplay.transform;
				}
			}
			return this._cursorTarget;
		}
	}

	private Transform mainTarget
	{
		get
		{
			// Priority order: title target, current attacker, first team member outside battle,
			// then the stored fallback. The setter only writes the fallback, so it has no effect
			// while any earlier source is present.
			if (TitleManager.Target != null)
			{
				return TitleManager.Target;
			}
			if (BattleManager.CurrentAttacker != null)
			{
				return BattleManager.CurrentAttacker.Object.transform;
			}
			if (!BattleManager.InBattle && GameState.Team != null && GameState.Team.Count > 0 && GameState.Team[0].Object != null)
			{
				return GameState.Team[0].Object.transform;
			}
			if (this._mainTarget != null)
			{
				return this._mainTarget;
			}
			return null;
		}
		set
		{
			this._mainTarget = value;
		}
	}

	private Vector3? focusTarget
	{
		get
		{
			// Cutscenes lift the focus 2 units; otherwise the cinematic offset is added when set.
			// The setter resets the pan timer, so each new focus restarts pan timing.
			if (GameManager.IsCutscene && this._focusTarget != null)
			{
				return this._focusTarget + new Vector3?(new Vector3(0f, 2f, 0f));
			}
			if (this.offsetTarget != null && this._focusTarget != null)
			{
				return this._focusTarget + this.offsetTarget;
			}
			return this._focusTarget;
		}
		set
		{
			this._panElapsed = 0f;
			this._focusTarget = value;
		}
	}

	private int cameraSizeMultiplier
	{
		get
		{
			// Rounded zoom multiplier from a cached CameraSize on the same object, or 1 when there
			// is none.
			if (this.camSize == null)
			{
				this.camSize = base.GetComponent<CameraSize>();
			}
			if (this.camSize)
			{
				return Mathf.RoundToInt(this.camSize.CurrentCameraMultiplier);
			}
			return 1;
		}
	}

	private bool isCameraAuto
	{
		get
		{
			return DialogDisplayUI.Open || !Settings.ManualPanCamera;
		}
	}

	private bool canMoveCamera
	{
		get
		{
			// Player input may start a drag or arrow move only when unlocked and no dialog is
			// open. It also needs either manual panning enabled or an unpaused arena turn of a
			// player character that is not following.
			return !this.locked && !DialogDisplayUI.Open && (Settings.ManualPanCamera || (GameManager.IsArenaScene && !GameManager.IsPaused && BattleManager.CurrentAttacker != null && BattleManager.CurrentAttacker.IsPlayerCharacter && !BattleManager.CurrentAttacker.IsFollowing));
		}
	}

	private float smooth
	{
		get
		{
			// Used only by moveCamera(Vector2), so kick shakes also scale by whatever state is
			// current; states other than Translate and Drag use defaultSmooth.
			CameraFollow.State currentState = this.CurrentState;
			if (currentState == CameraFollow.State.Translate)
			{
				return this.translateSmooth;
			}
			if (currentState == CameraFollow.State.Drag)
			{
				return this.dragSmooth;
			}
			return this.defaultSmooth;
		}
	}

	private Vector2 cameraExtents
	{
		get
		{
			return CameraFollow.GetCameraExtents(this.cam);
		}
	}

	public float? PanDuration
	{
		get
		{
			// A null duration is replaced on read by 2 s when the focus is over 30 units away,
			// else 1.5 s. The value stays cached until it is set to null again.
			if (this._panDuration == null)
			{
				if (this.focusTarget != null && Vector3.Distance(this.focusTarget.Value, base.transform.position) > 30f)
				{
					this._panDuration = new float?(2f);
				}
				else
				{
					this._panDuration = new float?(1.5f);
				}
			}
			return this._panDuration;
		}
		set
		{
			this._panDuration = value;
		}
	}

	private float panT
	{
		get
		{
			// Fraction of the pan time elapsed, used as the Lerp factor from the current position
			// each frame. With duration 1.5 and 0.75 s elapsed, t = 0.5 moves the camera halfway
			// to the focus that frame. A duration of zero or less falls back to 2 × deltaTime.
			float? panDuration = this.PanDuration;
			if (panDuration == null || this.PanDuration <= 0f || panDuration == null)
			{
				return 2f * Time.deltaTime;
			}
			return this._panElapsed / this.PanDuration.Value;
		}
	}

	/// <summary>
	/// Each listener added here has a matching removal in OnDisable; keep the two lists in step.
	/// </summary>
	private void OnEnable()
	{
		GameEvents.Events.instance.AddListener<GameEvents.SceneStartEvent>(new GameEvents.Events.EventDelegate<GameEvents.SceneStartEvent>(this.onSceneStart));
		GameEvents.Events.instance.AddListener<GameEvents.FocusOnEvent>(new GameEvents.Events.EventDelegate<GameEvents.FocusOnEvent>(this.onFocusOn));
		GameEvents.Events.instance.AddListener<GameEvents.FocusOnTargetEvent>(new GameEvents.Events.EventDelegate<GameEvents.FocusOnTargetEvent>(this.onFocusOnTarget));
		GameEvents.Events.instance.AddListener<GameEvents.LockCameraEvent>(new GameEvents.Events.EventDelegate<GameEvents.LockCameraEvent>(this.onLockCamera));
		GameEvents.Events.instance.AddListener<GameEvents.TacticalCompletedEvent>(new GameEvents.Events.EventDelegate<GameEvents.TacticalCompletedEvent>(this.onTacticalCompleted));
		GameEvents.Events.instance.AddListener<GameEvents.MoveToEvent>(new GameEvents.Events.EventDelegate<GameEvents.MoveToEvent>(this.onMoveTo));
		GameEvents.Events.instance.AddListener<GameEvents.MoveCompletedEvent>(new GameEvents.Events.EventDelegate<GameEvents.MoveCompletedEvent>(this.onMoveCompleted));
		GameEvents.Events.instance.AddListener<GameEvents.SelectEvent>(new GameEvents.Events.EventDelegate<GameEvents.SelectEvent>(this.onSelect));
		GameEvents.Events.instance.AddListener<GameEvents.FireShakeEvent>(new GameEvents.Events.EventDelegate<GameEvents.FireShakeEvent>(this.onFireShake));
		GameEvents.Events.instance.AddListener<GameEvents.KickShakeEvent>(new GameEvents.Events.EventDelegate<GameEvents.KickShakeEvent>(this.onKickShake));
		GameEvents.Events.instance.AddListener<GameEvents.CameraZoomUpdatedEvent>(new GameEvents.Events.EventDelegate<GameEvents.CameraZoomUpdatedEvent>(this.onZoomUpdated));
		GameEvents.Events.instance.AddListener<GameEvents.EndTurnEvent>(new GameEvents.Events.EventDelegate<GameEvents.EndTurnEvent>(this.onEndTurnEvent));
		GameEvents.Events.instance.AddListener<GameEvents.DrawPathEvent>(new GameEvents.Events.EventDelegate<GameEvents.DrawPathEvent>(this.onDrawPath));
		GameEvents.Events.instance.AddListener<GameEvents.CinematicDialogStartEvent>(new GameEvents.Events.EventDelegate<GameEvents.CinematicDialogStartEvent>(this.onCinematicStart));
		GameEvents.Events.instance.AddListener<GameEvents.CinematicDialogEndEvent>(new GameEvents.Events.EventDelegate<GameEvents.CinematicDialogEndEvent>(this.onCinematicEnd));
	}

	private void OnDisable()
	{
		GameEvents.Events.instance.RemoveListener<GameEvents.SceneStartEvent>(new GameEvents.Events.EventDelegate<GameEvents.SceneStartEvent>(this.onSceneStart));
		GameEvents.Events.instance.RemoveListener<GameEvents.FocusOnEvent>(new GameEvents.Events.EventDelegate<GameEvents.FocusOnEvent>(this.onFocusOn));
		GameEvents.Events.instance.RemoveListener<GameEvents.FocusOnTargetEvent>(new GameEvents.Events.EventDelegate<GameEvents.FocusOnTargetEvent>(this.onFocusOnTarget));
		GameEvents.Events.instance.RemoveListener<GameEvents.LockCameraEvent>(new GameEvents.Events.EventDelegate<GameEvents.LockCameraEvent>(this.onLockCamera));
		GameEvents.Events.instance.RemoveListener<GameEvents.TacticalCompletedEvent>(new GameEvents.Events.EventDelegate<GameEvents.TacticalCompletedEvent>(this.onTacticalCompleted));
		GameEvents.Events.instance.RemoveListener<GameEvents.MoveToEvent>(new GameEvents.Events.EventDelegate<GameEvents.MoveToEvent>(this.onMoveTo));
		GameEvents.Events.instance.RemoveListener<GameEvents.MoveCompletedEvent>(new GameEvents.Events.EventDelegate<GameEvents.MoveCompletedEvent>(this.onMoveCompleted));
		GameEvents.Events.instance.RemoveListener<GameEvents.SelectEvent>(new GameEvents.Events.EventDelegate<GameEvents.SelectEvent>(this.onSelect));
		GameEvents.Events.instance.RemoveListener<GameEvents.FireShakeEvent>(new GameEvents.Events.EventDelegate<GameEvents.FireShakeEvent>(this.onFireShake));
		GameEvents.Events.instance.RemoveListener<GameEvents.KickShakeEvent>(new GameEvents.Events.EventDelegate<GameEvents.KickShakeEvent>(this.onKickShake));
		GameEvents.Events.instance.RemoveListener<GameEvents.CameraZoomUpdatedEvent>(new GameEvents.Events.EventDelegate<GameEvents.CameraZoomUpdatedEvent>(this.onZoomUpdated));
		GameEvents.Events.instance.RemoveListener<GameEvents.EndTurnEvent>(new GameEvents.Events.EventDelegate<GameEvents.EndTurnEvent>(this.onEndTurnEvent));
		GameEvents.Events.instance.RemoveListener<GameEvents.DrawPathEvent>(new GameEvents.Events.EventDelegate<GameEvents.DrawPathEvent>(this.onDrawPath));
		GameEvents.Events.instance.RemoveListener<GameEvents.CinematicDialogStartEvent>(new GameEvents.Events.EventDelegate<GameEvents.CinematicDialogStartEvent>(this.onCinematicStart));
		GameEvents.Events.instance.RemoveListener<GameEvents.CinematicDialogEndEvent>(new GameEvents.Events.EventDelegate<GameEvents.CinematicDialogEndEvent>(this.onCinematicEnd));
	}

	private void Start()
	{
		// Needs a GameObject tagged "Mission Manager" carrying an IMission; setCameraBounds does
		// nothing until this is found.
		this.missionManager = GameObject.FindGameObjectWithTag("Mission Manager").GetComponent<IMission>();
		this.cam = base.GetComponent<Camera>();
	}

	private void LateUpdate()
	{
		// Nothing moves while the main menu is open.
		if (MainMenu.IsOpen)
		{
			return;
		}
		if (this.CurrentState == CameraFollow.State.None)
		{
			// Input can only start a state from None, with priority drag, then arrow axis, then
			// controller stick.
			if (this.canMoveCamera && InputConsolidated.GetDrag(1))
			{
				this.dragCamOrigin = base.transform.position;
				this.dragScreenClickOrigin = InputConsolidated.GetDragPosition();
				this.CurrentState = CameraFollow.State.Drag;
			}
			else if (this.canMoveCamera && ArenaInput.IsAxisMoving(ArenaInput.AxisActions.Arrow))
			{
				this.CurrentState = CameraFollow.State.Translate;
			}
			else if (InputConsolidated.IsControllerInUse && ArenaInput.IsAxisMoving(ArenaInput.AxisActions.MoveInput) && BattleManager.CanAcceptInput)
			{
				this.CurrentState = CameraFollow.State.FollowStick;
			}
		}
		if (this.CurrentState == CameraFollow.State.Pan && this.focusTarget != null)
		{
			// The pan timer advances before the end check below, so a pan ends on the first frame
			// elapsed exceeds the duration.
			this._panElapsed += Time.deltaTime;
		}
		// Each input state returns to None as soon as its input stops; FollowStick also ends when
		// the arrow axis takes over.
		if (this.CurrentState == CameraFollow.State.Drag && !InputConsolidated.GetDrag(1))
		{
			this.CurrentState = CameraFollow.State.None;
		}
		else if (this.CurrentState == CameraFollow.State.Translate && !ArenaInput.IsAxisMoving(ArenaInput.AxisActions.Arrow))
		{
			this.CurrentState = CameraFollow.State.None;
		}
		else if (this.CurrentState == CameraFollow.State.FollowStick && (!BattleManager.CanAcceptInput || !InputConsolidated.IsControllerInUse || ArenaInput.IsAxisMoving(ArenaInput.AxisActions.Arrow)))
		{
			this.CurrentState = CameraFollow.State.None;
		}
		else if (this.CurrentState == CameraFollow.State.Pan && this.focusTarget != null)
		{
			// A pan ends within 0.25 units of the focus (compared after clamping) or on timeout.
			// Clearing the duration makes the next pan recompute its default.
			if (this.Approximately(this.focusTarget.Value, base.transform.position, 0.25f) || (this.PanDuration != null && this._panElapsed > this.PanDuration.Value))
			{
				this.CurrentState = CameraFollow.State.None;
				this.focusTarget = null;
				this.PanDuration = null;
				this._panElapsed = 0f;
			}
		}
		if (this.CurrentState == CameraFollow.State.Drag)
		{
			this.moveDragCamera();
		}
		else if (this.CurrentState == CameraFollow.State.Translate)
		{
			// Axis input inside the dead zone is ignored so drift does not creep the camera.
			if (ArenaInput.IsAxis(ArenaInput.AxisActions.Arrow).magnitude > Settings.DeadZone)
			{
				this.moveCamera(ArenaInput.IsAxis(ArenaInput.AxisActions.Arrow));
			}
		}
		else if (this.CurrentState == CameraFollow.State.FollowStick && this.cursorTarget != null)
		{
			this.moveCamera(this.cursorTarget);
		}
		else if (this.CurrentState == CameraFollow.State.Follow && this.mainTarget != null)
		{
			this.moveCamera(this.mainTarget);
		}
		else if (this.CurrentState == CameraFollow.State.Pan && this.focusTarget != null)
		{
			this.moveCamera(this.focusTarget.Value);
		}
	}

	private void moveDragCamera()
	{
		// Positions absolutely from where the drag began, not by increments, so the scene follows
		// the pointer. A delta of (0.1, 0) at dragSmooth 26 puts the camera 2.6 units left of the
		// drag origin.
		Vector3 b = InputConsolidated.GetDragPosition() - this.dragScreenClickOrigin;
		base.transform.position = this.getPixelPerfectClampedPosition(this.dragCamOrigin + -b * this.dragSmooth);
	}

	private void moveCamera(Vector2 direction)
	{
		// A relative step; it is dropped entirely while locked.
		Vector3 vector = base.transform.position + new Vector3(direction.x * this.smooth, direction.y * this.smooth, 0f);
		if (!this.locked)
		{
			base.transform.position = this.getPixelPerfectClampedPosition(vector);
		}
	}

	private void moveCamera(Vector3 destination)
	{
		base.transform.position = this.getPixelPerfectLerpPosition(base.transform.position, destination, this.panT);
	}

	private void moveCamera(Transform target)
	{
		// Closes 5 × deltaTime of the remaining gap per frame (about 8% at 60 fps) and stops
		// adjusting within 0.25 units.
		if (!this.Approximately(base.transform.position, target.position, 0.25f))
		{
			base.transform.position = this.getPixelPerfectLerpPosition(base.transform.position, target.position, 5f * Time.deltaTime);
		}
	}

	private void positionCamForAction(Vector3 origin, Vector3 target, bool auto = false)
	{
		// Frames two points: origin as a 1×1 box, target as 1×3. The test area uses the full view
		// width but only 1.25 half-heights of height.
		Bounds bounds = new Bounds(origin, new Vector3(1f, 1f, 0f));
		bounds.Encapsulate(new Bounds(target, new Vector3(1f, 3f, 0f)));
		Bounds bounds2 = new Bounds(new Vector3(base.transform.position.x, base.transform.position.y, 0f), new Vector3(this.cameraExtents.x * 2f, this.cameraExtents.y * 1.25f));
		// If both corners already fit in the current view, pan to their centre.
		if (bounds2.Contains(bounds.min) && bounds2.Contains(bounds.max))
		{
			this.focusTarget = new Vector3?(bounds.center);
		}
		else if (Vector3.Max(bounds2.extents, bounds.extents) == bounds2.extents)
		{
			this.focusTarget = new Vector3?(bounds.center);
		}
		else if (auto)
		{
			this.focusTarget = new Vector3?(target);
		}
		// When no branch set a focus, an older focus still set also switches the state to Pan.
		if (this.focusTarget != null)
		{
			this.CurrentState = CameraFollow.State.Pan;
		}
	}

	private void onCinematicStart(GameEvents.CinematicDialogStartEvent e)
	{
		// Adds a 2-unit lift to pans during cinematic dialog; in cutscenes the getter's own lift
		// applies instead.
		this.offsetTarget = new Vector3?(new Vector3(0f, 2f, 0f));
	}

	private void onCinematicEnd(GameEvents.CinematicDialogEndEvent e)
	{
		this.offsetTarget = null;
	}

	private void onDrawPath(GameEvents.DrawPathEvent e)
	{
	}

	private void onEndTurnEvent(GameEvents.EndTurnEvent e)
	{
		this.isMoveInProgress = false;
	}

	private void onKickShake(GameEvents.KickShakeEvent e)
	{
		if (!Settings.DoScreenshake)
		{
			return;
		}
		// One step opposite the facing, scaled by strength and smooth; it is not undone afterwards
		// and is skipped while locked.
		Vector2 direction = -1f * e.Facing * e.ShakeStrength;
		this.moveCamera(direction);
	}

	private void onFireShake(GameEvents.FireShakeEvent e)
	{
		if (!Settings.DoScreenshake)
		{
			return;
		}
		// DOTween shakes with vibrato 10 and randomness 90; rotation is reset to identity when the
		// rotation shake completes.
		base.transform.DOShakePosition(e.ShakeDuration, e.ShakeStrength, 10, 90f, false);
		base.transform.DOShakeRotation(e.ShakeDuration, 5f, 10, 90f, true).OnComplete(delegate()
		{
			base.transform.rotation = Quaternion.identity;
		});
	}

	private void onSceneStart(GameEvents.SceneStartEvent e)
	{
		// Bounds are recomputed first so the snap to the main target below is clamped against this
		// scene's level.
		this.setCameraBounds();
		if (GameManager.IsTitleScene)
		{
			this.CurrentState = CameraFollow.State.Follow;
		}
		if (!GameManager.IsCutscene && this.mainTarget != null)
		{
			base.transform.position = this.getPixelPerfectClampedPosition(this.mainTarget.position);
		}
	}

	private void onLockCamera(GameEvents.LockCameraEvent e)
	{
		this.locked = e.Locked;
	}

	private void onSelect(GameEvents.SelectEvent e)
	{
		// Mouse-click selections leave the camera alone. Auto framing, which may pan to the target
		// alone, applies when the selected object's tag differs from the current player's and is
		// not "Cover".
		if (e.IsMouseClick)
		{
			return;
		}
		if (e.Selected != null)
		{
			this.positionCamForAction(ArenaManager.CurrentPlayer.Object.transform.position, e.Selected.Object.transform.position, e.Selected.Object.tag != ArenaManager.CurrentPlayer.Object.tag && e.Selected.Object.tag != "Cover");
		}
	}

	private void onFocusOn(GameEvents.FocusOnEvent e)
	{
		// Invisible characters are never focused.
		if (e.Character != null && !e.Character.IsVisible)
		{
			return;
		}
		if (this.isCameraAuto || e.OverrideManual || GameManager.IsCutscene)
		{
			if (e.PanTime != null && e.PanTime.Value > 0f)
			{
				// A given pan time gets 0.5 s added, e.g. 1 becomes 1.5; otherwise the pan lasts 1
				// s.
				this.PanDuration = new float?(e.PanTime.Value + 0.5f);
			}
			else
			{
				this.PanDuration = new float?(1f);
			}
			// The title target is followed continuously rather than panned to.
			if (e.Target != null && e.Target == TitleManager.Target)
			{
				this.mainTarget = e.Target;
				this.CurrentState = CameraFollow.State.Follow;
				return;
			}
			// Focusing the main target or the current player follows during a move; otherwise it
			// pans to the target's position.
			if ((e.Target != null && e.Target == this.mainTarget) || (e.Character != null && e.Character == ArenaManager.CurrentPlayer))
			{
				if (this.isMoveInProgress)
				{
					this.CurrentState = CameraFollow.State.Follow;
					return;
				}
				this.CurrentState = CameraFollow.State.Pan;
				this.focusTarget = new Vector3?(e.Target.position);
				return;
			}
			else
			{
				// Cutscenes follow the given target; other focuses pan to the event location.
				if (GameManager.IsCutscene && e.Target != null)
				{
					this.mainTarget = e.Target;
					this.CurrentState = CameraFollow.State.Follow;
					return;
				}
				this.focusTarget = e.Location;
				this.CurrentState = CameraFollow.State.Pan;
			}
		}
		else
		{
			// In manual mode without override, any pan or follow is dropped.
			this.CurrentState = CameraFollow.State.None;
		}
	}

	private void onFocusOnTarget(GameEvents.FocusOnTargetEvent e)
	{
		// Auto framing: the camera goes to the target alone when the pair cannot be framed.
		this.positionCamForAction(e.Origin, e.Target, true);
	}

	private void onTacticalCompleted(GameEvents.TacticalCompletedEvent e)
	{
		// Locked here until a LockCameraEvent unlocks. This blocks input and relative steps, but
		// not Follow or Pan.
		this.CurrentState = CameraFollow.State.None;
		this.locked = true;
	}

	private void onMoveTo(GameEvents.MoveToEvent e)
	{
		// Only automatic camera mode tracks moves, and only for characters not following another.
		if (this.isCameraAuto && !e.Character.IsFollowing)
		{
			this.isMoveInProgress = true;
			// Follows when the mover is tagged Player or either end of the move is visible, never
			// in the title scene.
			if (!GameManager.IsTitleScene && (e.Character.CompareTag("Player") || GameState.CurrentMission.IsVisible(e.Move.Mover.Position) || GameState.CurrentMission.IsVisible(e.Move.Target)))
			{
				this.CurrentState = CameraFollow.State.Follow;
			}
		}
	}

	private void onMoveCompleted(GameEvents.MoveCompletedEvent e)
	{
		// Clears the move flag and ends a follow, but leaves any pan running.
		this.isMoveInProgress = false;
		if (this.CurrentState == CameraFollow.State.Follow)
		{
			this.CurrentState = CameraFollow.State.None;
		}
	}

	private void onZoomUpdated(GameEvents.CameraZoomUpdatedEvent e)
	{
		// Zooming changes the extents, so the bounds are rebuilt and the current position is
		// clamped again.
		this.setCameraBounds();
		base.transform.position = this.getPixelPerfectClampedPosition(base.transform.position);
	}

	private void setCameraBounds()
	{
		if (this.missionManager == null)
		{
			return;
		}
		Bounds levelBounds = this.missionManager.LevelBounds;
		// Zero level extents leave the previous bounds; before the first set, the default
		// zero-size bounds pin the camera to (0, 0).
		if (levelBounds.extents != Vector3.zero)
		{
			// visualBounds is the level widened by 6 units and heightened by 14. cameraBounds
			// shrinks it by the view size so the view stays inside. Level extents (20, 10) with
			// camera extents (17.78, 10) give visual size (46, 34) and camera bounds size (10.44,
			// 14).
			this.visualBounds = new Bounds(new Vector3(levelBounds.center.x, levelBounds.center.y, base.transform.position.z), new Vector3(6f + levelBounds.extents.x * 2f, 14f + levelBounds.extents.y * 2f, 0f));
			this.cameraBounds = new Bounds(this.visualBounds.center, new Vector3(this.visualBounds.extents.x * 2f - this.cameraExtents.x * 2f, this.visualBounds.extents.y * 2f - this.cameraExtents.y * 2f, 0f));
		}
	}

	private Vector3 getPixelPerfectLerpPosition(Vector3 current, Vector3 destination, float t)
	{
		Vector3 position = Vector3.Lerp(current, destination, t);
		return this.getPixelPerfectClampedPosition(position);
	}

	private Vector3 getPixelPerfectClampedPosition(Vector3 position)
	{
		return this.getPixelPerfectPosition(this.getCameraClampedPosition(position));
	}

	private Vector3 getPixelPerfectPosition(Vector3 position)
	{
		// Snaps to 1/32 of a unit: x = 1.37 becomes 43.84, which rounds to 44, giving 1.375. z
		// keeps the camera's own depth.
		position.x = Mathf.Round(position.x * pixelsPerUnit) / pixelsPerUnit;
		position.y = Mathf.Round(position.y * pixelsPerUnit) / pixelsPerUnit;
		position.z = base.transform.position.z;
		return position;
	}

	private Vector3 getCameraClampedPosition(Vector3 position)
	{
		// Clamps only x and y; z is always the camera's depth.
		float x = Mathf.Clamp(position.x, this.cameraBounds.min.x, this.cameraBounds.max.x);
		float y = Mathf.Clamp(position.y, this.cameraBounds.min.y, this.cameraBounds.max.y);
		return new Vector3(x, y, base.transform.position.z);
	}

	public bool Approximately(Vector3 positionA, Vector3 positionB, float difference = 0.25f)
	{
		// True if close after clamp and snap, or after clamp alone. A target outside the bounds
		// therefore counts as reached once the camera sits at the edge.
		return Vector3.Distance(this.getPixelPerfectClampedPosition(positionA), this.getPixelPerfectClampedPosition(positionB)) < difference || Vector3.Distance(this.getCameraClampedPosition(positionA), this.getCameraClampedPosition(positionB)) < difference;
	}

	private float getLerpTime(float t)
	{
		// Smootherstep 6t⁵ − 15t⁴ + 10t³, mapping 0 to 0, 0.5 to 0.5 and 1 to 1 with flat ends.
		return t * t * t * (t * (6f * t - 15f) + 10f);
	}

	private Camera cam;

	private IMission missionManager;

	/// <summary>
	/// Starts locked, so player input cannot move the camera until a LockCameraEvent unlocks it.
	/// </summary>
	private bool locked = true;

	private Bounds visualBounds;

	/// <summary>
	/// Range the camera centre may take; written only by setCameraBounds.
	/// </summary>
	private Bounds cameraBounds;

	private const float pixelsPerUnit = 32f;

	private float defaultSmooth = 5f;

	private Transform _cursorTarget;

	private Transform _mainTarget;

	/// <summary>
	/// Non-null only between cinematic dialog start and end.
	/// </summary>
	private Vector3? offsetTarget;

	private Vector3? _focusTarget;

	/// <summary>
	/// Screen position and camera position captured when a drag starts; moveDragCamera measures
	/// from them.
	/// </summary>
	private Vector3 dragScreenClickOrigin;

	private Vector3 dragCamOrigin;

	private CameraSize camSize;

	/// <summary>
	/// Null means the next read of PanDuration picks a default from the focus distance.
	/// </summary>
	private float? _panDuration;

	private float _panElapsed;

	/// <summary>
	/// Set by auto-camera moves and cleared on move completion or end of turn; it makes focus on
	/// the mover follow instead of pan.
	/// </summary>
	private bool isMoveInProgress;

	/// <summary>
	/// None means idle: LateUpdate may start an input state and moves nothing.
	/// </summary>
	public enum State
	{
		None,
		Follow,
		Translate,
		Drag,
		Pan,
		Stopped,
		FollowStick
	}
}
