/*
 * Shows one map at a time and lets the player walk it node by node. SetMap draws the nodes and
 * their connection lines right away. After one frame it raises UpdateMapEvent and places the
 * marker. The fields map, nodeObjects and isMovementLocked are shared by all handlers. The private
 * handlers pass an event on only when it names this manager's map or a node it drew, so events for
 * other maps are ignored. A move locks selection until its completion event arrives, and
 * ClearMapEvent stops the marker's tween and removes what was drawn.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using GameEvents;
using UnityEngine;
using UnityEngine.UI;

// Draws a map screen (IScreenMap): a button a node (nodePrefab, told SetNode), the lines of the node connections and the
// player's marker on the current node. Hovering a node draws the way there; selecting a connected node moves the marker
// (PlayerNodeMoveEvent), which makes it the current node (PlayerNodeMoveCompleteEvent) and updates the map (UpdateMapEvent).
public class MapManager : MonoBehaviour
{
	/// <summary>
	/// Both the marker tween and the delayed PlayerNodeMoveCompleteEvent use this value, so the
	/// node becomes current just as the marker arrives.
	/// </summary>
	const float moveDuration = 0.75f;

	[SerializeField] protected GameObject nodePrefab;
	[SerializeField] protected RectTransform nodeParent;
	[SerializeField] protected GameObject linePrefab;
	[SerializeField] protected Transform lineParent;
	[SerializeField] protected Transform hoverLineParent;
	[SerializeField] protected RectTransform playerMarker;
	[SerializeField] protected Image background;
	[SerializeField] protected Color lineColor = GameColors.Gray2;
	[SerializeField] protected float lineWidth = 2f;

	protected IScreenMap map;
	/// <summary>
	/// Set when a move starts and cleared when it completes or a new map is set, so a second node
	/// can't be chosen while the marker is still travelling.
	/// </summary>
	protected bool isMovementLocked;

	/// <summary>
	/// The nodes drawn for the current map; the event handlers ignore any node that is not a key
	/// here.
	/// </summary>
	readonly Dictionary<IScreenNode, GameObject> nodeObjects = new Dictionary<IScreenNode, GameObject>();

	//---------------------------------------- MONOBEHAVIOR METHODS ----------------------------------------

	protected virtual void Awake()
	{
		if (nodeParent == null)
		{
			nodeParent = transform as RectTransform;
		}
		if (lineParent == null)
		{
			lineParent = nodeParent != null ? (Transform)nodeParent : transform;
		}
		if (hoverLineParent == null)
		{
			// The holder's name must not start with "Line", or clearLines(lineParent) would
			// destroy it along with the connection lines.
			RectTransform hover = new GameObject("HoverLines", typeof(RectTransform)).GetComponent<RectTransform>();
			hover.SetParent(lineParent, false);
			hover.anchorMin = Vector2.zero;
			hover.anchorMax = Vector2.one;
			hover.offsetMin = Vector2.zero;
			hover.offsetMax = Vector2.zero;
			hoverLineParent = hover;
		}
	}

	protected virtual void OnEnable()
	{
		Events.instance.AddListener<UpdateMapEvent>(onUpdateMapEvent);
		Events.instance.AddListener<HoverMapNodeEvent>(onHoverNodeEvent);
		Events.instance.AddListener<SelectMapNodeEvent>(onSelectNodeEvent);
		Events.instance.AddListener<PlayerNodeMoveEvent>(onPlayerNodeMove);
		Events.instance.AddListener<PlayerNodeMoveCompleteEvent>(onMoveCompleteEvent);
		Events.instance.AddListener<ClearMapEvent>(onClearMap);
	}

	protected virtual void OnDisable()
	{
		Events.instance.RemoveListener<UpdateMapEvent>(onUpdateMapEvent);
		Events.instance.RemoveListener<HoverMapNodeEvent>(onHoverNodeEvent);
		Events.instance.RemoveListener<SelectMapNodeEvent>(onSelectNodeEvent);
		Events.instance.RemoveListener<PlayerNodeMoveEvent>(onPlayerNodeMove);
		Events.instance.RemoveListener<PlayerNodeMoveCompleteEvent>(onMoveCompleteEvent);
		Events.instance.RemoveListener<ClearMapEvent>(onClearMap);
	}

	//---------------------------------------- PUBLIC METHODS ----------------------------------------

	public void SetMap(IScreenMap map)
	{
		this.map = map;
		// Cleared here too, so a move cut short by clearing the previous map can't leave the new
		// map locked.
		isMovementLocked = false;
		drawMap();
		StartCoroutine(completeDraw());
	}

	//---------------------------------------- OVERRIDABLE ----------------------------------------

	// The map changed (drawn, moved on): refresh the nodes and the marker.
	protected virtual void onUpdateMap(UpdateMapEvent e)
	{
		foreach (IScreenNode node in nodeObjects.Keys)
		{
			Events.instance.Raise(new UpdateNodeStateEvent { Node = node });
		}
		// Falls back to the start node while no node is current.
		placeMarker(map.CurrentNode ?? map.StartNode);
	}

	protected virtual void onHoverNode(HoverMapNodeEvent e)
	{
		clearLines(hoverLineParent);
		IScreenNode current = map.CurrentNode;
		// The check is one-way: the current node's own connection list must name the hovered node.
		if (e.Node != null && current != null && e.Node != current && isConnected(current, e.Node))
		{
			createLine(current.Position, e.Node.Position, hoverLineParent, GameColors.Orange, lineWidth);
		}
	}

	protected virtual void onSelectNode(SelectMapNodeEvent e)
	{
		if (isMovementLocked || e.Node == null)
		{
			return;
		}
		IScreenNode current = map.CurrentNode;
		if (current != null && e.Node != current && isConnected(current, e.Node))
		{
			// The move goes through the event, which onPlayerNodeMove picks up to start the
			// marker.
			Events.instance.Raise(new PlayerNodeMoveEvent { Node = e.Node });
		}
	}

	// The marker reached a node: it is now the current node.
	protected virtual void onMoveComplete(PlayerNodeMoveCompleteEvent e)
	{
		// For a MapArea this setter also stores the node's id and its direction from the previous
		// node.
		map.CurrentNode = e.Node;
		isMovementLocked = false;
		Events.instance.Raise(new UpdateMapEvent { Map = map });
	}

	// Called once the map is drawn and laid out.
	protected virtual void mapDrawCompleted()
	{
		placeMarker(map.CurrentNode ?? map.StartNode);
	}

	//---------------------------------------- LINES ----------------------------------------

	protected GameObject createLine(Vector2 from, Vector2 to, Transform parent, Color color, float width)
	{
		GameObject line;
		if (linePrefab != null)
		{
			line = UIUtils.InstantiatePrefab(linePrefab, parent);
		}
		else
		{
			line = new GameObject("Line");
			line.transform.SetParent(parent, false);
			line.AddComponent<Image>();
		}
		Image image = line.GetComponent<Image>();
		if (image != null)
		{
			image.color = color;
		}
		// For example, from (0,0) to (100,100) the middle is (50,50), the length is about 141.4
		// and the angle is 45°. With a centred pivot the rect then spans exactly from one point to
		// the other.
		Vector2 delta = to - from;
		Vector2 middle = (from + to) / 2f;
		RectTransform rt = line.GetComponent<RectTransform>();
		if (rt != null)
		{
			rt.anchoredPosition = middle;
			rt.sizeDelta = new Vector2(delta.magnitude, width);
		}
		else
		{
			line.transform.localPosition = middle;
		}
		line.transform.localRotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg);
		line.SetActive(true);
		return line;
	}

	protected void clearLines(Transform parent)
	{
		if (parent == null)
		{
			return;
		}
		// Children are gathered first, because reparenting them inside the loop would change the
		// list being walked. Unparenting takes each line out straight away, since Destroy only
		// acts at the end of the frame.
		List<GameObject> lines = new List<GameObject>();
		foreach (Transform child in parent)
		{
			if (child.name.StartsWith("Line"))
			{
				lines.Add(child.gameObject);
			}
		}
		foreach (GameObject line in lines)
		{
			line.transform.SetParent(null);
			Destroy(line);
		}
	}

	//---------------------------------------- PRIVATE ----------------------------------------

	void drawMap()
	{
		clearMap();
		if (background && map.Background != null)
		{
			background.sprite = map.Background;
		}
		foreach (IScreenNode node in map.Nodes)
		{
			// The node's Position is used as its place under nodeParent, the same value the lines
			// and the marker use.
			GameObject go = UIUtils.InstantiatePrefab(nodePrefab, nodeParent, node.Position);
			if (go == null)
			{
				continue;
			}
			go.SetActive(true);
			// A node prefab without a SetNode receiver is still drawn, only without being told its
			// node.
			go.SendMessage("SetNode", node, SendMessageOptions.DontRequireReceiver);
			node.Object = go;
			nodeObjects[node] = go;
		}
		foreach (IScreenNode node in map.Nodes)
		{
			if (node.NodeConnections == null)
			{
				continue;
			}
			foreach (string name in node.NodeConnections)
			{
				// With A and B naming each other, the line is drawn only from A because "A" sorts
				// first. If only B names A, it is drawn from B, because A does not name B.
				IScreenNode other = findNode(name);
				// each connection once
				if (other != null && (string.CompareOrdinal(node.NodeName, other.NodeName) < 0 || !isConnected(other, node)))
				{
					createLine(node.Position, other.Position, lineParent, lineColor, lineWidth);
				}
			}
		}
	}

	IEnumerator completeDraw()
	{
		// let the layout settle
		yield return null;
		if (map == null)
		{
			yield break;
		}
		// Raised before mapDrawCompleted, so the node states are refreshed before the subclass's
		// final step. In the base class both paths place the marker.
		Events.instance.Raise(new UpdateMapEvent { Map = map });
		mapDrawCompleted();
	}

	void clearMap()
	{
		foreach (GameObject go in nodeObjects.Values)
		{
			if (go != null)
			{
				go.transform.SetParent(null);
				Destroy(go);
			}
		}
		nodeObjects.Clear();
		clearLines(lineParent);
		clearLines(hoverLineParent);
	}

	IScreenNode findNode(string name)
	{
		foreach (IScreenNode node in map.Nodes)
		{
			if (node.NodeName == name)
			{
				return node;
			}
		}
		return null;
	}

	static bool isConnected(IScreenNode from, IScreenNode to)
	{
		// A connection named by no drawn node simply never matches.
		return from.NodeConnections != null && System.Array.IndexOf(from.NodeConnections, to.NodeName) >= 0;
	}

	void placeMarker(IScreenNode node)
	{
		if (playerMarker != null && node != null)
		{
			playerMarker.anchoredPosition = node.Position;
		}
	}

	void onUpdateMapEvent(UpdateMapEvent e)
	{
		if (map != null && e.Map == map)
		{
			onUpdateMap(e);
		}
	}

	void onHoverNodeEvent(HoverMapNodeEvent e)
	{
		if (map != null && (e.Node == null || nodeObjects.ContainsKey(e.Node)))
		{
			onHoverNode(e);
		}
	}

	void onSelectNodeEvent(SelectMapNodeEvent e)
	{
		if (map != null && e.Node != null && nodeObjects.ContainsKey(e.Node))
		{
			onSelectNode(e);
		}
	}

	void onPlayerNodeMove(PlayerNodeMoveEvent e)
	{
		if (map == null || e.Node == null || !nodeObjects.ContainsKey(e.Node))
		{
			return;
		}
		// The lock is set before the marker moves, and any hover line is removed.
		isMovementLocked = true;
		clearLines(hoverLineParent);
		IScreenNode node = e.Node;
		if (playerMarker != null)
		{
			// The id lets DOTween.Kill(this) in onClearMap stop the marker mid-move.
			playerMarker.DOAnchorPos(node.Position, moveDuration).SetId(this);
		}
		// The node is copied to a local for the delayed callback. The false flag makes the delay
		// follow the time scale, as the marker tween does.
		DOVirtual.DelayedCall(moveDuration, () => Events.instance.Raise(new PlayerNodeMoveCompleteEvent { Node = node }), false);
	}

	void onMoveCompleteEvent(PlayerNodeMoveCompleteEvent e)
	{
		if (map != null && e.Node != null && nodeObjects.ContainsKey(e.Node))
		{
			onMoveComplete(e);
		}
	}

	void onClearMap(ClearMapEvent e)
	{
		// the map stays known: MapAreaScreenUI reads it (ExitMapAreaEvent) right after clearing it
		if (map != null && e.Map == map)
		{
			// Stops tweens given this manager as their id before the nodes and lines are
			// destroyed.
			DOTween.Kill(this);
			clearMap();
		}
	}
}
