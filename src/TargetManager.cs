/*
 * Tracks which enemy the current player character is aiming at and prompts automatic actions
 * during its turn. A static target dictionary is filled from ArenaManager.FindBestTargets on first
 * read, and resetTargets discards it so the next read recomputes it. Move and cinematic events
 * reset the cache and start autoSelection. Next and previous events step currentIndex through the
 * dictionary's keys and raise SelectEvent, and onSelect sets the index back to whatever was
 * selected. moveInProgress is true between MoveTo and MoveCompleted and holds back the target
 * display while the character moves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TargetManager : MonoBehaviour
{
    /// <summary>
    /// Static cache shared by all instances. Null means not computed, and the Targets getter
    /// refills it on the next read.
    /// </summary>
    private static Dictionary<Character, HitChance> _targets;
    /// <summary>
    /// Position of the shown target within the keys of Targets. Null means no target has been
    /// stepped to yet; incrementTargets treats that as the start and decrementTargets as the end.
    /// </summary>
    private int? currentIndex;
    private Character selected;
    private bool moveInProgress = false;
    /// <summary>
    /// Lets only one autoSelection run at a time. It is cleared inside the paused action, not when
    /// the coroutine ends.
    /// </summary>
    private bool isAutoSelectionRunning = false;

    public static Dictionary<Character, HitChance> Targets
    {
        get
        {
            // After resetTargets sets null, the first reader pays for FindBestTargets and later
            // readers share that dictionary until the next reset.
            if (_targets == null)
            {
                _targets = ArenaManager.FindBestTargets();
            }

            return _targets;
        }
        set { _targets = value; }
    }

    /// <summary>
    /// Enumerating Keys reads Targets, so this also triggers the recompute when the cache is empty.
    /// </summary>
    private IEnumerable<Character> targetCharacters => Targets.Keys;
    private Character character => ArenaManager.CurrentPlayer;

    void Awake()
    {

    }

    void OnEnable()
    {
        // Every listener added here has a matching RemoveListener in OnDisable; keep the two lists
        // in step when adding events.
        GameEvents.Events.instance.AddListener<GameEvents.StartMoveEvent>(onStartMove);
        GameEvents.Events.instance.AddListener<GameEvents.ShowNextTargetEvent>(onShowNextTarget);
        GameEvents.Events.instance.AddListener<GameEvents.ShowPreviousTargetEvent>(onShowPreviousTarget);
        GameEvents.Events.instance.AddListener<GameEvents.MoveReadyEvent>(onMoveReady);
        GameEvents.Events.instance.AddListener<GameEvents.SelectEvent>(onSelect);
        GameEvents.Events.instance.AddListener<GameEvents.EndTurnEvent>(onEndTurn);
        GameEvents.Events.instance.AddListener<GameEvents.EndMoveEvent>(onEndMove);
        GameEvents.Events.instance.AddListener<GameEvents.TacticalCompletedEvent>(onTacticalCompleted);
        GameEvents.Events.instance.AddListener<GameEvents.JoinBattleEvent>(onJoinBattle);
        GameEvents.Events.instance.AddListener<GameEvents.EnemyVisibleEvent>(onEnemyVisible);
        GameEvents.Events.instance.AddListener<GameEvents.MoveToEvent>(onMoveTo);
        GameEvents.Events.instance.AddListener<GameEvents.MoveCompletedEvent>(onMoveCompleted);
        GameEvents.Events.instance.AddListener<GameEvents.CinematicEndEvent>(onCinematicEnd);
        GameEvents.Events.instance.AddListener<GameEvents.UpdateTargetsEvent>(onUpdateTargets);
    }

    void OnDisable()
    {
        GameEvents.Events.instance.RemoveListener<GameEvents.StartMoveEvent>(onStartMove);
        GameEvents.Events.instance.RemoveListener<GameEvents.ShowNextTargetEvent>(onShowNextTarget);
        GameEvents.Events.instance.RemoveListener<GameEvents.ShowPreviousTargetEvent>(onShowPreviousTarget);
        GameEvents.Events.instance.RemoveListener<GameEvents.MoveReadyEvent>(onMoveReady);
        GameEvents.Events.instance.RemoveListener<GameEvents.SelectEvent>(onSelect);
        GameEvents.Events.instance.RemoveListener<GameEvents.EndTurnEvent>(onEndTurn);
        GameEvents.Events.instance.RemoveListener<GameEvents.EndMoveEvent>(onEndMove);
        GameEvents.Events.instance.RemoveListener<GameEvents.TacticalCompletedEvent>(onTacticalCompleted);
        GameEvents.Events.instance.RemoveListener<GameEvents.JoinBattleEvent>(onJoinBattle);
        GameEvents.Events.instance.RemoveListener<GameEvents.EnemyVisibleEvent>(onEnemyVisible);
        GameEvents.Events.instance.RemoveListener<GameEvents.MoveToEvent>(onMoveTo);
        GameEvents.Events.instance.RemoveListener<GameEvents.MoveCompletedEvent>(onMoveCompleted);
        GameEvents.Events.instance.RemoveListener<GameEvents.CinematicEndEvent>(onCinematicEnd);
        GameEvents.Events.instance.RemoveListener<GameEvents.UpdateTargetsEvent>(onUpdateTargets);

        // Because _targets is static it outlives this component; clearing it here makes the next
        // enabled instance recompute instead of reusing an old set.
        resetTargets();
    }

    void Start()
    {

    }

    private void onUpdateTargets(GameEvents.UpdateTargetsEvent e)
    {
        resetTargets();
        StartCoroutine(autoSelection());
    }

    private void onCinematicEnd(GameEvents.CinematicEndEvent e)
    {
        resetTargets();
        StartCoroutine(autoSelection());
    }

    private void onMoveTo(GameEvents.MoveToEvent e)
    {
        // Checked by updateTargets so the target display is not raised while the character is
        // still moving.
        moveInProgress = true;
    }

    private void onMoveCompleted(GameEvents.MoveCompletedEvent e)
    {
        moveInProgress = false;
    }

    private void onStartMove(GameEvents.StartMoveEvent e)
    {
        resetTargets();
        StartCoroutine(autoSelection());
    }

    private void onMoveReady(GameEvents.MoveReadyEvent e)
    {
        clearTargets();
    }

    private void onJoinBattle(GameEvents.JoinBattleEvent e)
    {
        updateTargets();
    }

    private void onEnemyVisible(GameEvents.EnemyVisibleEvent e)
    {
        updateTargets();
    }

    private void onEndMove(GameEvents.EndMoveEvent e)
    {
        // updateTargets may raise the display first, then the toggle event lets listeners refresh
        // area-attack state, and the final reset drops any targets cached by reads in between.
        updateTargets();
        // update toggle button on end move
        GameEvents.Events.instance.Raise(new GameEvents.ToggleAreaAttackEvent
        {
            Character = character
        });
        resetTargets();
    }

    private void onEndTurn(GameEvents.EndTurnEvent e)
    {
        // update toggle button on end turn
        GameEvents.Events.instance.Raise(new GameEvents.ToggleAreaAttackEvent
        {
            Character = character
        });
    }

    private void onTacticalCompleted(GameEvents.TacticalCompletedEvent e)
    {
        // update toggle button on tactical completion
        GameEvents.Events.instance.Raise(new GameEvents.ToggleAreaAttackEvent
        {
            Character = character
        });
    }

    private void onSelect(GameEvents.SelectEvent e)
    {
        if (e.Selected is Character) selected = e.Selected as Character;

        // set current target to selected after making pathing and facing calcs
        if (BattleManager.InBattle && BattleManager.IsTurn(character) && e.Selected != null)
        {
            // Keeping currentIndex in step with the clicked character lets next and previous
            // cycling continue from it instead of from the last stepped index.
            if (e.Selected is Character) setToTargetIndex(e.Selected as Character);
            // Facing is requested for any non-null selection, character or not, but only during
            // the current character's battle turn.
            GameEvents.Events.instance.Raise(new GameEvents.FaceDirectionEvent
            {
                Character = character,
                Target = e.Selected
            });
        }
    }

    private void onShowPreviousTarget(GameEvents.ShowPreviousTargetEvent e)
    {
        // required to prevent crash in editor
        if (targetCharacters.Count() > 0)
        {
            // Step first, then select the new index; the SelectEvent comes back through onSelect,
            // which sets currentIndex to the same value.
            decrementTargets();
            GameEvents.Events.instance.Raise(new GameEvents.SelectEvent
            {
                Selected = targetCharacters.ElementAt(currentIndex.Value)
            });
        }
    }

    private void onShowNextTarget(GameEvents.ShowNextTargetEvent e)
    {
        // required to prevent crash in editor
        if (targetCharacters.Count() > 0)
        {
            // Same step-then-select order as the previous-target handler, moving forward instead.
            incrementTargets();
            GameEvents.Events.instance.Raise(new GameEvents.SelectEvent
            {
                Selected = targetCharacters.ElementAt(currentIndex.Value)
            });
        }
    }

    private void showGrid()
    {
        GameEvents.Events.instance.Raise(new GameEvents.ShowGridEvent
        {
            Character = character
        });
    }

    private void clearGrid()
    {
        GameEvents.Events.instance.Raise(new GameEvents.HideGridEvent());
    }

    private void clearTargets()
    {
        resetTargets();
        // Raised with no data after the cache is cleared, so any listener that reads Targets
        // causes a fresh FindBestTargets call.
        GameEvents.Events.instance.Raise(new GameEvents.DisplayTargetsEvent());
    }

    private void updateTargets()
    {
        resetTargets();
        // The cache is reset either way, but display is only requested when no move is running and
        // BattleManager reports the "Player" side's turn.
        if ((!moveInProgress) && BattleManager.IsAllyTurn("Player"))
        {
            GameEvents.Events.instance.Raise(new GameEvents.DisplayTargetsEvent());
        }
    }

    private void resetTargets()
    {
        Targets = null;
        currentIndex = null;
    }

    private void incrementTargets()
    {
        // null + 1 is null, so the ?? gives 0 and the first step lands on index 0. With 3 targets,
        // index 2 becomes 3 and wraps to 0.
        currentIndex = currentIndex + 1 ?? 0;
        // wrap back around to beginning
        if (targetCharacters != null && currentIndex >= targetCharacters.Count())
            currentIndex = 0;
    }

    private void decrementTargets()
    {
        // null - 1 is null, so the first backward step lands on the last key. With 3 targets,
        // index 0 becomes -1 and wraps to 2.
        currentIndex = currentIndex - 1 ?? targetCharacters.Count() - 1;
        // wrap back around to the end
        if (targetCharacters != null && currentIndex < 0)
            currentIndex = targetCharacters.Count() - 1;
    }

    private void setToTargetIndex(Character target)
    {
        // Linear search through the same key order used for cycling. If target is not among the
        // keys, currentIndex is left unchanged.
        int index = 0;
        foreach (Character t in targetCharacters)
        {
            if (t == target)
            {
                currentIndex = index;
                return;
            }
            index++;
        }
    }

    // autoselect a character to shoot if available
    private IEnumerator autoSelection()
    {
        // Exits for overlapping runs, no current player, or a current player not tagged "Player",
        // so automatic prompts only happen for that side.
        if (isAutoSelectionRunning || character == null || !character.CompareTag("Player")) yield break;
        isAutoSelectionRunning = true;

        // this delay is necessary wait for these values to get set when this runs too soon after drawing a path
        // character movesLeft
        // fog of war around the moving character
        yield return new WaitForSeconds(0.1f);

        // Refreshes the cache and display before handing the decision to PauseActionEvent, whose
        // Action performs the checks below.
        updateTargets();
        GameEvents.Events.instance.Raise(new GameEvents.PauseActionEvent
        {

            Action = () =>
            {
                // Turn and moves are checked when the action runs. The branches after this are in
                // priority order and only the first match fires: burning beats an empty reloadable
                // weapon, which beats shooting, which beats the camera focus.
                if (!BattleManager.IsTurn(character) || character.MovesLeft == 0)
                {
                    isAutoSelectionRunning = false;
                    return;
                }

                // put out fire if on fire
                if (character.HasStatusEffect(CharacterStatus.Effect.Burning))
                {
                    GameEvents.Events.instance.Raise(new GameEvents.ShowInteractionEvent
                    {
                        Interaction = Interaction.PutOut
                    });

                    GameEvents.Events.instance.Raise(new GameEvents.FocusOnEvent
                    {
                        Location = character.Position
                    });
                }
                // reload if it makes sense
                else if (character.Weapon.AmmoLeft == 0 && character.CanReload)
                {
                    GameEvents.Events.instance.Raise(new GameEvents.ShowInteractionEvent
                    {
                        Interaction = Interaction.Reload
                    });

                    GameEvents.Events.instance.Raise(new GameEvents.FocusOnEvent
                    {
                        Location = character.Position
                    });
                }
                // shoot shot if it makes sense
                else if (character.CanFire() && Targets != null && Targets.Count > 0 && Targets.First().Value.ChanceToHit > 65 && character.HasMoved)
                {
                    // Takes the first entry in the dictionary's enumeration order. A ChanceToHit
                    // of 70 qualifies and 65 does not, and the character must already have moved
                    // this turn.
                    GameEvents.Events.instance.Raise(new GameEvents.SelectEvent
                    {
                        Selected = Targets.First().Key
                    });
                }
                // move away from square center to see who is around
                // centerPosition is weird for many of the maps
                else if (character.MovesLeft > 1 && !character.IsFollowing)
                {
                    // Needs more than one move left and the character not following; its only
                    // effect is a camera focus on the character.
                    GameEvents.Events.instance.Raise(new GameEvents.FocusOnEvent
                    {
                        Location = character.Position
                    });
                }

                // Reached after every branch, including when none matched, so the next
                // autoSelection can start.
                isAutoSelectionRunning = false;
            }
        });
    }
}
