// Stand-in for Unity's CanvasGroup (UnityEngine): alpha, interactable and raycast blocking for a UI subtree.
namespace UnityEngine
{
	public class CanvasGroup : Behaviour
	{
		[SerializeField] float m_Alpha = 1f;
		[SerializeField] bool m_Interactable = true;
		[SerializeField] bool m_BlocksRaycasts = true;
		[SerializeField] bool m_IgnoreParentGroups;

		public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
		public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }
		public bool ignoreParentGroups { get { return m_IgnoreParentGroups; } set { m_IgnoreParentGroups = value; } }

		// The enabled groups from t up, stopping after one that ignores its parents (as Unity combines them).
		static bool AllGroups(Transform t, System.Func<CanvasGroup, bool> allows)
		{
			while (t != null)
			{
				bool stop = false;
				foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
				{
					if (!group.enabled) continue;
					if (!allows(group)) return false;
					if (group.ignoreParentGroups) stop = true;
				}
				if (stop) return true;
				t = t.parent;
			}
			return true;
		}

		internal static bool AllowsInteraction(Transform t) => AllGroups(t, g => g.interactable);
		internal static bool AllowsRaycasts(Transform t) => AllGroups(t, g => g.blocksRaycasts);
	}
}
