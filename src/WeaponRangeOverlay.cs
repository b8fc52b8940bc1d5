/*
 * Draws range circles around a selected character. The outer circle's radius is the character's
 * total Range stat, and an inner circle of radius 4.5 appears for weapons with the short-range
 * accuracy penalty. The overlay listens to game events only while enabled: a qualifying selection
 * shows the circles, and a move-ready or end-move event for the same character hides them. Both
 * lines are half-transparent and are recolored when the color-blind setting changes.
 */
using UnityEngine;

public class WeaponRangeOverlay : MonoBehaviour {
	/// <summary>
	/// positionCount is one more than this, so the last point lands back on the first at 2π and
	/// closes the circle.
	/// </summary>
	const int numSegments = 50;
	
	[SerializeField] LineRenderer rangeLine;
	[SerializeField] LineRenderer penaltyline;
	
	/// <summary>
	/// Remembers whose range is drawn, so that move events for other characters leave the circles
	/// alone.
	/// </summary>
	Character showingRangeFor;

	void Awake() {
		setupLines();
		colorLines();
	}
	
	/// <summary>
	/// Each listener added here is removed in OnDisable, so a disabled overlay never reacts.
	/// </summary>
	void OnEnable() {
		GameEvents.Events.instance.AddListener<GameEvents.StartMoveEvent>(onStartMove);
		GameEvents.Events.instance.AddListener<GameEvents.EndMoveEvent>(onEndMove);
		GameEvents.Events.instance.AddListener<GameEvents.MoveReadyEvent>(onMoveReady);
		GameEvents.Events.instance.AddListener<GameEvents.ColorBlindChangedEvent>(onColorBlindChanged);
		GameEvents.Events.instance.AddListener<GameEvents.SelectEvent>(onSelectEvent);
	}
	
	void OnDisable() {
		GameEvents.Events.instance.RemoveListener<GameEvents.StartMoveEvent>(onStartMove);
		GameEvents.Events.instance.RemoveListener<GameEvents.EndMoveEvent>(onEndMove);
		GameEvents.Events.instance.RemoveListener<GameEvents.MoveReadyEvent>(onMoveReady);
		GameEvents.Events.instance.RemoveListener<GameEvents.ColorBlindChangedEvent>(onColorBlindChanged);
		GameEvents.Events.instance.RemoveListener<GameEvents.SelectEvent>(onSelectEvent);
	}

	void setupLines() {
		if(rangeLine) {
			setupLine(rangeLine);
		}
		if(penaltyline) {
			setupLine(penaltyline);
		}
	}
	
	void colorLines() {
		if(rangeLine) {
			colorLine(rangeLine, Utils.GetColorTransparent(GameColors.WeaponRangeOuter, 0.5f));
		}
		if(penaltyline) {
			colorLine(penaltyline, Utils.GetColorTransparent(GameColors.WeaponRangeInner, 0.5f));
		}
	}
	
	void setupLine(LineRenderer line) {
		line.positionCount = numSegments + 1;
		line.enabled = false;
		// Puts the circles on the "Environment Below" sorting layer.
		line.sortingLayerName = "Environment Below";
	}

	void colorLine(LineRenderer line, Color color) {
		line.startColor = color;
		line.endColor = color;
	}
	
	void ShowCircle(LineRenderer line, float radius) {
		line.enabled = true;
		// With 50 segments this step is 2π/50, about 0.1257 radians or 7.2 degrees.
		float deltaTheta =  (float)((2.0 * Mathf.PI) / numSegments);
		float theta = 0;

		for (int i = 0; i < numSegments + 1; i++) {
			float x = radius * Mathf.Cos(theta);
			float y = radius * Mathf.Sin(theta);
			// The points are offsets around the origin with z at zero; onSelectEvent moves this
			// object onto the selector.
			Vector3 pos = new Vector3(x, y);
			line.SetPosition(i, pos);
			theta += deltaTheta;
		}
	}

	void HideCircle(LineRenderer line) {
		line.enabled = false;
	}

	void onColorBlindChanged(GameEvents.ColorBlindChangedEvent e) {
		colorLines();
	}
		
	void onSelectEvent(GameEvents.SelectEvent e) {
		// Circles appear only when a Character selects something that is not a player character;
		// any other selection hides both circles.
		if(e.Selected != null && e.Selector is Character && !e.Selected.IsPlayerCharacter) {
			showingRangeFor = e.Selector as Character;
			transform.position = e.Selector.Position;
			ShowCircle(rangeLine, e.Selector.GetTotalStatValue(PlayerStat.Type.Range));
			// 4.5 is the fixed radius used for the penalty circle.
			if(e.Selector.Weapon.Special == UsableSpecial.ShortRangeAccuracyPenalty) {
				ShowCircle(penaltyline, 4.5f);
			} else {
				HideCircle(penaltyline);
			}
		} else {
			HideCircle(rangeLine);
			HideCircle(penaltyline);
		}
	}
	
	void onStartMove(GameEvents.StartMoveEvent e) {
	}

	void onMoveReady(GameEvents.MoveReadyEvent e) {
		// Only the character whose range is showing clears the circles.
		if(showingRangeFor == e.Character) {
			showingRangeFor = null;
			HideCircle(rangeLine);
			HideCircle(penaltyline);
		}
	}
	
	void onEndMove(GameEvents.EndMoveEvent e) {
		if(showingRangeFor == e.Character) {
			showingRangeFor = null;
			HideCircle(rangeLine);
			HideCircle(penaltyline);
		}
	}

}
