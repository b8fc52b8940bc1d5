// Stand-in for Unity's EventSystem (UnityEngine.EventSystems): the current selection, select/deselect events and UI raycasts.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		// Enabled event systems, the most recently enabled first (destroyed ones are dropped when met).
		static readonly List<EventSystem> m_EventSystems = new List<EventSystem>();

		[SerializeField] GameObject m_FirstSelected;

		GameObject m_CurrentSelected;
		bool m_SelectionGuard;
		BaseEventData m_DummyData;

		public static EventSystem current
		{
			get
			{
				m_EventSystems.RemoveAll(e => e == null);
				return m_EventSystems.Count > 0 ? m_EventSystems[0] : null;
			}
			set
			{
				int index = m_EventSystems.IndexOf(value);
				if (index > 0)
				{
					m_EventSystems.RemoveAt(index);
					m_EventSystems.Insert(0, value);
				}
			}
		}

		public GameObject currentSelectedGameObject => m_CurrentSelected;
		public bool alreadySelecting => m_SelectionGuard;

		BaseEventData baseEventDataCache
		{
			get
			{
				if (m_DummyData == null) m_DummyData = new BaseEventData(this);
				return m_DummyData;
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			m_EventSystems.Remove(this);
			// Putting it at the front makes the most recently enabled event system current, unlike
			// Unity, which appends it so that an earlier enabled one stays current.
			m_EventSystems.Insert(0, this);
		}

		protected override void OnDisable()
		{
			m_EventSystems.Remove(this);
			base.OnDisable();
		}

		protected override void Start()
		{
			base.Start();
			if (m_FirstSelected != null && m_CurrentSelected == null) SetSelectedGameObject(m_FirstSelected);
		}

		public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, baseEventDataCache);

		// Sends OnDeselect to the old selection and OnSelect to the new one.
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			if (m_SelectionGuard)
			{
				Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
				return;
			}
			m_SelectionGuard = true;
			if (selected == m_CurrentSelected)
			{
				m_SelectionGuard = false;
				return;
			}
			ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
			m_CurrentSelected = selected;
			ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
			m_SelectionGuard = false;
		}

		// The raycast targets under the pointer's position, the top-most first.
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
			List<KeyValuePair<Graphic, List<int>>> hits = new List<KeyValuePair<Graphic, List<int>>>();
			Graphic.activeGraphics.RemoveAll(g => g == null);
			// Every enabled Graphic is hit-tested directly, with no raycaster components, cameras
			// or sorting layers, unlike Unity, which asks each raycaster module and also sorts by
			// these.
			foreach (Graphic graphic in Graphic.activeGraphics)
			{
				if (graphic.Raycast(eventData.position))
				{
					hits.Add(new KeyValuePair<Graphic, List<int>>(graphic, DrawPath(graphic.transform)));
				}
			}
			hits.Sort((a, b) =>
			{
				int order = SortingOrder(b.Key).CompareTo(SortingOrder(a.Key));
				return order != 0 ? order : -ComparePaths(a.Value, b.Value);
			});
			for (int i = 0; i < hits.Count; i++)
			{
				Graphic g = hits[i].Key;
				raycastResults.Add(new RaycastResult
				{
					gameObject = g.gameObject,
					index = i,
					depth = hits[i].Value.Count,
					sortingOrder = SortingOrder(g),
					screenPosition = eventData.position,
					worldPosition = g.transform.position
				});
			}
		}

		static int SortingOrder(Graphic g)
		{
			Canvas canvas = g.canvas;
			return canvas != null ? canvas.sortingOrder : 0;
		}

		// Sibling indexes from the root down: a later path is drawn over an earlier one.
		static List<int> DrawPath(Transform t)
		{
			List<int> path = new List<int>();
			while (t != null)
			{
				path.Insert(0, t.GetSiblingIndex());
				t = t.parent;
			}
			return path;
		}

		static int ComparePaths(List<int> a, List<int> b)
		{
			for (int i = 0; i < a.Count && i < b.Count; i++)
			{
				if (a[i] != b[i]) return a[i].CompareTo(b[i]);
			}
			return a.Count.CompareTo(b.Count);
		}

		public override string ToString() => "Selected: " + m_CurrentSelected;
	}
}
