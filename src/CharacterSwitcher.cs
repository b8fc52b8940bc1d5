/*
 * Lets controller shoulder buttons cycle the shown character through GameState.Team by raising
 * ShowCharacterEvent. It follows the current character from that same event, including the events
 * it raises itself. Switching is blocked while an encounter is shown, or when neither the panel
 * rule nor alwaysSwitch allows it. SetCharacters can also move the two button glyphs beside the
 * grid one frame later.
 */
using System.Collections;
using System.Linq;
using GameEvents;
using UnityEngine;
using UnityEngine.UI;

public class CharacterSwitcher : MonoBehaviour {
    [SerializeField]
    GameAction actionPrevious;
    [SerializeField]
    GameAction actionNext;
    [SerializeField]
    ShowJoystickGlyph glyphPrevious;
    [SerializeField]
    ShowJoystickGlyph glyphNext;
    [SerializeField]
    bool alwaysSwitch;
    [SerializeField]
    bool repositionGlyphs;
    [SerializeField]
    Transform parent;

    GridLayoutGroup grid;

    Character character;
    UIPanel panel;

    bool isEncounterShowing;

    Character nextCharacter {
        get {
            // Wraps at the end: in a team of 3, the character at index 2 leads to index 0. A
            // character not in the team gives IndexOf -1, which becomes index 0. An empty team
            // makes First() throw.
            if (character != null) {
                int i = GameState.Team.IndexOf(character);
                i++;
                if (i >= GameState.Team.Count) {
                    i = 0;
                }
                return GameState.Team[i];
            }
            return GameState.Team.First();
        }
    }

    Character prevCharacter {
        get {
            if (character != null) {
                int i = GameState.Team.IndexOf(character);
                i--;
                // A character not in the team gives -1, which becomes -2 and then the last index.
                if (i < 0) {
                    i = GameState.Team.Count - 1;
                }
                return GameState.Team[i];
            }
            return GameState.Team.First();
        }
    }

    void Awake() {
        if (parent) {
            grid = parent.GetComponent<GridLayoutGroup>();
        }
    }

    void OnEnable() {
        Events.instance.AddListener<ShowCharacterEvent>(onShowCharacter);

        Events.instance.AddListener<ShowEncounterEvent>(onShowEncounter);
        Events.instance.AddListener<HideEncounterEvent>(onHideEncounter);
    }

    void OnDisable() {
        Events.instance.RemoveListener<ShowCharacterEvent>(onShowCharacter);

        Events.instance.RemoveListener<ShowEncounterEvent>(onShowEncounter);
        Events.instance.RemoveListener<HideEncounterEvent>(onHideEncounter);
    }

    void Start() {
        panel = GetComponentInParent<UIPanel>();

        // Default action names fill in when none were assigned, and the glyphs get the same
        // actions so the shown glyphs match the buttons Update reads.
        if (!actionNext.HasValue) {
            actionNext = new GameAction {
                Name = "UIShoulderNext"
            };
        }
        if (!actionPrevious.HasValue) {
            actionPrevious = new GameAction {
                Name = "UIShoulderPrevious"
            };
        }

        if (glyphPrevious) {
            glyphPrevious.Action = actionPrevious;
        }
        if (glyphNext) {
            glyphNext.Action = actionNext;
        }
    }

    void Update() {
        if (canSwitch) {
            // Previous is checked first, so if both buttons go down in the same frame only
            // previous takes effect.
            if (InputConsolidated.IsButtonDown(actionPrevious.Name, InputConsolidated.InputLayer.Modal, false)) {
                Events.instance.Raise(new ShowCharacterEvent() {
                    Character = prevCharacter
                });
            }
            else if (InputConsolidated.IsButtonDown(actionNext.Name, InputConsolidated.InputLayer.Modal, false)) {
                Events.instance.Raise(new ShowCharacterEvent() {
                    Character = nextCharacter
                });
            }
        }
    }

    bool canSwitch {
        get {
            // Switching needs both an active controller and no open encounter. The panel
            // relationship then allows it, or alwaysSwitch does when the main menu is closed.
            if (InputConsolidated.IsControllerInUse && !isEncounterShowing) {
                if (InputConsolidated.IsCurrentPanelDescendantOf(transform) || InputConsolidated.IsChildOfCurrentPanel(transform)) {
                    return true;
                }
                else if (alwaysSwitch && !MainMenu.IsOpen) {
                    return true;
                }
            }
            return false;
        }
    }

    public void SetCharacters(System.Collections.Generic.List<Character> characters) {
        if (repositionGlyphs) {
            StartCoroutine(positionGlyphs());
        }
    }

    IEnumerator positionGlyphs() {
        // Waits one frame before parent.childCount is read.
        yield return null;

        positionGlyph(glyphPrevious.GetComponent<RectTransform>(), true);
        positionGlyph(glyphNext.GetComponent<RectTransform>(), false);
    }

    void positionGlyph(RectTransform glyph, bool isLeft) {
        if (glyph && grid && parent) {
            // Half the grid width plus a 30-unit margin. For example, 4 cells of width 100 with
            // spacing 10 give (400 + 30) / 2 + 30 = 245, and the left glyph sits at -245.
            float x = 30 + (parent.childCount * grid.cellSize.x + (parent.childCount - 1) * grid.spacing.x) / 2;
            if (isLeft) {
                x *= -1;
            }
            glyph.anchoredPosition = new Vector2(x, glyph.anchoredPosition.y);
        }
    }

    void onShowEncounter(ShowEncounterEvent e) {
        isEncounterShowing = true;
    }

    void onHideEncounter(HideEncounterEvent e = null) {
        isEncounterShowing = false;
    }

    void onShowCharacter(ShowCharacterEvent e) {
        character = e.Character;
    }
}
