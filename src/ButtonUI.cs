using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The game's button: raises OnClick when clicked (mouse or controller), shows its state by colour (default, hovered or
// selected, disabled), can pulse or bounce to draw the eye, and asks for help text when hovered or selected.
public class ButtonUI : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler,
	ISubmitHandler
{
	const float pulseSpeed = 1.5f;
	const float animatedScale = 1.06f;
	const float animatedDuration = 0.6f;

	public Action OnClick;
	public Action OnSelectEvent;

	// The object that holds the Button and the graphic to colour; this object when not set.
	[SerializeField] protected GameObject buttonObject;
	[SerializeField] protected Graphic[] colorTargets;
	[SerializeField] protected Color selectedColor = GameColors.Yellow;
	[SerializeField] protected ShowJoystickGlyph glyph;

	protected Button button;
	protected bool isPulsing;

	bool interactable = true;
	bool selected;
	bool hover;
	bool animated;
	bool defaultColorSet;
	Color defaultColor = GameColors.ButtonDefault;
	Color currentColor = GameColors.ButtonDefault;
	Vector3 restScale = Vector3.one;
	readonly object animationId = new object();

	public bool Interactable
	{
		get { return interactable; }
		set
		{
			interactable = value;
			if (button)
			{
				button.interactable = value;
			}
		}
	}

	// Chosen (the current item of a list); shown with the selected colour.
	public bool Selected
	{
		get { return selected; }
		set { selected = value; }
	}

	// Under the pointer or holding the keyboard/controller selection.
	public bool Hover
	{
		get { return hover; }
		set { hover = value; }
	}

	// The colour swings between the default and the selected colour.
	public bool Pulse
	{
		get { return isPulsing; }
		set { isPulsing = value; }
	}

	// The button bounces to draw the eye (e.g. the next step to take).
	public bool Animated
	{
		get { return animated; }
		set
		{
			if (animated == value)
			{
				return;
			}
			animated = value;
			if (animated && gameObject.activeInHierarchy)
			{
				startAnimation();
			}
			else if (!animated)
			{
				stopAnimation();
			}
		}
	}

	public Color DefaultColor
	{
		get { return defaultColor; }
		set
		{
			defaultColor = value;
			defaultColorSet = true;
		}
	}

	public Color CurrentColor
	{
		get { return currentColor; }
	}

	public virtual Color Color
	{
		get { return currentColor; }
		set
		{
			currentColor = value;
			if (colorTargets == null)
			{
				return;
			}
			foreach (Graphic target in colorTargets)
			{
				if (target)
				{
					target.color = value;
				}
			}
		}
	}

	//---------------------------------------- MONOBEHAVIOR METHODS ----------------------------------------

	protected virtual void Awake()
	{
		if (buttonObject == null)
		{
			buttonObject = gameObject;
		}
		button = buttonObject.GetComponent<Button>();
		if (button)
		{
			button.onClick.AddListener(onButtonClick);
			button.interactable = interactable;
		}
		if (colorTargets == null || colorTargets.Length == 0)
		{
			Image image = buttonObject.GetComponent<Image>();
			colorTargets = image ? new Graphic[] { image } : new Graphic[0];
		}
		if (!defaultColorSet && colorTargets.Length > 0 && colorTargets[0])
		{
			defaultColor = colorTargets[0].color;
		}
		currentColor = defaultColor;
		if (glyph == null)
		{
			glyph = GetComponentInChildren<ShowJoystickGlyph>();
		}
		restScale = transform.localScale;
	}

	protected virtual void OnEnable()
	{
		Color = stateColor();
		if (glyph)
		{
			glyph.updateGlyph();
		}
		if (animated)
		{
			startAnimation();
		}
	}

	protected virtual void OnDisable()
	{
		hover = false;
		stopAnimation();
	}

	protected virtual void Update()
	{
		Color target = stateColor();
		if (!currentColor.Equals(target))
		{
			Color = target;
		}
	}

	//---------------------------------------- EVENT SYSTEM HANDLERS ----------------------------------------

	public virtual void OnSelect(BaseEventData eventData)
	{
		hover = true;
		onShowHelp();
		if (OnSelectEvent != null)
		{
			OnSelectEvent();
		}
	}

	public virtual void OnDeselect(BaseEventData eventData)
	{
		hover = false;
		onHoverExit();
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		hover = true;
		onHoverEnter();
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		hover = false;
		onHoverExit();
	}

	// Without a Button on this object the click comes straight from the event system.
	public void OnPointerClick(PointerEventData eventData)
	{
		if (button == null && interactable)
		{
			onClick();
		}
	}

	// Submit (controller/keyboard confirm on the selected button), likewise only without a Button.
	public void OnSubmit(BaseEventData eventData)
	{
		if (button == null && interactable)
		{
			onClick();
		}
	}

	//---------------------------------------- OVERRIDABLE ----------------------------------------

	protected virtual void onClick()
	{
		if (OnClick != null && Interactable)
		{
			OnClick();
		}
	}

	protected virtual void onHoverEnter()
	{
		onShowHelp();
	}

	protected virtual void onHoverExit()
	{
		GameEvents.Events.instance.Raise(new GameEvents.HideHelpEvent());
	}

	protected virtual void onShowHelp()
	{
		GameEvents.Events.instance.Raise(new GameEvents.TriggerHelpEvent { HoverObject = gameObject });
	}

	//---------------------------------------- PRIVATE ----------------------------------------

	void onButtonClick()
	{
		onClick();
	}

	Color stateColor()
	{
		if (!interactable)
		{
			return GameColors.disabledColor;
		}
		if (isPulsing)
		{
			float phase = (Time.time * pulseSpeed) % 2f;
			return mix(defaultColor, selectedColor, phase > 1f ? 2f - phase : phase);
		}
		return selected || hover ? selectedColor : defaultColor;
	}

	static Color mix(Color a, Color b, float t)
	{
		return new Color(Mathf.Lerp(a.r, b.r, t), Mathf.Lerp(a.g, b.g, t), Mathf.Lerp(a.b, b.b, t), Mathf.Lerp(a.a, b.a, t));
	}

	void startAnimation()
	{
		DOTween.Kill(animationId);
		transform.localScale = restScale;
		transform.DOScale(restScale.x * animatedScale, animatedDuration).SetLoops(-1, LoopType.Yoyo).SetId(animationId);
	}

	void stopAnimation()
	{
		DOTween.Kill(animationId);
		transform.localScale = restScale;
	}
}
