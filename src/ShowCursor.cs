/*
 * Sets the mouse cursor icon for an object from its configured Type, fed either by EventSystem
 * pointer callbacks or by UpdateCursor polling. CursorDisplay calls UpdateCursor for the first
 * ShowCursor its raycast hits. Every icon goes through getActualType, which falls back to Default
 * where the mission reports the position as not visible. It also switches to a disabled variant
 * when the attached interactable or conversation cannot act. currentType tracks the last
 * UpdateCursorEvent, so polling can re-apply the icon when the shown one no longer matches.
 */
using UnityEngine;
using System.Linq;
using UnityEngine.EventSystems;

public class ShowCursor : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerUpHandler, IPointerDownHandler
{
	public CustomCursorAsset.CursorType Type;

	private CustomCursorAsset assetType;
	private Collider2D coll;
	private bool isOver;
	private bool isClicking;
	private IInteractable interactable;
    private IConversation conversation;

    CustomCursorAsset.CursorType currentType;

    /// <summary>
    /// Compares against the adjusted type, so a disabled or hidden variant still counts as
    /// matching.
    /// </summary>
    private bool isMatching(CustomCursorAsset.CursorType type)
    {
        return currentType == getActualType(type);
    }

	/// <summary>
	/// Both properties test the collider against the click position and differ only in whether a
	/// click is active.
	/// </summary>
	private bool isClicked { get { return ArenaInput.IsClicked() && (coll != null) && coll.OverlapPoint (InputConsolidated.GetClickPosition()); } }
	private bool isHovering { get { return !ArenaInput.IsClicked() && coll != null && coll.OverlapPoint(InputConsolidated.GetClickPosition()); } }
	private bool canInteract { get { return interactable != null && interactable.CanInteract ; } }
    private bool canConverse { get { return conversation != null && conversation.CanInteract; } }

    void Awake ()
	{
		// The collider may sit on a child object.
		coll = GetComponentInChildren<Collider2D> ();
		interactable = GetComponent<IInteractable> ();
        conversation = GetComponent<IConversation>();
	}

    void OnEnable ()
    {
        GameEvents.Events.instance.AddListener<GameEvents.UpdateCursorEvent>(onUpdateCursor);
    }
    void OnDisable ()
    {
        GameEvents.Events.instance.RemoveListener<GameEvents.UpdateCursorEvent>(onUpdateCursor);
    }

    void onUpdateCursor(GameEvents.UpdateCursorEvent e)
    {
        currentType = e.Type;
    }

    void Start ()
	{
		assetType = AssetFinder.AllCursors.Where (c => c.Type == Type).FirstOrDefault ();
	}

	/// <summary>
	/// Skipped while the pointer is over UI. Only the first matching branch runs per call. For
	/// example, hovering while already over, with a mismatched icon, re-enters to restore the right
	/// one.
	/// </summary>
	public void UpdateCursor ()
	{
		if (coll && !InputUtility.PointIsOverUI (Input.mousePosition))
		{
			if (!isOver && isHovering)
			{
				OnMouseEnter ();
			}
			else if (isHovering && !isMatching (Type))
			{
				OnMouseEnter ();
			}
			else if (isOver && isClicked && !isClicking)
			{
				OnMouseDown ();
			}
			else if (isOver && !isClicked && isClicking)
			{
				OnMouseUp ();
			}
			else if (isOver && !isHovering)
			{
				OnMouseExit ();
			}
		}
	}

	void OnMouseEnter ()
	{
		isOver = true;
		setToCursor ();
	}

	void OnMouseExit ()
	{
		isOver = false;
		setToCursor (CustomCursorAsset.CursorType.Default);
	}

	/// <summary>
	/// Only Interact objects show a pressed icon.
	/// </summary>
	void OnMouseDown ()
	{
		isClicking = true;
		if (isOver && Type == CustomCursorAsset.CursorType.Interact)
		{
			setToCursor (CustomCursorAsset.CursorType.InteractPressed);
		}
	}

	void OnMouseUp ()
	{
		isClicking = false;
		if (isOver)
		{
			if (Type == CustomCursorAsset.CursorType.Interact)
			{
				setToCursor (Type);
			}
		}
	}

	public void OnPointerEnter (PointerEventData eventData)
	{
		isOver = true;
		setToCursor ();
	}

	public void OnPointerExit (PointerEventData eventData)
	{
		isOver = false;
		setToCursor (CustomCursorAsset.CursorType.Default);
	}

	public void OnPointerDown (PointerEventData eventData)
	{
		if (isOver && Type == CustomCursorAsset.CursorType.Interact)
		{
			setToCursor (CustomCursorAsset.CursorType.InteractPressed);
		}
	}

	public void OnPointerUp (PointerEventData eventData)
	{
		if (isOver)
		{
			if (Type == CustomCursorAsset.CursorType.Interact)
			{
				setToCursor ();
			}
		}
	}

	

	void setToCursor ()
	{
		setToCursor (Type);
	}

	private CustomCursorAsset.CursorType getActualType (CustomCursorAsset.CursorType type)
	{
		// Visibility is checked first, so an unseen object shows Default even if it is
		// interactable.
		if (GameState.CurrentMission != null && !GameState.CurrentMission.IsVisible(transform.position))
		{
			type = CustomCursorAsset.CursorType.Default;
		}
		else if ((type == CustomCursorAsset.CursorType.Interact || type == CustomCursorAsset.CursorType.InteractPressed) && !canInteract)
		{
			type = CustomCursorAsset.CursorType.InteractDisabled;
		}
        else if (type == CustomCursorAsset.CursorType.Talk && !canConverse)
        {
            type = CustomCursorAsset.CursorType.TalkDisabled;
        }
		return type;
	}

	void setToCursor (CustomCursorAsset.CursorType type)
	{
		type = getActualType (type);
		UIUtils.SetToCursor (type);
	}
}
