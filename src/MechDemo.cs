/*
 * Scripts a firefight. initialSetup has players and enemies face and take cover toward each other,
 * and lifts the first enemy out of view. battleOnePoint runs a timed exchange in which player 1
 * moves into the open and is hit. battleTwoPoint opens the door, puts the first enemy back at its
 * spawn, and has it attack player 1. Both sequences index the lists directly, so they need at
 * least ten enemies and two players.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class MechDemo : DemoManager {
    [SerializeField] private TrailerCameraPoint battleOnePoint;
    [SerializeField] private TrailerCameraPoint battleTwoPoint;

    [SerializeField] private Animator door;
    /// <summary>
    /// Destination for player 1 in battle.
    /// </summary>
    [SerializeField] private Transform movePoint;

    protected override void onTrailerExecute(GameEvents.TrailerExecuteEvent e) {
        if (e.Element == battleOnePoint) {
            StartCoroutine(battle());
        }
        else if (e.Element == battleTwoPoint) {
            StartCoroutine(mechEntry(e.TransitionLength));
        }
    }

    protected override void initialSetup() {
        
        foreach (Character pc in demoPlayers) 
        {
            GameEvents.Events.instance.Raise(new GameEvents.FaceDirectionEvent
            {
                Character = pc,
                Target = demoEnemies.First()
            });
            GameEvents.Events.instance.Raise(new GameEvents.CoverChangeEvent {
                Character = pc,
                InCover = true,
                Target = demoEnemies.First()
            });
        }

        // mechEntry later moves this enemy back to the first enemy spawn position.
        demoEnemies.First().Object.transform.position += new Vector3(0, 10f, 0); // don't spawn until mech time
        
        foreach (Character enemy in demoEnemies) 
        {
            GameEvents.Events.instance.Raise(new GameEvents.FaceDirectionEvent
            {
                Character = enemy,
                Target = demoPlayers.First()
            });
            GameEvents.Events.instance.Raise(new GameEvents.CoverChangeEvent {
                Character = enemy,
                InCover = true,
                Target = demoPlayers.First()
            });
        }
    }

    /// <summary>
    /// Each step waits 2 s; attacks are started as their own coroutines and are not awaited.
    /// </summary>
    private IEnumerator battle() {
        yield return new WaitForSeconds(2);
        
        // demoEnemies[5], [6] and [9] are used here, which needs at least ten enemies.
        StartCoroutine(attack(0, demoPlayers.Last(), demoEnemies[5], true));
        yield return new WaitForSeconds(2);
        StartCoroutine(attack(0, demoPlayers.First(), demoEnemies[6], true));
        yield return new WaitForSeconds(2);
        
        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent {
            Receiver = demoPlayers[1],
            Message = "Looks like we've got this under control",
            MessageType = GameEvents.ShowMessageEvent.Type.Dialog,
        });
        yield return new WaitForSeconds(2);
        
        // No Speed is set, so the event keeps that field's default.
        GameEvents.Events.instance.Raise(new GameEvents.MoveToLocationEvent {
            Character = demoPlayers[1],
            Location = movePoint.position
        });
        yield return new WaitForSeconds(1.5f);
        
        // Enemy 9 attacks player 1 1.5 s after the move starts, possibly while player 1 is still
        // moving.
        StartCoroutine(attack(0, demoEnemies[9], demoPlayers[1], false));
        
        yield return new WaitForSeconds(1.5f);
        
        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent {
            Receiver = demoPlayers[1],
            Message = "Argh!",
            Color = GameColors.BrightRed,
            MessageType = GameEvents.ShowMessageEvent.Type.Damage,
        });
    }

    private IEnumerator mechEntry(float delay) {
        yield return new WaitForSeconds(delay);
        // The two waits add up to the transition length plus 0.5 s before the door opens.
        yield return new WaitForSeconds(.5f);
        // Sets two Animator bool parameters on the door: "locked" off, then "open" on.
        door.SetBool("locked", false);
        door.SetBool("open", true);
        yield return new WaitForSeconds(2.5f);
        demoEnemies.First().Object.transform.position = enemySpawns.First().transform.position;
        yield return new WaitForSeconds(.5f);
        // IsAiming is not set here, so the event keeps that field's default.
        GameEvents.Events.instance.Raise(new GameEvents.AimEvent {
            Character = demoEnemies.First(),
            Target = demoPlayers[1],
        });
        yield return new WaitForSeconds(1);
        StartCoroutine(attack(0, demoEnemies.First(), demoPlayers[1], true));
        yield return new WaitForSeconds(1.5f);
        // Only living players exclaim, so a player killed by the attack above shows nothing.
        foreach (Character pc in demoPlayers) {
            if (!pc.Dead) {
                GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent {
                    Receiver = pc,
                    Message = "!",
                    Color = GameColors.BrightRed,
                    MessageType = GameEvents.ShowMessageEvent.Type.Damage,
                });
            }
        }
        yield return new WaitForSeconds(2);
        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent {
            Receiver = demoPlayers.First(),
            Message = "What the hell is that thing?",
            MessageType = GameEvents.ShowMessageEvent.Type.Dialog,
        });
        yield return new WaitForSeconds(2);
        // The last line goes to the last player, which is the same character as demoPlayers[1]
        // when there are exactly two players.
        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent {
            Receiver = demoPlayers.Last(),
            Message = "We need backup!",
            MessageType = GameEvents.ShowMessageEvent.Type.Dialog,
        });
    }
}
