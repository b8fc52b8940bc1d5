/*
 * Button for one node on the map screen. It keeps its colour in step with the node's display
 * colour, and it highlights and pulses when a hover event names its node. It also turns clicks,
 * mouse hover and controller focus into map events. SetNode must be called before events matter,
 * because the handlers compare against and read the stored node. Hover events carry the node, its
 * objective and this game object; an empty hover event means nothing is hovered.
 */
using UnityEngine;
using UnityEngine.UI;
using GameEvents;
using UnityEngine.EventSystems;

public class MapNodeDisplay : ButtonUI
{
	[SerializeField] Image image;

	bool moving;

	IScreenNode node;
	/// <summary>
	/// The same object as node, cast to IDisplay in SetNode. A node that does not implement
	/// IDisplay makes that cast throw.
	/// </summary>
	IDisplay displayNode;

	//---------------------------------------- MONOBEHAVIOR METHODS ---------------------------------------- 

	protected override void Awake()
	{
		base.Awake();
	}

	protected override void Update()
	{
		// Polling every frame catches colour changes made without an UpdateNodeStateEvent.
		if (displayNode != null && !Utils.Approximately(CurrentColor, displayNode.ColorDisplay))
		{
			updateNodeColor();
		}
		base.Update();
	}

	protected override void OnEnable()
	{
		Events.instance.AddListener<HoverMapNodeEvent>(onHover);
		Events.instance.AddListener<UpdateNodeStateEvent>(onUpdateNodeState);
		base.OnEnable();
	}

	protected override void OnDisable()
	{
		Events.instance.RemoveListener<HoverMapNodeEvent>(onHover);
		Events.instance.RemoveListener<UpdateNodeStateEvent>(onUpdateNodeState);
		base.OnDisable();
	}

	//---------------------------------------- EVENT HANDLERS ---------------------------------------- 

	void onUpdateNodeState(UpdateNodeStateEvent e) {
		if (node != null) updateNodeColor();
	}

	void updateNodeColor()
	{
		if (!Utils.Approximately(DefaultColor, displayNode.ColorDisplay))
		{
			DefaultColor = displayNode.ColorDisplay;
		}
		// SendMessage hands the node to every component on this object that has a SetNode method,
		// this one included. DontRequireReceiver stops Unity from reporting an error when no
		// component has one.
		gameObject.SendMessage("SetNode", node, SendMessageOptions.DontRequireReceiver);
	}

	void onHover(HoverMapNodeEvent e)
	{
		// Every display hears every hover, so only the one whose node matches lights up, and all
		// the others reset.
		if (e.Node == node)
		{
			Hover = true;
			Selected = true;
			setIconState(node);
		}
		else
		{
			Hover = false;
			Selected = false;
			setIconState(null);
		}
	}

	void setIconState(IScreenNode highlightedArea = null) {
		// Inactive objects are skipped, so hidden nodes keep their previous Selected and Pulse
		// values.
		if (gameObject != null && gameObject.activeInHierarchy) {
			Selected = node == highlightedArea;
			Pulse = node == highlightedArea;
		}
	}

	//---------------------------------------- PUBLIC METHODS ---------------------------------------- 

	public void SetZone(Zone zone) {
		if (zone != null) SetNode(zone);
	}

	public void SetNode(IScreenNode node) {
		this.node = node;

		if (image) {
			image.SetNativeSize();
		}

		displayNode = (IDisplay)node;
	}

	protected override void onClick() {
		Events.instance.Raise(new SelectMapNodeEvent {
			Node = node
		});
	}

	public override void OnSelect(BaseEventData eventData)
	{
		// With a controller, focus stands in for mouse hover. Selecting raises the same hover
		// event a pointer would, and deselecting raises an empty one.
		if (InputConsolidated.IsControllerInUse) {
			Events.instance.Raise(new HoverMapNodeEvent {
				Node = node,
				Objective = node.Objective,
				GO = gameObject
			});
		}
		base.OnSelect(eventData);
	}

	public override void OnDeselect(BaseEventData eventData)
	{
		if (InputConsolidated.IsControllerInUse) {
			Events.instance.Raise(new HoverMapNodeEvent());
		}
	}

	protected override void onHoverEnter() {
		Events.instance.Raise(new HoverMapNodeEvent {
			Node = node,
			Objective = node.Objective,
			GO = gameObject
		});
	}

	protected override void onHoverExit() {
		Events.instance.Raise(new HoverMapNodeEvent {
			
		});
	}
}
