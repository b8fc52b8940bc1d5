/*
 * Test harness for combat message display. On Start it builds a player character from the assigned
 * asset and registers it with the arena at the spawn point; ShowDemoState then raises batches of
 * ShowMessageEvent for that character through the global event bus. Sorting, Dialog and Damage
 * raise their events at once, while Stunned and Death are coroutines that wait before or between
 * events. Every message targets the character created in Start, so calls made before Start send a
 * null Receiver.
 */
using System;
using System.Collections;
using UnityEngine;

public class MessageDemo : MonoBehaviour
{
    /// <summary>
    /// Character asset the demo character is built from.
    /// </summary>
    [SerializeField]
    private CharacterAsset asset;
    /// <summary>
    /// Prefab handed to the arena when the character is created.
    /// </summary>
    [SerializeField]
    private GameObject prefab;
    /// <summary>
    /// Only this object's world position is used, as the place the character is created.
    /// </summary>
    [SerializeField]
    private GameObject spawnPoint;

    /// <summary>
    /// The single character every demo message and status change targets; set once in Start.
    /// </summary>
    private Character character;

    /// <summary>
    /// Selects the message sequence ShowDemoState plays; each value maps to one method or
    /// coroutine.
    /// </summary>
    public enum State
    {
        Sorting,
        Dialog,
        Damage,
        Stunned,
        Death
    }

    /// <summary>
    /// Starts a demo state of combat messages
    /// </summary>
    /// <param name="state"></param>
    public void ShowDemoState(State state)
    {
        // The first three cases raise all their events before this call returns; Stunned and Death
        // start coroutines, so their events arrive in later frames.
        switch (state)
        {
            case State.Sorting:
                showSortingTestMessages();
                break;
            case State.Dialog:
                showDialogTestMessages();
                break;
            case State.Damage:
                showDamageTestMessages();
                break;
            case State.Stunned:
                StartCoroutine(showStunnedMessages());
                break;
            case State.Death:
                StartCoroutine(showDeathMessages());
                break;
            // Values outside the enum do nothing.
            default:
                break;
        }
    }

    /// <summary>
    /// Create arena characters
    /// </summary>
    void Start()
    {
        // The character is initialized before it is passed to ArenaManager.CreateCharacter, along
        // with the spawn point's world position and the prefab.
        character = CharacterUtils.GetPlayerCharacter(asset);

        character.Initialize();
        ArenaManager.CreateCharacter(character, spawnPoint.transform.position, prefab);
    }

    /// <summary>
    /// Seven events of mixed Dialog, Damage and Alert types are raised back to back in one frame;
    /// the number in each text gives its raise order, so the display order can be compared against
    /// it.
    /// </summary>
    private void showSortingTestMessages()
    {
        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent() { Message = "Dialog 1", Receiver = character, MessageType = GameEvents.ShowMessageEvent.Type.Dialog });
        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent() { Message = "2", Receiver = character, MessageType = GameEvents.ShowMessageEvent.Type.Damage });
        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent() { Message = "Dialog 3", Receiver = character, MessageType = GameEvents.ShowMessageEvent.Type.Dialog });
        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent() { Message = "4", Receiver = character, MessageType = GameEvents.ShowMessageEvent.Type.Damage });
        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent() { Message = "Dialog 5", Receiver = character, MessageType = GameEvents.ShowMessageEvent.Type.Dialog });
        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent() { Message = "Alert 6", Receiver = character, MessageType = GameEvents.ShowMessageEvent.Type.Alert });
        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent() { Message = "7", Receiver = character, MessageType = GameEvents.ShowMessageEvent.Type.Damage });
    }

    /// <summary>
    /// Five Damage messages raised in one frame, with texts 1 to 5 in raise order.
    /// </summary>
    private void showDamageTestMessages()
    {
        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent() { Message = "1", Receiver = character, MessageType = GameEvents.ShowMessageEvent.Type.Damage });
        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent() { Message = "2", Receiver = character, MessageType = GameEvents.ShowMessageEvent.Type.Damage });
        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent() { Message = "3", Receiver = character, MessageType = GameEvents.ShowMessageEvent.Type.Damage });
        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent() { Message = "4", Receiver = character, MessageType = GameEvents.ShowMessageEvent.Type.Damage });
        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent() { Message = "5", Receiver = character, MessageType = GameEvents.ShowMessageEvent.Type.Damage });
    }

    /// <summary>
    /// Five Dialog messages raised in one frame, labelled by raise order.
    /// </summary>
    private void showDialogTestMessages()
    {
        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent() { Message = "Dialog 1", Receiver = character, MessageType = GameEvents.ShowMessageEvent.Type.Dialog });
        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent() { Message = "Dialog 2", Receiver = character, MessageType = GameEvents.ShowMessageEvent.Type.Dialog });
        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent() { Message = "Dialog 3", Receiver = character, MessageType = GameEvents.ShowMessageEvent.Type.Dialog });
        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent() { Message = "Dialog 4", Receiver = character, MessageType = GameEvents.ShowMessageEvent.Type.Dialog });
        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent() { Message = "Dialog 5", Receiver = character, MessageType = GameEvents.ShowMessageEvent.Type.Dialog });
    }

    /// <summary>
    /// Show a stunned status, then follow up with a bunch of messages to confirm they are skipped. Wait ten seconds then remove stun.
    /// </summary>
    /// <returns></returns>
    private IEnumerator showStunnedMessages()
    {
        // The stun goes out as an event, and a one-second wait separates it from the burst of
        // messages that follows.
        GameEvents.Events.instance.Raise(new GameEvents.AddStatusEffectEvent() { Character = character, Effect = CharacterStatus.Effect.Stunned });
        yield return new WaitForSeconds(1f);

        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent() { Message = "1", Receiver = character, MessageType = GameEvents.ShowMessageEvent.Type.Damage });
        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent() { Message = "Dialog 1", Receiver = character, MessageType = GameEvents.ShowMessageEvent.Type.Dialog });
        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent() { Message = "Dialog 2", Receiver = character, MessageType = GameEvents.ShowMessageEvent.Type.Dialog });
        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent() { Message = "2", Receiver = character, MessageType = GameEvents.ShowMessageEvent.Type.Damage });
        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent() { Message = "Alert", Receiver = character, MessageType = GameEvents.ShowMessageEvent.Type.Alert });
        // This burst covers all four message types used in the demo: Damage, Dialog, Alert and
        // Heal.
        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent() { Message = "3", Receiver = character, MessageType = GameEvents.ShowMessageEvent.Type.Heal });

        // The stun is cleared directly on the character rather than by an event; if Stunned is
        // requested again within these ten seconds, the earlier coroutine still clears the stun on
        // its own timer.
        yield return new WaitForSeconds(10f);
        character.ClearStatusEffect(CharacterStatus.Effect.Stunned);
    }

    /// <summary>
    /// After a one-second delay, raises four messages of different types, then sets the character's
    /// Damage to its current Health in the same frame.
    /// </summary>
    private IEnumerator showDeathMessages()
    {
        yield return new WaitForSeconds(1f);

        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent() { Message = "1", Receiver = character, MessageType = GameEvents.ShowMessageEvent.Type.Damage });
        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent() { Message = "Dialog 1", Receiver = character, MessageType = GameEvents.ShowMessageEvent.Type.Dialog });
        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent() { Message = "Alert", Receiver = character, MessageType = GameEvents.ShowMessageEvent.Type.Alert });
        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent() { Message = "3", Receiver = character, MessageType = GameEvents.ShowMessageEvent.Type.Heal });
        // This runs in the same frame as the messages, after all of them have been raised.
        character.Damage = character.Health;
    }
}
