/*
 * Drives an on-screen reticle that follows either controller stick input or the pointer position,
 * and publishes the board node under it in static fields for other code. Awake keeps the first
 * instance as the singleton. OnEnable subscribes to game events that move the reticle, change its
 * selection state or refresh its sprite. Nothing happens until a SceneStartEvent sets
 * isInitialized and starts two coroutines. checkPosition runs once per frame: it resolves the
 * nearest pathfinding node, raycasts at it into the shared CursorHits buffer, and drives hover,
 * highlight and cursor icons. checkClick reads that same buffer to forward clicks to SelectionUI
 * components.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using Pathfinding;

public class CursorDisplay : MonoBehaviour
{
	/// <summary>
	/// Pathing is set by onDrawPath and Selecting by onSelect. None comes from a cleared or
	/// rejected selection. Only Pathing changes Update's behaviour, by letting Cancel clear the
	/// path.
	/// </summary>
	public enum CursorState
	{
		None, Pathing, Selecting
	}

	public static CursorState cursorState;
	public static CursorDisplay instance = null;

	public static bool IsCursorMoving = false;
	/// <summary>
	/// Fixed 20-slot buffer filled by RaycastNonAlloc in checkPosition and read by checkClick, so
	/// any hits beyond 20 are dropped. It is cleared before each cast so leftover entries have null
	/// colliders.
	/// </summary>
	public static RaycastHit2D[] CursorHits = new RaycastHit2D[20];

	private static GameObject selectedItem;

	private SpriteRenderer sr;
	private bool isInitialized;
	private Transform _camTransform;
	private CameraSize camSize;
	private MissionManager mgr;

	private bool isUsingController { get { return InputConsolidated.IsControllerInUse; } }
	/// <summary>
	/// Lazily caches the main camera's transform and returns null while Camera.main is null.
	/// </summary>
	private Transform camTransform
	{
		get
		{
			if (_camTransform == null && Camera.main != null)
			{
				_camTransform = Camera.main.transform;
			}

			return _camTransform;
		}
	}

	/// <summary>
	/// Drops z so the distance check below is measured in the 2D plane only.
	/// </summary>
	private Vector3 cameraPositionNormalized { get { return new Vector3(camTransform.position.x, camTransform.position.y, 0); } }
	private float cameraDistance { get { return Vector2.Distance(transform.position, cameraPositionNormalized); } }

	/// <summary>
	/// Rounds the camera multiplier to the nearest integer, e.g. 2.6 becomes 3. Falls back to 1
	/// when the main camera has no CameraSize.
	/// </summary>
	private int cameraSizeMultiplier
	{
		get
		{
			if (camSize == null && Camera.main != null)
				camSize = Camera.main.GetComponent<CameraSize>();

			if (camSize)
			{
				return Mathf.RoundToInt(camSize.CurrentCameraMultiplier);
			}
			else return 1;
		}
	}
	/// <summary>
	/// Per-frame stick step scale, chosen by screen resolution and zoom multiplier, plus the user's
	/// ReticleSpeed. For example, 1080p at multiplier 3 gives 0.03 + ReticleSpeed. A multiplier
	/// outside 1–5 takes the default row, and a resolution not listed leaves the base at 0.
	/// </summary>
	private float translateSmooth
	{
		get
		{
			float baseSpeed = 0f;
			switch (ScreenResolutionManager.CurrentScreen)
			{
				case ScreenResolutionManager.ScreenSize.r720p:
					switch (cameraSizeMultiplier)
					{
						case 1: baseSpeed = 0.1f; break;
						case 2: baseSpeed = 0.05f; break;
						case 3: baseSpeed = 0.03f; break;
						case 4: baseSpeed = 0.02f; break;
						case 5: baseSpeed = 0.01f; break;
						default: baseSpeed = 0.05f; break;
					}
					break;
				case ScreenResolutionManager.ScreenSize.r1080p:
					switch (cameraSizeMultiplier)
					{
						case 1: baseSpeed = 0.07f; break;
						case 2: baseSpeed = 0.05f; break;
						case 3: baseSpeed = 0.03f; break;
						case 4: baseSpeed = 0.02f; break;
						case 5: baseSpeed = 0.01f; break;
						default: baseSpeed = 0.05f; break;
					}
					break;
				case ScreenResolutionManager.ScreenSize.r4K:
					switch (cameraSizeMultiplier)
					{
						case 1: baseSpeed = 0.15f; break;
						case 2: baseSpeed = 0.08f; break;
						case 3: baseSpeed = 0.06f; break;
						case 4: baseSpeed = 0.05f; break;
						case 5: baseSpeed = 0.025f; break;
						default: baseSpeed = 0.1f; break;
					}
					break;
			}
			return baseSpeed + Settings.ReticleSpeed;
		}
	}

	void Awake ()
	{
		// A duplicate destroys itself and returns before fetching its SpriteRenderer.
		if (instance == null)
		{
			instance = this;
		}
		else if (instance != this)
		{
			Destroy (gameObject);
			return;
		}
		sr = GetComponent<SpriteRenderer> ();
	}

	void OnEnable ()
	{
		GameEvents.Events.instance.AddListener<GameEvents.SceneStartEvent> (onSceneStart);
		GameEvents.Events.instance.AddListener<GameEvents.SwitchInputEvent> (onSwitchInput);
		GameEvents.Events.instance.AddListener<GameEvents.StartTurnEvent> (onStartTurn);
		GameEvents.Events.instance.AddListener<GameEvents.StartMoveEvent> (onStartMove);
		GameEvents.Events.instance.AddListener<GameEvents.MoveCompletedEvent> (onMoveCompleted);
		GameEvents.Events.instance.AddListener<GameEvents.UpdateCursorEvent> (onUpdateCursor);
		GameEvents.Events.instance.AddListener<GameEvents.CameraZoomUpdatedEvent> (onZoomUpdated);
		GameEvents.Events.instance.AddListener<GameEvents.SelectEvent> (onSelect);
		GameEvents.Events.instance.AddListener<GameEvents.ClearSelectionEvent>(onClearSelection);
		GameEvents.Events.instance.AddListener<GameEvents.DrawPathEvent>(onDrawPath);
		GameEvents.Events.instance.AddListener<GameEvents.CenterCursorEvent>(onCenterCursor);
        GameEvents.Events.instance.AddListener<GameEvents.PlayerInputUpdatedEvent>(onPlayerInputUpdated);
    }

	void OnDisable ()
    {
        GameEvents.Events.instance.RemoveListener<GameEvents.SceneStartEvent> (onSceneStart);
		GameEvents.Events.instance.RemoveListener<GameEvents.SwitchInputEvent> (onSwitchInput);
		GameEvents.Events.instance.RemoveListener<GameEvents.StartTurnEvent> (onStartTurn);
		GameEvents.Events.instance.RemoveListener<GameEvents.StartMoveEvent> (onStartMove);
		GameEvents.Events.instance.RemoveListener<GameEvents.MoveCompletedEvent> (onMoveCompleted);
		GameEvents.Events.instance.RemoveListener<GameEvents.UpdateCursorEvent> (onUpdateCursor);
		GameEvents.Events.instance.RemoveListener<GameEvents.CameraZoomUpdatedEvent> (onZoomUpdated);
		GameEvents.Events.instance.RemoveListener<GameEvents.SelectEvent> (onSelect);
		GameEvents.Events.instance.RemoveListener<GameEvents.ClearSelectionEvent>(onClearSelection);
		GameEvents.Events.instance.RemoveListener<GameEvents.DrawPathEvent>(onDrawPath);
        GameEvents.Events.instance.RemoveListener<GameEvents.CenterCursorEvent>(onCenterCursor);
        GameEvents.Events.instance.RemoveListener<GameEvents.PlayerInputUpdatedEvent>(onPlayerInputUpdated);
    }

	void Start()
    {
        // The MissionManager supplies the level bounds that checkPosition waits for.
        mgr = FindObjectOfType<MissionManager>();
        updateIconState();
	}

	void OnDestroy ()
	{
		if (instance == this)
		{
			instance = null;
		}

		// Static selection state is reset so a later instance does not start out holding this
		// one's selection.
		cursorState = CursorState.None;
		selectedItem = null;
	}

	void Update ()
    {
		// Input is ignored while a dialog is open or before the scene start event.
		if (DialogDisplayUI.Open || !isInitialized) return;

		if (isUsingController)
		{
			// If the stick is pushed while checkPosition last saw the reticle still, and the
			// reticle is more than 10 units from the camera, it jumps to the camera centre instead
			// of stepping from far away.
			if (!IsCursorMoving && !Utils.Approximately(ArenaInput.IsAxis(ArenaInput.AxisActions.MoveInput), Vector2.zero) && cameraDistance > 10)
			{
				transform.position = cameraPositionNormalized;
			}
			else
			{
				// Stick movement applies only past the dead zone. For example, full right (1,0) at
				// a step of 0.05 moves the reticle 0.05 units per frame.
				if (ArenaInput.IsAxis(ArenaInput.AxisActions.MoveInput).magnitude > Settings.DeadZone)
				{
					transform.position += (Vector3)ArenaInput.IsAxis(ArenaInput.AxisActions.MoveInput) * translateSmooth;
				}
			}
		}
		else
		{
			// With mouse input the reticle is placed at the pointer every frame.
			transform.position = InputConsolidated.GetClickPosition();
		}

		if (cursorState == CursorState.Pathing)
		{
			if (ArenaInput.IsGameActionTriggered("Cancel"))
			{
				GameEvents.Events.instance.Raise(new GameEvents.ClearPathEvent());
				// A CenterCursorEvent with no Location makes onCenterCursor fall back to the
				// current player's position.
				GameEvents.Events.instance.Raise(new GameEvents.CenterCursorEvent());
			}
		}

		// Recentering by button is offered only on an ally turn whose attacker is not following
		// another unit.
		if (BattleManager.IsAllyTurn("") && BattleManager.CurrentAttacker != null)
		{
			if (!BattleManager.CurrentAttacker.IsFollowing)
			{
				if (ArenaInput.IsGameActionTriggered("Center on Character"))
				{
					GameEvents.Events.instance.Raise(new GameEvents.ClearPathEvent());
					GameEvents.Events.instance.Raise(new GameEvents.CenterCursorEvent());
				}
			}
		}
	}

    private void onPlayerInputUpdated(GameEvents.PlayerInputUpdatedEvent e)
    {
        updateIconState();
    }

    /// <summary>
    /// With a controller, the reticle moves to the target and the camera focuses there, but only
    /// for a unit tagged Player. With the mouse, only the camera moves, since Update keeps the
    /// reticle on the pointer.
    /// </summary>
    void onCenterCursor (GameEvents.CenterCursorEvent e)
	{
		if (isUsingController && ArenaManager.CurrentPlayer.CompareTag ("Player")) {
			Vector3 pos = e.Location.HasValue ? e.Location.Value : ArenaManager.CurrentPlayer.Position;
			transform.position = pos;
			GameEvents.Events.instance.Raise (new GameEvents.FocusOnEvent () { Location = pos });
		}
		else if (!isUsingController)
		{
			Vector3 pos = e.Location.HasValue ? e.Location.Value : ArenaManager.CurrentPlayer.Position;
			GameEvents.Events.instance.Raise (new GameEvents.FocusOnEvent () { Location = pos });
		}
	}

	void onSelect (GameEvents.SelectEvent e)
	{
		// A null selection or an open dialog resets state rather than selecting anything.
		if (!DialogDisplayUI.Open && e.Selected != null)
		{
			selectedItem = e.Selected.Object;
			cursorState = CursorState.Selecting;
			transform.position = e.Selected.Position;
		}
		else
		{
			selectedItem = null;
			cursorState = CursorState.None;
		}
	}

	void onClearSelection (GameEvents.ClearSelectionEvent e)
	{
		selectedItem = null;
		cursorState = CursorState.None;
	}

	void onDrawPath (GameEvents.DrawPathEvent e)
	{
		cursorState = CursorState.Pathing;
	}

	/// <summary>
	/// Marks the cursor ready and starts the per-frame position and click loops.
	/// </summary>
	void onSceneStart (GameEvents.SceneStartEvent e)
	{
		isInitialized = true;
		StartCoroutine (checkPosition ());
		StartCoroutine (checkClick ());
	}

	void onZoomUpdated (GameEvents.CameraZoomUpdatedEvent e)
	{
	}

	void onSwitchInput (GameEvents.SwitchInputEvent e)
	{
	}

	void onStartTurn (GameEvents.StartTurnEvent e)
	{
		if (isUsingController)
		{
			// With a controller, the reticle jumps to the character whose turn begins.
			transform.position = e.Character.Position;
		}

		updateIconState ();
	}

	void onMoveCompleted (GameEvents.MoveCompletedEvent e)
	{
		if (isUsingController)
		{
			transform.position = e.Character.Position;
		}
	}

	void onStartMove (GameEvents.StartMoveEvent e)
	{
		// For a controller-driven player move that is not following, a paused action is queued
		// that later focuses the camera on the reticle, overriding manual camera control.
		if (isUsingController && e.Character.CompareTag ("Player") && !e.Character.IsFollowing)
		{
			GameEvents.Events.instance.Raise (new GameEvents.PauseActionEvent () {
				Action = () => {
					GameEvents.Events.instance.Raise (new GameEvents.FocusOnEvent{ Target = transform, OverrideManual = true });
				}
			});
		}
	}

	void onUpdateCursor (GameEvents.UpdateCursorEvent e)
	{
		updateIconState (e.Asset);
	}

	void updateControllerState ()
	{
		// Puts the reticle on the current player when using a controller, otherwise at the
		// pointer, then refreshes the icon.
		if (isUsingController && ArenaManager.CurrentPlayer != null)
		{
			transform.position = ArenaManager.CurrentPlayer.Position;
		}
		else
		{
			transform.position = InputConsolidated.GetClickPosition();
		}
		updateIconState ();
	}

	/// <summary>
	/// The sprite is visible only with a controller while BattleManager is waiting for player
	/// input. A usable asset swaps the sprite and doubles the scale, and hiding resets the scale to
	/// 1. If the reticle is visible and no asset is given, the sprite and scale stay as they are.
	/// </summary>
	void updateIconState (CustomCursorAsset asset = null)
	{
		if (sr)
		{
			if (isUsingController)
			{
				sr.enabled = BattleManager.IsGettingPlayerInput;
			}
			else
			{
				sr.enabled = false;
			}

			if (sr.enabled && asset != null && asset.Sprite != null)
			{
				sr.sprite = asset.Sprite;
				transform.localScale = new Vector3 (2, 2, 2);
			}
			else if (!sr.enabled)
			{
				transform.localScale = new Vector3 (1, 1, 1);
			}
		}
	}

    /// <summary>
    /// 1×1 box around the current node's position. While the reticle stays inside it, the
    /// nearest-node lookup is skipped.
    /// </summary>
    Bounds? currentNodeBounds = null;

    /// <summary>
    /// A single instance is reused every time the controller reticle leaves the selected object.
    /// </summary>
    private GameEvents.ClearSelectionEvent clearEvent = new GameEvents.ClearSelectionEvent();

	/// <summary>
	/// Both fields change only when the reticle leaves currentNodeBounds and input is being
	/// accepted.
	/// </summary>
	public static NNInfo CurrentNode;
	public static Vector3 CurrentBoardPosition;
	private Vector3? lastBoardPosition = null;
	private Vector3? lastCursorPosition = null;

	private SelectionUI lastUI = null;
	private ShowCursor lastCursor = null;
	private bool didFindOverlay = false;
	private Bounds? levelBounds = null;
	private bool boardPositionChanged;
	private OverlayNode overlay;
	private bool hoverCalled;

	IEnumerator checkPosition ()
	{
        IsCursorMoving = false;
		bool isSetToCursor;
		bool isOnTarget;

		while (true)
		{
			yield return null;

			isSetToCursor = false;
			isOnTarget = false;

			// The level bounds are cached on the first frame a MissionManager exists. Until then,
			// or while the reticle is outside them, nothing below runs.
			if (!levelBounds.HasValue && mgr != null)
			{
				levelBounds = mgr.LevelBounds;
			}

			if (levelBounds.HasValue && levelBounds.Value.Contains(transform.position))
			{
                if (BattleManager.IsAllyTurn("Player") 
					&& GameManager.CanAcceptInput 
					&& !FollowManager.IsCursorLocked)
				{
                    // For example, with a node at (3,2) the box spans x 2.5–3.5 and y 1.5–2.5.
                    // Moving from (3.1,2.1) to (3.4,2.3) keeps the same node and sets
                    // boardPositionChanged to false.
                    if (!currentNodeBounds.HasValue || !currentNodeBounds.Value.Contains(transform.position))
                    {
                        CurrentNode = AstarPath.active.GetNearest(transform.position);
                        CurrentBoardPosition = (Vector3)CurrentNode.node.position;
                        currentNodeBounds = new Bounds(CurrentBoardPosition, new Vector3(1, 1, 0));
                        boardPositionChanged = true;
                    }
                    else
                    {
                        boardPositionChanged = false;
                    }

                    // True on the first pass or after any change since the previous frame. Update
                    // and the hover and snap steps depend on this value.
                    IsCursorMoving = !lastCursorPosition.HasValue || Vector3.Distance(transform.position, lastCursorPosition.Value) > 0;

                    didFindOverlay = false;

                    // The cached UI, cursor target and hover flag reset only on a node change, so
                    // each node gets at most one hover call.
                    if (boardPositionChanged)
                    {
						lastUI = null;
						lastCursor = null;
                        hoverCalled = false;
                    }

                    System.Array.Clear (CursorHits, 0, CursorHits.Length);

					// Casts at the snapped node centre rather than the raw reticle, so the hits
					// match the tile shown.
					Physics2D.RaycastNonAlloc ((Vector2)CurrentBoardPosition, Vector3.forward, CursorHits);
                    // Keeps the first ShowCursor hit and refreshes every OverlayNode. It takes the
                    // first SelectionUI only on the frame the node changed, and records whether
                    // the selected object is under the reticle.
                    foreach (RaycastHit2D hit in CursorHits)
                    {
						if (hit.collider != null)
						{
							if (!lastCursor)
							{
                                lastCursor = hit.collider.gameObject.GetComponents<ShowCursor>().FirstOrDefault();
							}

                            overlay = hit.collider.gameObject.GetComponents<OverlayNode> ().FirstOrDefault ();
							if (overlay)
							{
                                overlay.UpdateHighlight();
                                didFindOverlay = true;
                            }

							if (boardPositionChanged && !lastUI)
							{
								lastUI = hit.collider.gameObject.GetComponents<SelectionUI> ().FirstOrDefault ();
							}

							if (hit.collider.gameObject == selectedItem)
							{
								isOnTarget = true;
							}
						}
					}

                    // The hover fires once per node, and only after the reticle has stopped.
                    if (!hoverCalled && lastUI && !IsCursorMoving)
                    {
                        lastUI.UserHover();
                        hoverCalled = true;
                    }

                    if (lastCursor)
					{
						lastCursor.UpdateCursor ();
						isSetToCursor = true;
					}

					// When no hit offers a ShowCursor, the icon shows the node as not walkable.
					if (!isSetToCursor)
					{
						isSetToCursor = true;
						UIUtils.SetToCursor (CustomCursorAsset.CursorType.NotWalkable);
					}

					lastBoardPosition = CurrentBoardPosition;
				}
				else if (currentNodeBounds.HasValue)
				{
					if (currentNodeBounds.Value.Contains(transform.position))
					{
						isOnTarget = selectedItem != null;
					}
				}

				lastCursorPosition = transform.position;
				// When stationary with a controller and snapping enabled, the reticle settles onto
				// the node centre.
				if (!IsCursorMoving && !Utils.Approximately (transform.position, CurrentBoardPosition) && InputConsolidated.IsControllerInUse && Settings.DoReticleSnap)
				{
					transform.position = CurrentBoardPosition;
				}

				// This stays false only when the input branch above was skipped, so the icon falls
				// back to the default.
				if (!isSetToCursor)
				{
					UIUtils.SetToCursor ();
				}

				// With a controller, moving off the selected object clears the selection.
				if (InputConsolidated.IsControllerInUse)
				{
					if (selectedItem != null)
					{
						if (!isOnTarget)
						{
							GameEvents.Events.instance.Raise(clearEvent);
						}
					}
				}
			}
		}
	}

	IEnumerator checkClick ()
	{
		while (true)
		{
			// Clicks count only on the Player's turn, when the game is not paused and the current
			// attacker is idle with moves left.
			if (BattleManager.IsAllyTurn ("Player") && !GameManager.IsPaused && BattleManager.CurrentAttacker != null && !BattleManager.CurrentAttacker.IsMoving && BattleManager.CurrentAttacker.MovesLeft > 0)
			{
				if (ArenaInput.IsClicked ())
				{
					// Only the first hit carrying a SelectionUI is clicked, and then the loop
					// pauses half a second before checking again.
					foreach (var hit in CursorHits)
					{
						if (hit.collider != null)
						{
							SelectionUI item = hit.collider.gameObject.GetComponent<SelectionUI> ();
							if (item)
							{
								item.UserClick ();
								yield return new WaitForSeconds (0.5f);
								break;
							}
						}
					}
				}
			}
			yield return null;
		}
	}

	void moveCursor (Vector2 direction)
	{
		// Shifts the reticle in x and y and leaves z unchanged.
		transform.position += new Vector3 (direction.x, direction.y, 0);
	}
}
