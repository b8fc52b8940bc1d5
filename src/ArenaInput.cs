/*
 * A single scene-wide component reads the movement and camera-pan axes from InputConsolidated's
 * Game layer every frame and answers static queries about actions, clicks and axes. Game actions,
 * controller confirms and movement are suppressed while game input is restricted. Restriction
 * means a panel is open, or the action confirm UI is open while the current player is not
 * selecting an area. While input is restricted and no dialog is shown, a coroutine watches the
 * move stick and raises a ClearSelectionEvent if the stick stays held past a quarter second.
 */
using System.Collections;
using UnityEngine;

public class ArenaInput : MonoBehaviour {

    public enum AxisActions {
        MoveInput,
        PanCam,
        Arrow
    }

    public static ArenaInput instance;

    public const string ActionDebugKill = "Debug Kill", ActionDebugKillAll = "Debug Kill All", ActionDebugKillAllButOne = "Debug Kill All But One", ActionDebugUnlockAll = "Debug Unlock All";

    [SerializeField]
    Vector2 move;
    [SerializeField]
    Vector2 panCam;
    [SerializeField]
    bool isGameInputRestricted;

    const float stickCancelTime = 0.25f;
    bool isWatchingStick;

    /// <summary>
    /// Restricted whenever any InputConsolidated panel is open, or when the confirm UI is open,
    /// unless the current player is selecting an area.
    /// </summary>
    static bool IsGameInputRestricted => InputConsolidated.CurrentPanel != null
        || (ActionConfirmUI.IsOpen && !ArenaManager.CurrentPlayer.IsSelectingArea)
        ;

    public static bool IsGameActionTriggered(string action) {
        return !IsGameInputRestricted && IsActionTriggered(action);
    }

    /// <summary>
    /// On a controller a click is the Confirm button and is gated by restriction. With a mouse it
    /// is button 0 and is not gated by IsGameInputRestricted.
    /// </summary>
    public static bool IsClicked() {
        if (InputConsolidated.IsControllerInUse) {
            return !IsGameInputRestricted && InputConsolidated.IsButtonDown("Confirm", InputConsolidated.InputLayer.Game);
        } else {
            return InputConsolidated.IsMouseClicked(0, InputConsolidated.InputLayer.Game);
        }
    }

    public static bool IsActionTriggered(string action) {
        return InputConsolidated.IsButtonDown(action, InputConsolidated.InputLayer.Game);
    }

    /// <summary>
    /// Any nonzero component counts as moving, so no dead zone is applied here.
    /// </summary>
    public static bool IsAxisMoving(AxisActions action) {
        return Mathf.Abs(IsAxis(action).x) > 0f || Mathf.Abs(IsAxis(action).y) > 0f;
    }

    /// <summary>
    /// Returns zero when no instance exists. Only MoveInput is zeroed by restriction. PanCam and
    /// Arrow both read the same panCam vector ungated.
    /// </summary>
    public static Vector2 IsAxis(AxisActions action) {
        if (instance != null) {
            switch (action) {
                case AxisActions.MoveInput:
                    return IsGameInputRestricted ? Vector2.zero : instance.move;
                case AxisActions.PanCam:
                case AxisActions.Arrow:
                    return instance.panCam;
            }

        }
        return Vector2.zero;
    }

    /// <summary>
    /// The first instance wins, and a later duplicate destroys its whole GameObject.
    /// </summary>
    void Awake() {
        if (instance == null) {
            instance = this;
        } else if (instance != this) {
            Destroy(gameObject);
        }
    }

    void Update() {

        // While a dialog is open, move is not resampled and keeps its last values.
        if (!DialogDisplayUI.Open) {
            move.x = InputConsolidated.IsAxisTriggered("Move Horizontal", InputConsolidated.InputLayer.Game);
            move.y = InputConsolidated.IsAxisTriggered("Move Vertical", InputConsolidated.InputLayer.Game);
        }

        panCam.x = InputConsolidated.IsAxisTriggered("Pan Cam Horizontal", InputConsolidated.InputLayer.Game);
        panCam.y = InputConsolidated.IsAxisTriggered("Pan Cam Vertical", InputConsolidated.InputLayer.Game);

        // isWatchingStick keeps a second watcher from starting while one is still running.
        if(!DialogDisplayUI.Open && IsGameInputRestricted && !isWatchingStick) {
            StartCoroutine(checkCancelWithStick());
        }
    }

    /// <summary>
    /// Skips one frame, then adds deltaTime while move stays nonzero. Past 0.25 s (about 16 frames
    /// at 60 fps) it raises ClearSelectionEvent once. Releasing the stick earlier ends the watch
    /// silently.
    /// </summary>
    IEnumerator checkCancelWithStick() {
        var elapsed = 0f;
        isWatchingStick = true;
        yield return null;
        while (isMovingStick) {
            elapsed += Time.deltaTime;
            if(elapsed > stickCancelTime) {
                GameEvents.Events.instance.Raise(new GameEvents.ClearSelectionEvent());
                break;
            }
            yield return null;
        }
        isWatchingStick = false;
    }

    bool isMovingStick => Mathf.Abs(move.x) > 0f || Mathf.Abs(move.y) > 0f;

    /// <summary>
    /// A true value applies at once and is set again next frame. A false value only takes effect
    /// after one frame.
    /// </summary>
    void updateInputRestiction(bool value) {
        if (value) {
            isGameInputRestricted = value;
        }
        StartCoroutine(resetInputRestriction(value));
    }

    IEnumerator resetInputRestriction(bool value) {
        yield return null;
        isGameInputRestricted = value;
    }
}
