/*
 * Shows one hover help box on this canvas in response to help events, and clears it on hide or
 * HUD-hide events. Each ShowHelpEvent replaces whatever is under parent, picks the small or large
 * prefab, positions it next to the event's RectTransform and fills it through HelpDisplay.
 * Stack-trace boxes are added without clearing existing ones.
 */
using UnityEngine;
using GameEvents;
using Events = GameEvents.Events;
using UnityEngine.EventSystems;
using DG.Tweening;
using TMPro;

public class ScreenUIHelp : MonoBehaviour {
	[SerializeField] GameObject boxPrefab;
	[SerializeField] GameObject boxPrefabLarge;
	[SerializeField] GameObject stackTracePrefab;
	[SerializeField] RectTransform parent;
	[SerializeField] float delay = 0.5f;
	Canvas canvas;

	void Awake(){
		// Falls back to this object's own RectTransform as the container.
		if (parent == null) {
			parent = GetComponent<RectTransform> ();
		}
		canvas = GetComponentInParent<Canvas> ();
	}
	void OnEnable(){
		Events.instance.AddListener<ShowHelpEvent> (onShowHelp);
        Events.instance.AddListener<ShowStackTraceEvent>(onShowStackTrace);
        Events.instance.AddListener<HideHelpEvent> (onHideHelp);
		Events.instance.AddListener<HideHUDEvent> (onHideHud);
    }
	void OnDisable(){		
		Events.instance.RemoveListener<ShowHelpEvent> (onShowHelp);
        Events.instance.RemoveListener<ShowStackTraceEvent>(onShowStackTrace);
        Events.instance.RemoveListener<HideHelpEvent> (onHideHelp);
		Events.instance.RemoveListener<HideHUDEvent> (onHideHud);
	}
	void Start () {
		parent.ClearChildren ();
	}
	void onShowHelp(ShowHelpEvent e){
		// Events whose GameObject lies under another canvas are ignored; events with no GameObject
		// are always shown.
		if (e.GO != null && !e.GO.transform.IsChildOf(canvas.transform)){
			return;
		}
		parent.ClearChildren ();
        GameObject prefab = null;
		// The small box is used only for text shorter than 100 characters with no character,
		// equipment or stats. For example, 60 characters of text alone use boxPrefab, while 100
		// characters or empty text use boxPrefabLarge.
		if (e.Character == null && e.Equipment == null && e.Stats == null && !string.IsNullOrEmpty(e.Text) && e.Text.Length < 100) {
            prefab = boxPrefab;
		} else {
            prefab = boxPrefabLarge;
		} 
        HelpDisplay display = createHelpBox(prefab, e.RT).GetComponent<HelpDisplay>();
        display.SetHelpContent(e.Title, e.Text, e.Icon, e.IconColor, e.Value);
		if (e.Character != null)
        {
            display.SetCharacter(e.Character);
        }
        if (e.Equipment != null) {
			display.SetEquipment (e.Equipment);
		}
        if (e.Stats != null)
        {
            display.SetStats(e.Stats);
        }
    }
	GameObject createHelpBox(GameObject prefab, RectTransform relativeTo){
		GameObject obj = Instantiate (prefab);
		RectTransform objRT = obj.GetComponent<RectTransform> ();
		UIUtils.PositionHoverBox (relativeTo, objRT, parent);
		return obj;
	}

    void onShowStackTrace(ShowStackTraceEvent e)
    {
        if (stackTracePrefab)
        {
            GameObject obj = UIUtils.InstantiatePrefab(stackTracePrefab, parent);
            TextMeshProUGUI text = obj.GetComponentInChildren<TextMeshProUGUI>();
            if (text)
            {
                text.text = e.StackTrace;
            }
            RectTransform objRT = obj.GetComponent<RectTransform>();
            UIUtils.PositionHoverBox(e.RT, objRT, parent);
        }
    }
	void onHideHud(HideHUDEvent e){
		parent.ClearChildren ();
	}
	void onHideHelp(HideHelpEvent e){
		parent.ClearChildren ();
	}

}
