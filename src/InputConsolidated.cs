/*
 * Wraps Rewired player 0 and Unity's Input in one persistent MonoBehaviour and offers static
 * queries for buttons, axes, clicks, drags and zoom that answer only when the caller's input layer
 * matches the current one. Each frame, Update samples the player, picks the input method from the
 * last active controller and works out the next layer. LateUpdate then applies that layer and
 * swaps the joystick map. The layer comes from a keyboard flag and a stack of UI panels, with
 * panels[0] on top, and every stack change raises SelectPanelEvent a frame later. Loading events
 * suspend button and click queries, and shake and rumble events drive joystick vibration.
 */
using DG.Tweening;
using DG.Tweening.Core;
using Rewired;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class InputConsolidated : MonoBehaviour
{
	/// <summary>
	/// Set by the first Awake and kept across scene loads; while it is null, the static queries
	/// fall back to Unity's Input or return false, null or 0.
	/// </summary>
	public static InputConsolidated instance = null;
	public enum InputType
	{
		None,
		MouseKeyboard,
		Controller
	};
	/// <summary>
	/// Game is the default layer, Modal applies while any panel is stacked, and Keyboard applies
	/// while the keyboard flag is set; the Keyboard layer makes the button and axis queries return
	/// false whatever layer they ask for.
	/// </summary>
	public enum InputLayer
	{
		None,
		Game,
		Modal,
		Keyboard
	};

	static Vector2 dragStart;
	/// <summary>
	/// Screen position where the current drag-button press began; it is null while the button is
	/// up.
	/// </summary>
	static Vector3? mouseClickStart;
	static bool dragging = false;
	static float holdStartTime = 0;
	static List<RaycastResult> tempRaycastResults = new List<RaycastResult>();
	/// <summary>
	/// Distance in screen pixels the pointer must travel from the press point before GetDrag
	/// reports a drag.
	/// </summary>
	static float mouseDragSensitiveity = 20;
	const float smoothDrag = 0.05f;
	/// <summary>
	/// Scales the raw scroll delta, and is used only by GetZoomDirection when no instance exists.
	/// </summary>
	const float smoothZoom = 2.5f;

	public static bool IsControllerConnected = false;

	public static InputType CurrentInputMethod;
	public static InputLayer CurrentInputLayer;

	Player _player;
	CursorDisplay _cursor;

	/// <summary>
	/// Sampled from player 0 in every Update; serialized so the live values show in the Inspector.
	/// </summary>
	[SerializeField] bool isAnyButtonPressed;
	[SerializeField] Vector2 mouseMovement;
	[SerializeField] bool isRightClick;
	[SerializeField] bool isLeftClick;
	Controller controller;

	/// <summary>
	/// True between a ShowLoading and a ClearLoading event; while it is set, the button and click
	/// queries return false.
	/// </summary>
	static bool isInputRestricted = false;

	/// <summary>
	/// Keyboard-layer request written through IsKeyboardInUse and read by setNextInputLayer.
	/// </summary>
	static bool isKeyboardInUse = false;
	/// <summary>
	/// Set in Update when a layer change is pending and cleared in LateUpdate, so nextLayer is not
	/// recomputed in between.
	/// </summary>
	bool inputLayerChanging = false;
	InputLayer nextLayer;

	public static bool IsControllerInUse
	{
		get
		{
			return CurrentInputMethod == InputType.Controller;
		}
	}

	public static bool IsModalOpen
	{
		get
		{
			return CurrentInputLayer == InputLayer.Modal;
		}
	}

	 /// <summary>
	 /// The setter only records a request, while the getter reports whether the Keyboard layer is
	 /// already applied; reading it right after setting true gives false until the next LateUpdate.
	 /// </summary>
	 public static bool IsKeyboardInUse {
		 set{
			 isKeyboardInUse = value;
		 }
		get
		{
			return CurrentInputLayer == InputLayer.Keyboard;
		}
	}

	/// <summary>
	/// Uses the Rewired axes sampled in Update when an instance exists, and otherwise reads Unity's
	/// mouse axes directly.
	/// </summary>
	public static bool HasMouseMoved()
	{
		if (instance != null)
		{
			return Mathf.Abs(instance.mouseMovement.x) > 0 || Mathf.Abs(instance.mouseMovement.y) > 0;
		}
		else
		{
			return Mathf.Abs(Input.GetAxis("Mouse X")) > 0 || Mathf.Abs(Input.GetAxis("Mouse Y")) > 0;
		}
	}

	/// <summary>
	/// True only on the frame the button is released; it ignores layers and the loading
	/// restriction.
	/// </summary>
	public static bool GetAnyClick(int button = 0)
	{
		return Input.GetMouseButtonUp(button);
	}

	public static bool IsAnyButtonPressed()
	{
		return instance != null && instance.isAnyButtonPressed;
	}

	/// <summary>
	/// A click needs the layer to match, the button to be held and the pointer to be off UI, with
	/// no drag in progress; for button 0, GetDrag is always false, so only the other checks apply.
	/// </summary>
	public static bool IsMouseClicked(int button = 0, InputLayer layer = InputLayer.Game)
	{
		return layer == CurrentInputLayer && !GetDrag(button) && isClickingMouse(button);
	}

	/// <summary>
	/// Fetches Rewired player 0 on first access, enables its controller maps for category 0, and
	/// caches the result.
	/// </summary>
	Player player
	{
		get
		{
			if (_player == null)
			{
				_player = ReInput.players.GetPlayer(0);
				_player.controllers.maps.SetMapsEnabled(true, 0);
			}
			return _player;
		}
	}

	public static Player CurrentPlayer
	{
		get
		{
			if (instance != null)
			{
				return instance.player;
			}
			return null;
		}
	}

	/// <summary>
	/// Gives the first joystick's map only when a joystick is attached and the controller method is
	/// active, and otherwise the keyboard map with Default category and layout; it gives null
	/// without an instance.
	/// </summary>
	public static ControllerMap CurrentControllerMap
	{
		get
		{
			if (instance != null)
			{
				if (CurrentPlayer.controllers.joystickCount > 0 && CurrentInputMethod == InputType.Controller)
				{
					return CurrentPlayer.controllers.maps.GetMap(CurrentPlayer.controllers.Joysticks[0], 0);
				}
				return CurrentPlayer.controllers.maps.GetMap(ControllerType.Keyboard, 0, "Default", "Default");
			}
			return null;
		}
	}

	/// <summary>
	/// Starts from the last active controller; if there is none and the controller method has a
	/// joystick, it takes the first joystick, and whenever the method is not Controller it returns
	/// the keyboard even if the mouse was last active.
	/// </summary>
	public static Controller CurrentController
	{
		get
		{
			if (CurrentPlayer != null)
			{
				Controller controller = CurrentPlayer.controllers.GetLastActiveController();
				if (controller == null && CurrentPlayer.controllers.joystickCount > 0 && CurrentInputMethod == InputType.Controller)
				{
					controller = CurrentPlayer.controllers.Joysticks[0];
				}
				else if (CurrentInputMethod != InputType.Controller)
				{
					controller = CurrentPlayer.controllers.Keyboard;
				}
				return controller;
			}
			return null;
		}
	}

	/// <summary>
	/// The layer must equal the current one exactly, so a Game-layer query is false while a modal
	/// panel is open.
	/// </summary>
	public static bool IsButton(string action, InputLayer layer = InputLayer.Game)
	{
		if (isInputRestricted || CurrentInputLayer == InputLayer.Keyboard || CurrentInputLayer != layer)
		{
			return false;
		}
		return instance != null && instance.player.GetButton(action);
	}

	public static bool IsButtonUp(string action, InputLayer layer = InputLayer.Game)
	{
		if (isInputRestricted || CurrentInputLayer == InputLayer.Keyboard || CurrentInputLayer != layer)
		{
			return false;
		}
		return instance != null && instance.player.GetButtonUp(action);
	}

	/// <summary>
	/// With repeat set, Rewired's repeating state is returned, so a held button fires again at
	/// intervals instead of only on the press frame.
	/// </summary>
	public static bool IsButtonDown(string action, InputLayer layer = InputLayer.Game, bool repeat = false)
	{
		if (isInputRestricted || CurrentInputLayer == InputLayer.Keyboard || CurrentInputLayer != layer)
		{
			return false;
		}
		if (instance != null)
		{
			if (repeat)
			{
				return instance.player.GetButtonRepeating(action);
			}
			return instance.player.GetButtonDown(action);
		}
		return false;
	}


	/// <summary>
	/// Reads the click actions through IsButton on the Game layer, so clicks are ignored while a
	/// modal or keyboard layer is active.
	/// </summary>
	bool isClick(int index = 0)
	{
		if (index == 0)
		{
			return IsButton("MouseLeftClick", InputLayer.Game);
		}
		return IsButton("MouseRightClick", InputLayer.Game);
	}

	/// <summary>
	/// Checks that the button is held, not just pressed this frame, and passes GetClickPosition to
	/// the UI hit test.
	/// </summary>
	static bool isClickingMouse(int button = 0)
	{
		if (isInputRestricted)
		{
			return false;
		}
		if (instance != null)
		{
			return instance.isClick(button) && !InputUtility.PointIsOverUI(GetClickPosition());
		}
		return Input.GetMouseButton(button) && !InputUtility.PointIsOverUI(GetClickPosition());
	}

	public static Vector3 GetScreenClickPosition()
	{
		Vector3 mousePosition = Input.mousePosition;
		return new Vector3(mousePosition.x, mousePosition.y, 0);
	}

	public static Vector3 GetDragPosition()
	{
		return Camera.main.ScreenToViewportPoint(Input.mousePosition);
	}

	/// <summary>
	/// With a controller and a CursorDisplay present, it uses the on-screen cursor's transform
	/// position; otherwise it converts the mouse to world space through Camera.main and flattens z
	/// to 0.
	/// </summary>
	public static Vector3 GetClickPosition()
	{
		if (instance != null && CurrentInputMethod == InputType.Controller && instance.cursor != null)
		{
			return instance.cursor.gameObject.transform.position;
		}
		Vector3 mousePosition = Input.mousePosition;
		Vector3 vector = Camera.main.ScreenToWorldPoint(mousePosition);
		return new Vector3(vector.x, vector.y, 0);
	}

	/// <summary>
	/// Found by searching the scene and cached; the search runs again whenever the cached object is
	/// missing or destroyed.
	/// </summary>
	CursorDisplay cursor
	{
		get
		{
			if (_cursor == null)
			{
				_cursor = FindObjectOfType<CursorDisplay>();
			}
			return _cursor;
		}
	}

	/// <summary>
	/// Unlike the button queries, this ignores the loading restriction.
	/// </summary>
	public static float IsAxisTriggered(string action, InputLayer layer = InputLayer.Game)
	{
		if (CurrentInputLayer == InputLayer.Keyboard || CurrentInputLayer != layer)
		{
			return 0;
		}
		if (instance != null)
		{
			return instance.player.GetAxis(action);
		}
		return 0;
	}

	/// <summary>
	/// Stateful, so it must be called each frame during a press to keep the start point and flag
	/// current. For example, with a press at (100,100), a move to (115,110) is about 18 pixels,
	/// which is not over 20, so there is no drag; a move to (125,100) is 25 pixels, so dragging
	/// turns true until release clears both fields.
	/// </summary>
	public static bool GetDrag(int index = 0)
	{
		if (index == 0)
		{
			return false;
		}
		if (!mouseClickStart.HasValue && isClickingMouse(index))
		{
			mouseClickStart = Input.mousePosition;
		}
		if (!dragging && isClickingMouse(index) && mouseClickStart.HasValue && Vector3.Distance(Input.mousePosition, mouseClickStart.Value) > mouseDragSensitiveity)
		{
			dragging = true;
		}
		if (!isClickingMouse(index))
		{
			dragging = false;
			mouseClickStart = null;
		}
		return dragging;
	}

	/// <summary>
	/// With an instance, zoom counts only on the Game layer; the fallback reads Unity's scroll
	/// delta on any layer.
	/// </summary>
	public static bool GetZoom()
	{
		if (instance != null)
		{
			return CurrentInputLayer == InputLayer.Game && Mathf.Abs(instance.player.GetAxis("Zoom Scroll")) > 0;
		}
		return Mathf.Abs(Input.mouseScrollDelta.y) > 0;
	}

	/// <summary>
	/// With an instance, the result is only -1 or +1, because Mathf.Sign gives 1 for 0; the
	/// fallback scales the raw delta, so a delta of 1 becomes 2.5.
	/// </summary>
	public static float GetZoomDirection()
	{
		if (instance != null)
		{
			return Mathf.Sign(instance.player.GetAxis("Zoom Scroll"));
		}
		return Input.mouseScrollDelta.y * smoothZoom;
	}

	/// <summary>
	/// The first instance persists across scenes, and any later copy destroys its whole GameObject.
	/// </summary>
	private void Awake()
	{
		if (instance == null)
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
			return;
		}
		else if (instance != this)
		{
			Destroy(gameObject);
			return;
		}
	}

	/// <summary>
	/// Every handler added here is removed in OnDisable.
	/// </summary>
	void OnEnable()
	{
		ReInput.ControllerConnectedEvent += onControllerConnected;
		ReInput.ControllerDisconnectedEvent += onControllerDisconnected;
		ReInput.ControllerPreDisconnectEvent += onControllerPreDisconnect;
		GameEvents.Events.instance.AddListener<GameEvents.SceneWasLoadedEvent>(onSceneWasLoaded);
		GameEvents.Events.instance.AddListener<GameEvents.FireShakeEvent>(onFireShake);
		GameEvents.Events.instance.AddListener<GameEvents.FireRumbleEvent>(onFireRumble);
		GameEvents.Events.instance.AddListener<GameEvents.ShowLoadingEvent>(onShowLoading);
		GameEvents.Events.instance.AddListener<GameEvents.ClearLoadingEvent>(onClearLoading);
	}

	void OnDisable()
	{
		ReInput.ControllerConnectedEvent -= onControllerConnected;
		ReInput.ControllerDisconnectedEvent -= onControllerDisconnected;
		ReInput.ControllerPreDisconnectEvent -= onControllerPreDisconnect;

		GameEvents.Events.instance.RemoveListener<GameEvents.SceneWasLoadedEvent>(onSceneWasLoaded);
		GameEvents.Events.instance.RemoveListener<GameEvents.FireShakeEvent>(onFireShake);
		GameEvents.Events.instance.RemoveListener<GameEvents.FireRumbleEvent>(onFireRumble);
		GameEvents.Events.instance.RemoveListener<GameEvents.ShowLoadingEvent>(onShowLoading);
		GameEvents.Events.instance.RemoveListener<GameEvents.ClearLoadingEvent>(onClearLoading);
	}

	/// <summary>
	/// Samples input first, then detects the input method, and only computes the next layer; the
	/// layer itself changes in LateUpdate, so every Update this frame sees the same
	/// CurrentInputLayer.
	/// </summary>
	void Update()
	{
		if (player != null)
		{
			isRightClick = player.GetButton("MouseRightClick");
			isLeftClick = player.GetButton("MouseLeftClick");
			mouseMovement.x = player.GetAxis("Mouse Horizontal");
			mouseMovement.y = player.GetAxis("Mouse Vertical");
			isAnyButtonPressed = player.GetAnyButton();
		}
		setInputMethod();
		setNextInputLayer();
	}

	void LateUpdate()
	{
		updateInputLayer();
		updateJoystickMap();
	}

	/// <summary>
	/// With no last active controller, it picks the first joystick if any, else the keyboard;
	/// otherwise a joystick as the last active controller means Controller and anything else means
	/// MouseKeyboard.
	/// </summary>
	void setInputMethod()
	{
		InputType inputType = InputType.None;

		controller = CurrentPlayer.controllers.GetLastActiveController();
		if (controller == null && CurrentPlayer.controllers.joystickCount > 0)
		{
			controller = CurrentPlayer.controllers.Joysticks[0];
			inputType = InputType.Controller;
		}
		else if (controller == null)
		{
			controller = CurrentPlayer.controllers.Keyboard;
			inputType = InputType.MouseKeyboard;
		}
		else if (CurrentInputMethod == InputType.MouseKeyboard && controller.type == ControllerType.Joystick)
		{
			inputType = InputType.Controller;
		}
		else if (CurrentInputMethod == InputType.Controller && controller.type != ControllerType.Joystick)
		{
			inputType = InputType.MouseKeyboard;
		}
		else
		{
			inputType = controller.type == ControllerType.Joystick ? InputType.Controller : InputType.MouseKeyboard;
		}

		// On the first frame or on a real switch, it unlocks and shows the cursor for mouse and
		// keyboard, locks and hides it for controller, and raises SwitchInputEvent once.
		if (CurrentInputMethod == InputType.None || (inputType != InputType.None && CurrentInputMethod != inputType))
		{
			CurrentInputMethod = inputType;
			Cursor.lockState = CurrentInputMethod == InputType.MouseKeyboard ? CursorLockMode.None : CursorLockMode.Locked;
			Cursor.visible = CurrentInputMethod == InputType.MouseKeyboard;
			GameEvents.Events.instance.Raise(new GameEvents.SwitchInputEvent() { InputType = CurrentInputMethod });
		}
	}

	/// <summary>
	/// Priority runs from the keyboard flag to any stacked panel, which gives Modal, to Game
	/// otherwise.
	/// </summary>
	void setNextInputLayer()
	{
		if (inputLayerChanging)
		{
			return;
		}
		nextLayer = InputLayer.Game;

		if (isKeyboardInUse)
		{
			nextLayer = InputLayer.Keyboard;
		}
		else if (currentPanel != null)
		{
			nextLayer = InputLayer.Modal;
		}


		if (CurrentInputLayer == InputLayer.None || CurrentInputLayer != nextLayer)
		{
			inputLayerChanging = true;
		}
	}

	/// <summary>
	/// Applies the layer chosen in Update and re-opens layer detection for the next frame.
	/// </summary>
	void updateInputLayer()
	{
		if (CurrentInputLayer == InputLayer.None || CurrentInputLayer != nextLayer)
		{
			CurrentInputLayer = nextLayer;
		}
		inputLayerChanging = false;
	}

	/// <summary>
	/// Panel stack, with the most recently added panel at index 0.
	/// </summary>
	[SerializeField] UIPanel[] panels;
	UIPanel currentPanel
	{
		get
		{
			if (panels != null && panels.Length > 0)
			{
				return panels[0];
			}
			return null;
		}
	}

	UIPanel previousPanel
	{
		get
		{
			if (panels != null && panels.Length > 1)
			{
				return panels[1];
			}
			return null;
		}
	}

	public static UIPanel CurrentPanel
	{
		get
		{
			if (instance != null)
			{
				return instance.currentPanel;
			}
			return null;
		}
	}

	/// <summary>
	/// True when the top panel is the given transform or sits below it, since IsChildOf counts the
	/// transform itself.
	/// </summary>
	public static bool IsCurrentPanelDescendantOf(UIPanel panel)
	{
		return IsCurrentPanelDescendantOf(panel.transform);
	}

	public static bool IsCurrentPanelDescendantOf(Transform transform)
	{
		return CurrentPanel != null && CurrentPanel.transform.IsChildOf(transform);
	}

	public static bool IsChildOfCurrentPanel(Transform transform)
	{
		return CurrentPanel != null && transform.IsChildOf(CurrentPanel.transform);
	}

	public static void AddPanel(UIPanel panel)
	{
		if (instance != null && panel != null)
		{
			instance.addPanel(panel);
		}
	}

	public static void RemovePanel(UIPanel panel)
	{
		if (instance != null && panel != null)
		{
			instance.removePanel(panel);
		}
	}

	public static void RemovePanels(Transform parent)
	{
		if (instance != null && parent != null)
		{
			instance.removePanels(parent);
		}
	}

	/// <summary>
	/// Empties the stack, so the next frames move the layer back to Game unless the keyboard flag
	/// is set.
	/// </summary>
	public static void ResetPanels()
	{
		if (instance != null)
		{
			instance.panels = new UIPanel[0];
		}
	}

	/// <summary>
	/// Replaces the whole stack with this single panel.
	/// </summary>
	public static void ResetPanels(UIPanel panel)
	{
		if (instance != null && panel != null)
		{
			instance.panels = new UIPanel[0];
			instance.addPanel(panel);
		}
	}

	/// <summary>
	/// Cancel closes a panel only when it is on top; a cancel from a lower panel is ignored.
	/// </summary>
	void clickCancel(UIPanel panel)
	{
		if (panel == currentPanel)
		{
			currentPanel.OnCancelEvent -= clickCancel;
			removePanel(currentPanel);
			GameEvents.Events.instance.Raise(new GameEvents.HideHelpEvent());
		}
	}

	/// <summary>
	/// Puts the panel first and keeps the other entries in order without repeats; for example,
	/// adding A to [B, A] gives [A, B].
	/// </summary>
	void addPanel(UIPanel panel)
	{
		panel.OnCancelEvent += clickCancel;
		List<UIPanel> newPanels = new List<UIPanel>();
		newPanels.Add(panel);
		foreach (UIPanel existingPanel in panels)
		{
			if (!newPanels.Contains(existingPanel))
			{
				newPanels.Add(existingPanel);
			}
		}
		panels = newPanels.ToArray();
		StartCoroutine(alertPanel());
	}

	/// <summary>
	/// Drops and unsubscribes every panel that is the parent or lies below it, and discards null
	/// entries. This runs only with more than one panel stacked, or in an arena scene whose
	/// mission's tactical part is not completed.
	/// </summary>
	void removePanels(Transform parent)
	{
		if ((panels != null && GameManager.IsArenaScene && !GameState.CurrentMission.TacticalCompleted) || (panels != null && panels.Length > 1))
		{
			List<UIPanel> newPanels = new List<UIPanel>();
			foreach (UIPanel existingPanel in panels)
			{
				if (existingPanel == null)
				{
					continue;
				}
				if (existingPanel.transform != parent && !existingPanel.transform.IsChildOf(parent))
				{
					newPanels.Add(existingPanel);
				}
				else
				{
					existingPanel.OnCancelEvent -= clickCancel;
				}
			}
			panels = newPanels.ToArray();
			StartCoroutine(alertPanel());
		}
	}

	/// <summary>
	/// Removes the panel and every stacked panel nested under it; for example, [C, B, A] with C
	/// inside B becomes [A]. A lone panel is kept outside arena and demo scenes.
	/// </summary>
	void removePanel(UIPanel panel)
	{
		if (GameManager.IsArenaScene || GameManager.IsDemoScene || panels.Length > 1)
		{
			List<UIPanel> newPanels = new List<UIPanel>();
			foreach (UIPanel existingPanel in panels)
			{
				if (existingPanel != null && existingPanel != panel && existingPanel.transform != null && !existingPanel.transform.IsChildOf(panel.transform))
				{
					newPanels.Add(existingPanel);
				}
				else if (existingPanel != null)
				{
					existingPanel.OnCancelEvent -= clickCancel;
				}
			}
			panels = newPanels.ToArray();
			StartCoroutine(alertPanel());
		}

	}

	/// <summary>
	/// Waits one frame before raising SelectPanelEvent with the top panel, which is null when the
	/// stack is empty.
	/// </summary>
	IEnumerator alertPanel()
	{
		yield return null;
		GameEvents.Events.instance.Raise(new GameEvents.SelectPanelEvent() { Panel = currentPanel });
	}

	void onSelectPanel(GameEvents.SelectPanelEvent e)
	{
	}

	void onDeselectPanel(GameEvents.DeselectPanelEvent e)
	{
	}

	void onSceneWasLoaded(GameEvents.SceneWasLoadedEvent e)
	{
		ResetPanels();
	}

	void onControllerConnected(ControllerStatusChangedEventArgs obj)
	{
		IsControllerConnected = true;
		// Re-announces the top panel so the newly connected pad gets a selection.
		GameEvents.Events.instance.Raise(new GameEvents.SelectPanelEvent() { Panel = CurrentPanel });
	}

	void onControllerDisconnected(ControllerStatusChangedEventArgs obj)
	{
		IsControllerConnected = false;
	}

	void onControllerPreDisconnect(ControllerStatusChangedEventArgs obj)
	{
	}

	void onFireShake(GameEvents.FireShakeEvent e)
	{
		vibrate(e.ShakeStrength, e.ShakeDuration);
	}

	void onFireRumble(GameEvents.FireRumbleEvent e)
	{
		vibrate(e.RumbleStrength, e.RumbleDuration);
	}

	void onShowLoading(GameEvents.ShowLoadingEvent e)
	{
		isInputRestricted = true;
	}

	void onClearLoading(GameEvents.ClearLoadingEvent e)
	{
		isInputRestricted = false;
	}

	/// <summary>
	/// Runs only with rumble enabled and the controller method active, and vibrates every motor of
	/// the first joystick.
	/// </summary>
	void vibrate(float strength, float duration)
	{
		if (Settings.DoRumble && IsControllerInUse)
		{
			if (CurrentPlayer.controllers.joystickCount == 0)
			{
				return;
			}
			Joystick joystick = CurrentPlayer.controllers.Joysticks[0];
			if (!joystick.supportsVibration)
			{
				return;
			}
			for (int i = 0; i < joystick.vibrationMotorCount; i++)
			{
				joystick.SetVibration(i, strength, duration);
			}
		}
	}

	/// <summary>
	/// Category id passed to LoadMap, which is 1 while a panel is open and 0 otherwise.
	/// </summary>
	int map;
	/// <summary>
	/// After 0.1 seconds, it records the id, reloads that map enabled with layout 0 on each
	/// attached joystick, and then raises SwitchControllerEvent.
	/// </summary>
	IEnumerator updateMap(int nextMap)
	{
		yield return new WaitForSeconds(0.1f);
		map = nextMap;
		foreach (Joystick joystick in player.controllers.Joysticks)
		{
			player.controllers.maps.LoadMap(ControllerType.Joystick, joystick.id, map, 0, true);
		}
		GameEvents.Events.instance.Raise(new GameEvents.SwitchControllerEvent() { InputType = CurrentInputMethod });
	}

	/// <summary>
	/// Runs only while the controller method is active; a change is detected against map, which
	/// updates only after the delay.
	/// </summary>
	void updateJoystickMap()
	{
		if (IsControllerInUse)
		{
			int nextMap = currentPanel != null ? 1 : 0;
			if (nextMap != map)
			{
				StartCoroutine(updateMap(nextMap));
			}
		}
	}
}
