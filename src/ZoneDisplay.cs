/*
 * Draws one zone on the map: background, flag or lock marker, faction name, difficulty and
 * objective count. SetZone fills everything from the zone; a hover listener, registered only while
 * enabled, shows the hover background while the hovered map node is this zone. SetNode accepts any
 * screen node and forwards only zones.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class ZoneDisplay : MonoBehaviour {
	[SerializeField] Image background;
	[SerializeField] Image hoverBackground;
	[SerializeField] TextMeshProUGUI objectives;
	[SerializeField] TextMeshProUGUI factionName;
	[SerializeField] RectTransform flag;
	[SerializeField] RectTransform locked;
	[SerializeField] GameObject diffDisplay;

	Zone zone;
	bool isHovering;

	void Awake() {
		if(hoverBackground) {
			hoverBackground.gameObject.SetActive(false);
		}
	}

	public void SetNode(IScreenNode node) {
		if(node is Zone) {
			SetZone((Zone)node);
		}
	}

	public void SetZone(Zone zone) {
		this.zone = zone;
		if(background && zone.Background != null) {
			background.sprite = zone.Background;
			// Unity ignores clicks on pixels with alpha below this threshold, so transparent areas
			// of the background do not count as hits.
			background.alphaHitTestMinimumThreshold = 0.001f;
		}

		// The flag is activated first because Unity SendMessage does not reach inactive objects;
		// its final state then follows the zone's lock.
		if(flag) {
			flag.gameObject.SetActive(true);
			flag.anchoredPosition = zone.FlagPosition;
			flag.SendMessage("SetDisplayItem", zone);
			flag.gameObject.SetActive(!zone.Locked);
		}
		if(locked) {
			
			locked.gameObject.SetActive(true);
			locked.anchoredPosition = zone.FlagPosition;
			locked.gameObject.SetActive(zone.Locked);
		}
		if(hoverBackground && zone.HoverBackground != null) {
			hoverBackground.gameObject.SetActive(true);
			hoverBackground.sprite = zone.HoverBackground;
			hoverBackground.gameObject.SetActive(false);
		}
		if(factionName) {
			factionName.text = zone.FactionAsset.Name;
		}
		// Difficulty is sent only while the display is active, matching SendMessage's rule above;
		// a zone whose difficulty has no asset leaves it unchanged.
		if(diffDisplay && diffDisplay.activeInHierarchy) {
			var asset = AssetFinder.AllDiffifulties.FirstOrDefault(d=>d.Difficulty == zone.MaxDifficulty);
			if(asset != null) {
				diffDisplay.SendMessage("SetDifficulty", asset);
			}
		}
		if(objectives) {
			// A zone with three objectives reads "3 Objectives"; a null or empty list hides the
			// label.
			if(zone.Objectives != null && zone.Objectives.Count > 0) {
				objectives.gameObject.SetActive(true);
				objectives.text = string.Format("{0} Objectives", zone.Objectives.Count);
			} else {
				objectives.gameObject.SetActive(false);
			}
		}
	}
	
	void OnEnable() {
		GameEvents.Events.instance.AddListener<GameEvents.HoverMapNodeEvent>(onHoverMapNode);
	}
	
	void OnDisable() {
		GameEvents.Events.instance.RemoveListener<GameEvents.HoverMapNodeEvent>(onHoverMapNode);
	}

	/// <summary>
	/// Any hovered node other than this zone clears the hover state, so at most the matching zone
	/// shows its hover background.
	/// </summary>
	void onHoverMapNode(GameEvents.HoverMapNodeEvent e) {
		if(e.Node is Zone && (Zone)e.Node == zone) {
			isHovering = true;
		} else if(isHovering) {
			isHovering = false;
		}
		if(hoverBackground) {
			hoverBackground.gameObject.SetActive(isHovering);
		}
	}
	
}
