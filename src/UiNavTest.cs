/*
 * Registers a UIPanel with InputConsolidated on start. When none is assigned, it takes or adds one
 * on this object.
 */
using UnityEngine;

public class UiNavTest : MonoBehaviour {
    
	[SerializeField]
	UIPanel panel;

	void Start () {
		if (panel == null) {
			panel = UIUtils.GetOrAddComponent<UIPanel>(this.gameObject);
		}

		InputConsolidated.AddPanel(panel);
	}
}
