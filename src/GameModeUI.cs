/*
 * Modal for choosing the Easy or Normal game mode. Each choice raises a set-mode event and then a
 * close request for this object. Closing while the mode is still None also raises a
 * cancel-new-game event first. The static IsOpen flag is true while the panel is enabled, and the
 * button highlights are refreshed from GameState whenever the panel is re-enabled.
 */
using UnityEngine;

public class GameModeUI : MonoBehaviour
{
	public static bool IsOpen = false;

	[SerializeField]
	private ButtonUI easyButton = null;

	[SerializeField]
	private ButtonUI normalButton = null;

	[SerializeField]
	private ButtonUI closeButton = null;

	private bool initialized = false;
	private UIPanel panel;

	private void Awake()
	{
		if (easyButton)
		{
			easyButton.OnClick = onClickEasy;
		}
		if (normalButton)
		{
			normalButton.OnClick = onClickNormal;
		}
		if(closeButton)
		{
			closeButton.OnClick = onClickClose;
		}

		// The panel's cancel event goes through the same close path as the close button.
		panel = UIUtils.GetOrAddComponent<UIPanel>(gameObject);
		panel.OnCancelEvent += onClickClose;
	}

	private void OnEnable()
	{
		// The first OnEnable runs before Start, so the first opening skips the refresh and later
		// openings update the highlights.
		if (initialized)
		{
			setButtonState();
		}
		IsOpen = true;
	}
	private void OnDisable()
	{
		IsOpen = false;
	}

	// Use this for initialization
	void Start()
	{
		initialized = true;
	}

	private void onClickEasy()
	{
		GameEvents.Events.instance.Raise(new GameEvents.SetGameModeEvent() { GameMode = GameMode.Easy });
		GameEvents.Events.instance.Raise(new GameEvents.CloseModalEvent() { Modal = gameObject });
	}

	private void onClickNormal()
	{
		GameEvents.Events.instance.Raise(new GameEvents.SetGameModeEvent() { GameMode = GameMode.Normal });
		GameEvents.Events.instance.Raise(new GameEvents.CloseModalEvent() { Modal = gameObject });
	}

	private void onClickClose(UIPanel p) { onClickClose(); }
	private void onClickClose()
	{
		// With no mode chosen yet, closing abandons the new-game setup.
		if (GameState.instance != null && GameState.GameMode == GameMode.None)
		{
			GameEvents.Events.instance.Raise(new GameEvents.CancelNewGameEvent());
		}
		GameEvents.Events.instance.Raise(new GameEvents.CloseModalEvent() { Modal = gameObject });
	}

	private void setButtonState()
	{
		if (GameState.instance != null)
		{
			if (closeButton)
			{
				// The close button is hidden while the mode is None, so a mode must be picked; the
				// panel's cancel event still reaches the close path.
				closeButton.gameObject.SetActive(GameState.GameMode != GameMode.None);
			}
			if (easyButton)
			{
				easyButton.Selected = GameState.GameMode == GameMode.Easy;
			}
			if (normalButton)
			{
				normalButton.Selected = GameState.GameMode == GameMode.Normal;
			}
		}
	}
}
