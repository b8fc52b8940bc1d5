/*
 * Keeps an image and a fallback text label in step with the input in use. OnEnable draws once and
 * subscribes to input-switch, controller-switch and action-update events, and each of them redraws
 * through updateGlyph. The image shows when the current joystick's glyph asset has a sprite for
 * the bound element. Otherwise the label shows the element's name. With no binding, no controller
 * in use or glyphs hidden, both are cleared.
 */
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Shows the controller glyph (or the key name) bound to a Rewired action while a controller is in use.
public class ShowJoystickGlyph : MonoBehaviour
{
	public GameAction Action;

	[SerializeField] Image image;
	[SerializeField] TextMeshProUGUI label;
	[SerializeField] bool large;

	/// <summary>
	/// Fields left empty in the inspector fall back to the first Image and the first
	/// TextMeshProUGUI on this object or below it.
	/// </summary>
	void Awake()
	{
		if (image == null)
		{
			image = GetComponentInChildren<Image>();
		}
		if (label == null)
		{
			label = GetComponentInChildren<TextMeshProUGUI>();
		}
	}

	void OnEnable()
	{
		GameEvents.Events.instance.AddListener<GameEvents.SwitchInputEvent>(onSwitchInput);
		GameEvents.Events.instance.AddListener<GameEvents.SwitchControllerEvent>(onSwitchController);
		GameEvents.Events.instance.AddListener<GameEvents.ActionsUpdatedEvent>(onActionsUpdated);
		updateGlyph();
	}

	void OnDisable()
	{
		GameEvents.Events.instance.RemoveListener<GameEvents.SwitchInputEvent>(onSwitchInput);
		GameEvents.Events.instance.RemoveListener<GameEvents.SwitchControllerEvent>(onSwitchController);
		GameEvents.Events.instance.RemoveListener<GameEvents.ActionsUpdatedEvent>(onActionsUpdated);
	}

	public void updateGlyph()
	{
		bool show = Action.HasValue && InputConsolidated.IsControllerInUse && !GameManager.HideGlyphs;
		Sprite sprite = null;
		string elementName = "";
		if (show)
		{
			ControllerMap map = InputConsolidated.CurrentControllerMap;
			ActionElementMap element = map != null ? map.GetFirstElementMapWithAction(Action.Name) : null;
			if (element != null)
			{
				elementName = element.elementIdentifierName;
				Joystick joystick = InputConsolidated.CurrentController as Joystick;
				// Glyph assets are looked up only for joysticks, by element id; any other
				// controller type leaves sprite null, so the name text is used.
				JoystickGlyphAsset glyph = joystick != null ? JoystickGlyphAsset.GetGlyph(joystick, element.elementIdentifierId) : null;
				if (glyph != null)
				{
					sprite = large ? glyph.GlyphLg : glyph.GlyphSm;
				}
			}
			// A controller map with no element for the action hides the image and the label, even
			// while a controller is in use.
			show = element != null;
		}
		if (image)
		{
			image.sprite = sprite;
			image.enabled = show && sprite != null;
		}
		if (label)
		{
			// Text shows only for a bound element without a sprite, for example a controller whose
			// glyph asset lacks that element id.
			label.text = show && sprite == null ? elementName : "";
		}
	}

	void onSwitchInput(GameEvents.SwitchInputEvent e)
	{
		updateGlyph();
	}

	void onSwitchController(GameEvents.SwitchControllerEvent e)
	{
		updateGlyph();
	}

	void onActionsUpdated(GameEvents.ActionsUpdatedEvent e)
	{
		updateGlyph();
	}
}
