/*
 * Opens and closes the map modal. A Toggle Map press during play raises ExpandMapEvent, which
 * MapUI answers with a ShowMapEvent carrying the minimap texture. A HideMapEvent from a key press,
 * the close button or elsewhere closes it. While open, it marks ActionConfirmUI open and pushes
 * its panel onto the input stack.
 */
using GameEvents;
using UnityEngine.UI;
using UnityEngine;

public class MapModal : Modal
{
	[SerializeField] ButtonUI closeButton;
	RawImage rawImage;

	protected override void Awake()
	{
		this.addToInputStack = true;
		base.Awake();
		this.closeButton = modal.GetComponentInChildren<ButtonUI>();
		if (this.closeButton)
		{
			this.closeButton.OnClick = onClickClose;
		}
		this.rawImage = modal.GetComponentInChildren<RawImage>();
	}

	private void Update()
	{
		if (isMapTriggered)
		{
			// The same key both opens and closes the map; the current visibility decides which.
			if (modalVisible == false)
			{
				Events.instance.Raise(new ExpandMapEvent());
			}
			else
			{
				Events.instance.Raise(new HideMapEvent());
			}
		}
	}

	bool isMapTriggered
	{
		get
		{
			// No map input is accepted while a tutorial is loading.
			if ((GameManager.IsTutorial && TutorialManager.IsTutorialLoading))
			{
				return false;
			}
			else if (panel == InputConsolidated.CurrentPanel)
			{
				// hide map when the cancel button or Toggle Map button is pressed from the map screen
				return InputConsolidated.IsButtonDown("Toggle Map", InputConsolidated.InputLayer.Modal) || InputConsolidated.IsButtonDown("Cancel", InputConsolidated.InputLayer.Modal);
			}
			else
			{
				// This is how the map opens
				return InputConsolidated.IsButtonDown("Toggle Map", InputConsolidated.InputLayer.Game);
			}
		}
	}

	protected override void OnEnable()
	{
		Events.instance.AddListener<ShowMapEvent>(onShowMap);
		Events.instance.AddListener<HideMapEvent>(onHideMap);
		base.OnEnable();
	}

	protected override void OnDisable()
	{
		Events.instance.RemoveListener<ShowMapEvent>(onShowMap);
		Events.instance.RemoveListener<HideMapEvent>(onHideMap);
		base.OnDisable();
	}

	void onShowMap(ShowMapEvent e)
	{
		modalVisible = true;

		if (rawImage)
		{
			rawImage.texture = e.Minimap;
		}

		ActionConfirmUI.IsOpen = true;
		InputConsolidated.AddPanel(panel);
	}

	void onHideMap(HideMapEvent e)
	{
		closeMap();
	}

	void onClickClose()
	{
		// Closes through the event, so every HideMapEvent listener reacts, including this modal's
		// own onHideMap.
		Events.instance.Raise(new HideMapEvent());
	}

	void closeMap()
	{
		modalVisible = false;
		ActionConfirmUI.IsOpen = false;
		InputConsolidated.RemovePanel(panel);
	}
}
