/*
 * Scripted trailer scene in which three camera points each start a timed coroutine: an opening
 * line, an enemy reply, or an exchange of attacks. initialSetup turns every player toward the
 * first enemy and every enemy toward the first player, and puts each of them in cover against that
 * target. The attack sequence indexes the lists directly, so the scene needs at least three
 * players and three enemies.
 */
using System.Collections;
using UnityEngine;
using System.Linq;

public class SubDemo : DemoManager
{
    [SerializeField]
    private TrailerCameraPoint convoOpeningPoint;
    [SerializeField]
    private TrailerCameraPoint convoReplyPoint;
    [SerializeField]
    private TrailerCameraPoint battleOnePoint;

    /// <summary>
    /// The event element is matched by reference against the three serialized points; any other
    /// element is ignored, and the transition length is passed on as a delay.
    /// </summary>
    protected override void onTrailerExecute(GameEvents.TrailerExecuteEvent e)
    {
        if (e.Element == convoOpeningPoint)
        {
            StartCoroutine(convoOpening(e.TransitionLength));
        }
        else if (e.Element == convoReplyPoint)
        {
            StartCoroutine(convoReply(e.TransitionLength));
        }
        else if (e.Element == battleOnePoint)
        {
            StartCoroutine(attackDemo(e.TransitionLength));
        }
    }

    protected override void initialSetup()
    {
        foreach (var player in demoPlayers)
        {
            GameEvents.Events.instance.Raise(new GameEvents.FaceDirectionEvent() { Character = player, Target = demoEnemies.First() });
            GameEvents.Events.instance.Raise(new GameEvents.CoverChangeEvent() { Character = player, InCover = true, Target = demoEnemies.First() });
        }
        foreach (var enemy in demoEnemies)
        {
            GameEvents.Events.instance.Raise(new GameEvents.FaceDirectionEvent() { Character = enemy, Target = demoPlayers.First() });
            GameEvents.Events.instance.Raise(new GameEvents.CoverChangeEvent() { Character = enemy, InCover = true, Target = demoPlayers.First() });
        }
    }

    /// <summary>
    /// The line appears one second after the camera transition ends.
    /// </summary>
    private IEnumerator convoOpening(float delay)
    {
        yield return new WaitForSeconds(delay + 1.0f);
        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent()
        {
            Receiver = demoPlayers.First(),
            Message = "Did you need some help?",
            MessageType = GameEvents.ShowMessageEvent.Type.Dialog
        });
    }
    /// <summary>
    /// The enemy's three lines and the player's answer are spaced two seconds apart from the end of
    /// the transition, e.g. with a 1.5 second transition they appear at 1.5, 3.5, 5.5 and 7.5
    /// seconds.
    /// </summary>
    private IEnumerator convoReply(float delay)
    {
        yield return new WaitForSeconds(delay);

        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent()
        {
            Receiver = demoEnemies.First(),
            Message = "Yeah sure do...",
            MessageType = GameEvents.ShowMessageEvent.Type.Dialog
        });

        yield return new WaitForSeconds(2.0f);

        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent()
        {
            Receiver = demoEnemies.First(),
            Message = "Hand over your stuff",
            MessageType = GameEvents.ShowMessageEvent.Type.Dialog
        });

        yield return new WaitForSeconds(2.0f);

        // The only line in this scene with a color override.
        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent()
        {
            Receiver = demoEnemies.First(),
            Message = "OR DIE!",
            Color = GameColors.BrightRed,
            MessageType = GameEvents.ShowMessageEvent.Type.Dialog
        });

        yield return new WaitForSeconds(2.0f);

        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent()
        {
            Receiver = demoPlayers.First(),
            Message = "I don't think so",
            MessageType = GameEvents.ShowMessageEvent.Type.Dialog
        });
    }

    /// <summary>
    /// Timing counts from when the coroutine starts: enemy 0 attacks player 0 at 1 s, the player's
    /// line comes at 3 s, and players 1 and 2 attack enemies 1 and 2 at 5 s and 7 s.
    /// </summary>
    private IEnumerator attackDemo(float delay)
    {
        yield return new WaitForSeconds(1.0f);
        // Each attack runs as its own coroutine, so this sequence keeps its timing while the
        // attack plays; the trailing false is passed only here, and the later calls use the
        // default.
        StartCoroutine(attack(0, demoEnemies[0], demoPlayers[0], false));

        yield return new WaitForSeconds(2.0f);

        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent()
        {
            Receiver = demoPlayers.First(),
            Message = "I guess we're doing this",
            MessageType = GameEvents.ShowMessageEvent.Type.Dialog
        });
        yield return new WaitForSeconds(2.0f);


        StartCoroutine(attack(0, demoPlayers[1], demoEnemies[1]));
        yield return new WaitForSeconds(2.0f);

        StartCoroutine(attack(0, demoPlayers[2], demoEnemies[2]));
    }
}
