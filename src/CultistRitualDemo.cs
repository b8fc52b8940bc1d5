/*
 * Scripts a cult ritual cutscene: the cult leader addresses the other cultists, a sacrifice dies,
 * and the players' attack on the leader sets him burning and turns the cultists on the players.
 * initialSetup turns the enemies and spawns the sacrifices. onTrailerExecute compares each reached
 * camera point by reference and starts the matching step, mostly as coroutines or delayed calls
 * that wait the event's transition length. Every step shares demoPlayers, demoEnemies and
 * demoSacrifices, with the first enemy as the leader and the first player as the shooter. The
 * damage listener is added only at firePoint, so burnAndKill can run only after that point is
 * reached.
 */
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class CultistRitualDemo : DemoManager {
    /// <summary>
    /// Passed with sacrificeSpawns and sacrificePrefab to spawnPlayers in initialSetup; the
    /// returned characters become demoSacrifices.
    /// </summary>
    [SerializeField] protected CharacterAsset[] sacrificeAssets;
    [SerializeField] protected GameObject[] sacrificeSpawns;
    [SerializeField] protected GameObject sacrificePrefab;
    /// <summary>
    /// Optional; sacrificeDeath skips the blood pool when this is unset.
    /// </summary>
    [SerializeField] protected GameObject bloodPrefab;

    [SerializeField] private Transform spawnParent;

    /// <summary>
    /// Each point is matched against TrailerExecuteEvent.Element in onTrailerExecute; the first
    /// matching branch wins.
    /// </summary>
    [SerializeField] private TrailerCameraPoint startPoint;
    [SerializeField] private TrailerCameraPoint teamWalkPoint;
    [SerializeField] private TrailerCameraPoint ritualOnePoint;
    [SerializeField] private TrailerCameraPoint ritualTwoPoint;
    [SerializeField] private TrailerCameraPoint turnPoint;
    [SerializeField] private TrailerCameraPoint aimPoint;
    [SerializeField] private TrailerCameraPoint firePoint;

    /// <summary>
    /// Filled in initialSetup; interrupt kills its first entry, so at least one sacrifice must
    /// spawn.
    /// </summary>
    protected List<Character> demoSacrifices;

    protected override void initialSetup() {
        // The first enemy is treated as the leader throughout and faces the first player.
        Character enemyLeader = demoEnemies.First();
        GameEvents.Events.instance.Raise(new GameEvents.FaceDirectionEvent {
            Character = enemyLeader,
            Target = demoPlayers.First(),
            IgnoreCover = true,
        });
        // Index 0 is skipped so the leader is not turned toward himself; with enemies [L, A, B],
        // only A and B are turned to face L.
        int index = 0;
        foreach (Character enemy in demoEnemies) {
            if (index > 0) {
                GameEvents.Events.instance.Raise(new GameEvents.FaceDirectionEvent {
                    Character = demoEnemies[index],
                    Target = enemyLeader,
                    IgnoreCover = true,
                });    
            }
            index++;
        }
        // Sacrifices are spawned after the enemies are turned, through the same spawnPlayers used
        // for players.
        demoSacrifices = spawnPlayers(sacrificeSpawns, sacrificeAssets, sacrificePrefab);
    }

    protected override void onTrailerExecute(GameEvents.TrailerExecuteEvent e) {
        // startPoint is matched but does nothing, which keeps the later comparisons from running
        // for it.
        if (e.Element == startPoint) {}
        else if (e.Element == teamWalkPoint) {
            foreach (Character c in demoPlayers) {
                // Each player walks 4 units up in y from its current position at speed 2, all in
                // the same frame.
                GameEvents.Events.instance.Raise(new GameEvents.MoveToLocationEvent {
                    Character = c,
                    Location = c.Position + new Vector3(0, 4f, 0),
                    Speed = 2f,
                });
            }
        }
        else if (e.Element == ritualOnePoint) {
            // The ritual dialogue waits out the transition length before it starts.
            StartCoroutine(ritual(e.TransitionLength));
        }
        else if (e.Element == ritualTwoPoint) {
            StartCoroutine(interrupt(e.TransitionLength));
        }
        else if (e.Element == turnPoint) {
            // DOTween runs the lambda after the transition length instead of using a coroutine.
            DOVirtual.DelayedCall(e.TransitionLength, () => {
                Character targetCharacter = demoPlayers.First();
                int index = 0;
                foreach (Character enemy in demoEnemies) {
                    // The increment comes before the test, so the first three enemies are skipped;
                    // with six enemies, those at indices 3 to 5 exclaim and aim. Enemies 1 and 2
                    // are aimed later by burnAndKill.
                    index++;
                    if (index > 3) {
                        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent {
                            Receiver = enemy,
                            Message = "!",
                            Color = GameColors.BrightRed,
                            MessageType = GameEvents.ShowMessageEvent.Type.Damage,
                        });
                        GameEvents.Events.instance.Raise(new GameEvents.AimEvent {
                            Character = enemy,
                            Target = targetCharacter,
                            IsAiming = true,
                        });
                    }
                    
                }
            });
        }
        else if (e.Element == aimPoint) {
            StartCoroutine(strikeBack(e.TransitionLength));
        }
        else if (e.Element == firePoint) {
            // onDamage stays subscribed from here on, so each later damage event on the leader
            // starts another burnAndKill.
            GameEvents.Events.instance.AddListener<GameEvents.DamageEvent>(onDamage);
        }
    }

    private void onDamage(GameEvents.DamageEvent e) {
        // Only damage to the leader counts; every other target is ignored.
        if (e.Target == demoEnemies.First()) {
            StartCoroutine(burnAndKill());
        }
    }

    /// <summary>
    /// When the leader dies, each living enemy shows a red "!".
    /// </summary>
    private void exclaimOnDeath(GameEvents.DeathEvent e) {
        if (e.Character == demoEnemies.First()) {
            foreach (Character enemy in demoEnemies) {
                if (!enemy.Dead) {
                    GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent {
                        Receiver = enemy,
                        Message = "!",
                        Color = GameColors.BrightRed,
                        MessageType = GameEvents.ShowMessageEvent.Type.Damage,
                    });
                }
            }
        }
        // Runs for any death, not only the leader's, so the handler reacts to at most one death
        // event before unsubscribing.
        GameEvents.Events.instance.RemoveListener<GameEvents.DeathEvent>(exclaimOnDeath);
    }

    /// <summary>
    /// Timed sequence: the leader burns, after 1 s he shouts twice, after 2 more s enemies 1 and 2
    /// face the first player, and after 1 more s they aim. At least three enemies are needed.
    /// </summary>
    private IEnumerator burnAndKill() {
        GameEvents.Events.instance.Raise(new GameEvents.AddStatusEffectEvent {
            Character = demoEnemies.First(),
            Effect = CharacterStatus.Effect.Burning,
        });
        yield return new WaitForSeconds(1f);
        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent {
            Receiver = demoEnemies.First(),
            Message = "Argh!",
            Color = GameColors.BrightRed,
            MessageType = GameEvents.ShowMessageEvent.Type.Damage,
        });
        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent {
            Receiver = demoEnemies.First(),
            Message = "KILL THEM!",
            Color = GameColors.BrightRed,
            MessageType = GameEvents.ShowMessageEvent.Type.Damage,
        });
        yield return new WaitForSeconds(2f);
        GameEvents.Events.instance.Raise(new GameEvents.FaceDirectionEvent {
            Character = demoEnemies[1],
            Target = demoPlayers.First(),
            IgnoreCover = true,
        });
        GameEvents.Events.instance.Raise(new GameEvents.FaceDirectionEvent {
            Character = demoEnemies[2],
            Target = demoPlayers.First(),
            IgnoreCover = true,
        });
        yield return new WaitForSeconds(1f);
        GameEvents.Events.instance.Raise(new GameEvents.AimEvent {
            Character = demoEnemies[1],
            Target = demoPlayers.First(),
            IsAiming = true,
        });
        GameEvents.Events.instance.Raise(new GameEvents.AimEvent {
            Character = demoEnemies[2],
            Target = demoPlayers.First(),
            IsAiming = true,
        });
    }

    /// <summary>
    /// After the delay, all three lines are raised in the same frame with no wait between them.
    /// </summary>
    private IEnumerator ritual(float delay) {
        yield return new WaitForSeconds(delay);
        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent {
            Receiver = demoEnemies.First(),
            Message = "And now my brethren",
            MessageType = GameEvents.ShowMessageEvent.Type.Dialog,
        });        
        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent {
            Receiver = demoEnemies.First(),
            Message = "Let us complete the ritual",
            MessageType = GameEvents.ShowMessageEvent.Type.Dialog,
        });
        // Only this last line sets a colour; the other two use the message's default.
        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent {
            Receiver = demoEnemies.First(),
            Message = "The power will be ours!",
            Color = GameColors.BlueBright,
            MessageType = GameEvents.ShowMessageEvent.Type.Dialog,
        });
    }

    /// <summary>
    /// Kills the first sacrifice, then 1 s later the leader shows "!", and 2 s after that he
    /// speaks.
    /// </summary>
    private IEnumerator interrupt(float delay) {
        yield return new WaitForSeconds(delay);
        sacrificeDeath(demoSacrifices.First());
        yield return new WaitForSeconds(1f);
        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent {
            Receiver = demoEnemies.First(),
            Message = "!",
            Color = GameColors.BrightRed,
            MessageType = GameEvents.ShowMessageEvent.Type.Damage,
        });        
        yield return new WaitForSeconds(2f);
        // MessageType is not set here, so the event keeps that field's default.
        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent {
            Receiver = demoEnemies.First(),
            Message = "Who dares to intrude?",
            Color = GameColors.BrightRed,
        });
        
    }

    /// <summary>
    /// The first player aims at the leader, the second player speaks 1 s later and the last player
    /// 2 s after that, and 0.5 s later the attack starts. At least two players are needed for
    /// demoPlayers[1].
    /// </summary>
    private IEnumerator strikeBack(float delay) {
        yield return new WaitForSeconds(delay);
        GameEvents.Events.instance.Raise(new GameEvents.AimEvent {
            Character = demoPlayers.First(),
            Target = demoEnemies.First(),
            IsAiming = true,
        });
        yield return new WaitForSeconds(1f);
        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent {
            Receiver = demoPlayers[1],
            Message = "What the hell...?",
            MessageType = GameEvents.ShowMessageEvent.Type.Dialog,
        });
        yield return new WaitForSeconds(2f);
        GameEvents.Events.instance.Raise(new GameEvents.ShowMessageEvent {
            Receiver = demoPlayers.Last(),
            Message = "Take the shot!",
            MessageType = GameEvents.ShowMessageEvent.Type.Dialog,
        });
        yield return new WaitForSeconds(.5f);
        // The leader's reaction comes from onDamage, so it happens only if firePoint was reached
        // before the attack deals damage.
        StartCoroutine(attack(0, demoPlayers.First(), demoEnemies.First(), false));
    }
    

    /// <summary>
    /// Setting Damage to Health uses up all of the sacrifice's health before the DeathEvent is
    /// raised.
    /// </summary>
    private void sacrificeDeath(Character sacrifice) {
        sacrifice.Damage = sacrifice.Health;
        GameEvents.Events.instance.Raise(new GameEvents.DeathEvent {
            Character = sacrifice,
        });
        if (bloodPrefab) {
            // The pool is placed one unit left of the sacrifice, with no parent.
            GameObject drop = UIUtils.InstantiatePrefab(bloodPrefab, null, sacrifice.Position + new Vector3(-1, 0, 0));
            // SendMessage calls SetCharacter and SetType by name on the spawned object; Unity's
            // default options log an error if no component there has a matching method.
            drop.SendMessage("SetCharacter", sacrifice);
            drop.SendMessage("SetType", BloodDrops.Type.Pools);
        }
    }
}
