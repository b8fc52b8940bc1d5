/*
 * Plays scripted dialog. Characters are registered per team by event, and a show event starts a
 * coroutine that steps through the cutscene's lines in order, pausing while a cinematic runs or
 * the main menu is open. For each line it moves the camera, turns or aims characters, shows the
 * localized text, plays a clip, raises an animate value, then waits. Lines name characters through
 * getTeam, which falls back to arena enemies or the game team, and getCharacter, which picks one
 * member from that team.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using GameEvents;

public class CutsceneManager : MonoBehaviour {
    /// <summary>
    /// Set for the span between the start and end events, and cleared whenever the manager is
    /// disabled.
    /// </summary>
    public static bool IsRunning;

    [SerializeField]
    private bool debug;

    private static CutsceneManager instance;
    private Cutscene cutscene;
    private List<Character> players;
    private List<Character> bosses;
    private List<Character> enemies;
    private List<Character> npcs;

    private bool isBossVisible {
        get {  return bosses != null && bosses.Count > 0 && bosses.First().IsVisible; }
    }

    private void Awake() {
        // The first manager to wake becomes the instance; any other destroys its object and
        // returns early.
        if (instance == null) {
            instance = this;
        } else if (instance != this) {
            Destroy(gameObject);
            return;
        }

        // With this off, lines show their text and wait their reading time.
        debug = false;
    }

    private void OnEnable() {
        Events.instance.AddListener<RegisterCutsceneCharactersEvent>(onRegisterCutsceneCharacters);
        Events.instance.AddListener<ShowCutsceneEvent>(onShowCutscene);
    }

    private void OnDisable() {
        IsRunning = false;
        Events.instance.RemoveListener<RegisterCutsceneCharactersEvent>(onRegisterCutsceneCharacters);
        Events.instance.RemoveListener<ShowCutsceneEvent>(onShowCutscene);
    }

    private void onRegisterCutsceneCharacters(RegisterCutsceneCharactersEvent e) {
        // Null or empty lists are ignored, so they never clear a team registered earlier.
        if (e.Characters == null || e.Characters.Count == 0)
            return;

        // Player and enemy lists accumulate: the first list is stored by reference and later ones
        // are appended to it. Boss and NPC lists replace the previous one.
        switch (e.Team) {
            case Cutscene.Team.Player:
                if (players == null) {
                    players = e.Characters;
                } else {
                    players.AddRange(e.Characters);
                }
                break;
            case Cutscene.Team.Enemy:
                if (enemies == null) {
                    enemies = e.Characters;
                } else {
                    enemies.AddRange(e.Characters);
                }
                break;
            case Cutscene.Team.Boss:
                bosses = e.Characters;
                break;
            case Cutscene.Team.NPC:
                npcs = e.Characters;
                break;
        }
    }

    private void onShowCutscene(ShowCutsceneEvent e) {
        // A show event for the cutscene already held is ignored, so raising the same ID again does
        // not restart it.
        if (cutscene == null || cutscene.ID != e.Cutscene.ID) {
            cutscene = e.Cutscene;

            Debug.LogFormat("showCutscene {0}", e.Cutscene.ID);

            StartCoroutine(showCutscene());
        }
    }

    private bool isPaused {
        get { return CinematicManager.IsRunning || MainMenu.IsOpen; }
    }

    private IEnumerator showCutscene() {
        if (cutscene != null) {
            // Waits one second, then until no cinematic runs and the menu is closed, before
            // raising the start event.
            yield return new WaitForSeconds(1f);

            while (isPaused) {
                yield return null;
            }

            Events.instance.Raise(new CinematicDialogStartEvent());

            IsRunning = true;
            int lineCount = 0;

            foreach (Cutscene.Line line in cutscene.Lines) {
                // Pause is checked again before each line, so opening the menu holds the dialog
                // between lines, not inside a wait.
                while (isPaused) {
                    yield return null;
                }

                // Pan moves the camera to the speaker's current position over PanTime. Follow
                // tracks the speaker's object and is skipped if either the speaker or its object
                // is missing.
                if (line.Camera == CameraFollow.State.Pan) {
                    Events.instance.Raise(new FocusOnEvent() { Location = getPoint(line.Speaker), PanTime = line.PanTime, OverrideManual = true });
                } else if (line.Camera == CameraFollow.State.Follow) {
                    Character followed = getCharacter(line.Speaker);
                    if (followed != null && followed.Object != null) {
                        Events.instance.Raise(new FocusOnEvent() { Target = followed.Object.transform, OverrideManual = true });
                    }
                }

                if (line.Face != null && line.Face.Team != Cutscene.Team.None) {
                    Vector3? target = getPoint(line.Face);
                    if (target != null) {
                        // A speaker with no member stands for its whole team, so every member
                        // turns toward the target. Aiming and messages below follow the same rule.
                        if (line.Speaker.Member != Cutscene.Member.None) {
                            Events.instance.Raise(new FaceDirectionEvent() { Character = getCharacter(line.Speaker), TargetLocation = (Vector3)target });
                        } else {
                            foreach (Character c in getTeam(line.Speaker)) {
                                Events.instance.Raise(new FaceDirectionEvent() { Character = c, TargetLocation = (Vector3)target });
                            }
                        }
                    }
                }

                if (line.Aim != null && line.Aim.Team != Cutscene.Team.None) {
                    Vector3? target = getPoint(line.Aim);
                    if (target != null) {
                        if (line.Speaker.Member != Cutscene.Member.None) {
                            Events.instance.Raise(new AimEvent() { Character = getCharacter(line.Speaker), TargetLocation = (Vector3)target, IsAiming = true });
                        } else {
                            foreach (Character c in getTeam(line.Speaker)) {
                                Events.instance.Raise(new AimEvent() { Character = c, TargetLocation = (Vector3)target, IsAiming = true });
                            }
                        }
                    }
                }

                // Text is looked up by cutscene ID and line index, so ID x at its third line gives
                // cutscene_x_2. lineCount grows for every line, even lines without text.
                string message = LocalizationManager.GetTermTranslation(string.Format("cutscene_{0}_{1}", cutscene.ID, lineCount));
                // Reading time is length times the per-character rate plus one second: 40
                // characters give 40 times 0.075 plus 1, which is 4 s, or 7 s at the Asian-script
                // rate.
                float lineTime = string.IsNullOrEmpty(message) ? 0 : message.Length * timePerCharacter + 1;

                if (!debug && !string.IsNullOrEmpty(message)) {
                    if (line.Speaker.Member != Cutscene.Member.None) {
                        Character c = getCharacter(line.Speaker);
                        if (c != null) {
                            Events.instance.Raise(new ShowMessageEvent() { Receiver = c, Message = message, MessageType = line.Type, Time = lineTime });
                        }
                    } else {
                        foreach (Character c in getTeam(line.Speaker)) {
                            Events.instance.Raise(new ShowMessageEvent() { Receiver = c, Message = message, MessageType = line.Type, Time = lineTime });
                        }
                    }
                }

                if (line.Clip != default)
                    SoundManager.PlayClip(line.Clip);

                if (!string.IsNullOrEmpty(line.Animate))
                    runAnimation(line.Animate);

                // Lines without text wait their own Delay. Lines with text wait the reading time,
                // or do not wait at all when debug is set.
                if (string.IsNullOrEmpty(message)) {
                    yield return new WaitForSeconds(line.Delay);
                }

                else if (!debug) {
                    yield return new WaitForSeconds(lineTime);
                }

                lineCount++;
            }

            Events.instance.Raise(new CinematicDialogEndEvent());
            IsRunning = false;
        } else {
            // A null cutscene logs an error and raises neither the start nor the end event.
            Debug.LogError("no dialog found for cinematic level");
        }
    }

    private float timePerCharacter {
        get {
            // Asian-script text gets twice the time per character.
            return Language.IsAsianCharacter ? 0.15f : 0.075f;
        }
    }

    /// <summary>
    /// Returns null when no character resolves, which makes the face and aim steps skip the line.
    /// </summary>
    protected Vector3? getPoint(Cutscene.Line.Character character) {
        Character c = getCharacter(character);

        if (c != null) {
            return c.Position;
        }

        return null;
    }

    protected IEnumerable<Character> getTeam(Cutscene.Line.Character character) {
        // Enemy and boss lines prefer registered characters and fall back to the arena's enemies,
        // filtered to bosses for the boss team. NPCs have no fallback. An empty array is returned
        // when nothing is found.
        if (character.Team == Cutscene.Team.Enemy) {
            if (enemies != null && enemies.Count > 0) {
                return enemies;
            } else if (ArenaManager.Enemies.Count > 0) {
                return ArenaManager.Enemies;
            } else {
                return new Character[0];
            }
        } else if (character.Team == Cutscene.Team.Boss) {
            if (bosses != null && bosses.Count > 0) {
                return bosses;
            } else if (ArenaManager.Enemies.Count > 0) {
                return ArenaManager.Enemies.Where((e) => { return e.IsBoss; });
            } else {
                return new Character[0];
            }
        } else if (character.Team == Cutscene.Team.NPC) {
            if (npcs != null && npcs.Count > 0) {
                return npcs;
            } else {
                return new Character[0];
            }
        } else {
            // Any other team, players included, uses living game-team members that have a scene
            // object, falling back to the registered players.
            if (GameState.Team != null && GameState.Team.Where((c) => { return !c.Dead && c.Object != null; }).Count() > 0) {
                return GameState.Team.Where((c) => { return !c.Dead && c.Object != null; });
            } else if (players != null && players.Where((c) => { return !c.Dead; }).Count() > 0) {
                return players.Where((c) => { return !c.Dead && c.Object != null; });
            } else {
                return new Character[0];
            }
        }
    }

    protected Character getCharacter(Cutscene.Line.Character character) {
        // When a boss is visible, First is the team member nearest the first boss by squared
        // distance. Without a visible boss, First is the first entry. Any other member is the last
        // entry, and an empty team gives null.
        if (isBossVisible) {
            Character boss = bosses.First();

            if (character.Member == Cutscene.Member.First) {
                return getTeam(character).OrderBy((o) => ((boss.Position - o.Position).sqrMagnitude)).FirstOrDefault();
            }

            return getTeam(character).LastOrDefault();
        } else {
            if (character.Member == Cutscene.Member.First) {
                return getTeam(character).FirstOrDefault();
            }

            return getTeam(character).LastOrDefault();
        }
    }

    /// <summary>
    /// By default the line's animate value is broadcast as an event; subclasses may override this.
    /// </summary>
    protected virtual void runAnimation(string value) {
        Events.instance.Raise(new CutsceneAnimateEvent { Value = value });
    }
}
