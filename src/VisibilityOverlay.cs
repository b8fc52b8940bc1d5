/*
 * Draws a circle around a character with a LineRenderer, sized by its visible or audible range
 * depending on the line type. Update calls showLine each frame, which returns early unless the
 * computed visibility or alert level changed since its last pass. It then shows or hides the
 * line's object and, when the object is active, resets the point count, color and circle points.
 * SetCharacter must be called before the first Update, since the visibility check reads the
 * character.
 */
using System;
using UnityEngine;

public class VisibilityOverlay : MonoBehaviour {
    /// <summary>
    /// The line gets one more point than this, so the circle closes on itself.
    /// </summary>
    const int numSegments = 50;
    [SerializeField]
    LineRenderer line;
    Character character;
    [SerializeField]
    LineType lineType;
    public enum LineType { Visible, Audible }

    bool isVisible {
        get {
            if (character.Dead) {
                return false;
            }
            // Visible lines show in debug mode, or while the character is visible and not in
            // battle; audible lines show only in debug mode.
            return lineType == LineType.Visible ? GameManager.DebugMode || (character.IsVisible && !BattleManager.IsInBattle(character)) : GameManager.DebugMode;
        }
    }

    float radius {
        get {
            return lineType == LineType.Visible ? character.VisibleRange : character.AudibleRange;
        }
    }
    bool? lastVisibility;
    AlertLevel lastAlert;

    void OnEnable() {
        GameEvents.Events.instance.AddListener<GameEvents.ColorBlindChangedEvent>(onColorBlindChanged);
        GameEvents.Events.instance.AddListener<GameEvents.AlertLevelChangedEvent>(onAlertLevelChanged);
    }

    void OnDisable() {
        GameEvents.Events.instance.RemoveListener<GameEvents.ColorBlindChangedEvent>(onColorBlindChanged);
        GameEvents.Events.instance.RemoveListener<GameEvents.AlertLevelChangedEvent>(onAlertLevelChanged);
    }

    // Keep up to date with characters
    void Update() {
        showLine();
    }

    void onColorBlindChanged(GameEvents.ColorBlindChangedEvent e) {
        colorLine();
    }

    void onAlertLevelChanged(GameEvents.AlertLevelChangedEvent e) {
        showLine();
    }

    void setupLine() {
        if (line) {
            line.positionCount = numSegments + 1;
            line.enabled = false;
            line.sortingLayerName = "Environment Below";
        }
    }

    void colorLine() {
        if (line) {
            var col = getLineColor();
            line.startColor = col;
            line.endColor = col;
        }
    }

    void showCircle() {
        if (line) {
            line.enabled = true;
            // Each step is 2π/50, about 0.126 radians; at i = 50 theta reaches 2π, so the last
            // point matches the first.
            float deltaTheta = (2f * Mathf.PI) / (float)numSegments;
            float theta = 0f;

            for (int i = 0; i < numSegments + 1; i++) {
                float x = radius * Mathf.Cos(theta);
                float y = radius * Mathf.Sin(theta);
                Vector3 pos = new Vector3(x, y, 0);
                line.SetPosition(i, pos);
                theta = deltaTheta * (float)(i + 1);
            }
        }
    }

    public void SetCharacter(Character character) {
        this.character = character;
    }

    void showLine() {
        // lastVisibility starts null, so the first call always goes on to draw.
        if (lastVisibility == isVisible && AlertLevelManager.currentLevel == lastAlert) {
            return;
        }

        // A dead character's line is hidden.
        if (character.Dead) {
            if (line && line.gameObject.activeSelf) {
                line.gameObject.SetActive(false);
            }
        }
        else {
            if (line && line.gameObject.activeSelf != isVisible) {
                line.gameObject.SetActive(isVisible);
            }
        }

        // Setup, color and points are applied only while the line's object is active.
        if (line && line.gameObject.activeSelf && character != null) {
            setupLine();
            colorLine();
            showCircle();
        }

        lastVisibility = isVisible;
        lastAlert = AlertLevelManager.currentLevel;
    }

    /// <summary>
    /// Both colors use half alpha.
    /// </summary>
    Color getLineColor() {
        if (lineType == LineType.Audible) {
            return Utils.GetColorTransparent(GameColors.AudibleRange, .5f);
        }
        return Utils.GetColorTransparent(GameColors.EnemyNotActivated, .5f);
    }
}
