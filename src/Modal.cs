using UnityEngine;

// Base of the modal windows: shows or hides its modal object as modalVisible changes, puts its panel on the input stack
// (InputConsolidated) while it shows, and closes on the panel's cancel or on a CloseModalEvent for it.
public class Modal : MonoBehaviour
{
	// The window shown and hidden; the first child when not set (the object itself when it has none).
	[SerializeField] protected GameObject modal;
	[SerializeField] protected bool addToInputStack = true;

	protected UIPanel panel;

	bool visible;
	bool onInputStack;

	protected bool modalVisible
	{
		get { return visible; }
		set
		{
			visible = value;
			makeActive();
		}
	}

	// The window is up (for ModalManager, which reuses a free modal or stacks a copy).
	public bool IsShowing
	{
		get { return visible && modal != null && modal.activeInHierarchy; }
	}

	protected virtual void Awake()
	{
		if (modal == null)
		{
			modal = transform.childCount > 0 ? transform.GetChild(0).gameObject : gameObject;
		}
		panel = UIUtils.GetOrAddComponent<UIPanel>(modal);
		panel.OnCancelEvent += closeModal;
	}

	protected virtual void OnEnable()
	{
		GameEvents.Events.instance.AddListener<GameEvents.CloseModalEvent>(onCloseModal);
	}

	protected virtual void OnDisable()
	{
		GameEvents.Events.instance.RemoveListener<GameEvents.CloseModalEvent>(onCloseModal);
		if (onInputStack)
		{
			onInputStack = false;
			InputConsolidated.RemovePanel(panel);
		}
	}

	// Brings the modal object and the input stack in line with modalVisible.
	protected void makeActive()
	{
		if (modal.activeSelf != visible)
		{
			modal.SetActive(visible);
		}
		if (!addToInputStack)
		{
			return;
		}
		if (visible && !onInputStack)
		{
			onInputStack = true;
			InputConsolidated.AddPanel(panel);
		}
		else if (!visible && onInputStack)
		{
			onInputStack = false;
			InputConsolidated.RemovePanel(panel);
		}
	}

	protected virtual void closeModal(UIPanel p)
	{
		modalVisible = false;
	}

	void onCloseModal(GameEvents.CloseModalEvent e)
	{
		if (visible && e.Modal != null && (e.Modal == modal || e.Modal.transform.IsChildOf(modal.transform)))
		{
			closeModal(panel);
		}
	}
}
