/*
 * Drives a scripted tutorial level. It listens to game events and sets progress flags for the map,
 * two doors, two enemy pods and two loot boxes, and after most events it calls updateTutorial.
 * That runs openDoors, which raises unlock events once a door's prerequisites are met, then
 * showMarkers, which toggles guide markers. Last, showTutorial walks a priority list and raises
 * ShowTutorialBoxEvent for the first matching key, or HideTutorialBoxEvent when none match. The
 * static IsTutorialLoading flag, set by the unlock coroutine after some tips, suppresses new tips
 * for about two seconds of unpaused time.
 */
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using Tacticsoft;
using UnityEngine;
using UnityEngine.SceneManagement;
using GameEvents;

public class TutorialManager : MonoBehaviour
{
    /// <summary>
    /// Shared across all instances; while true, showTutorial(string, bool) raises nothing. It is
    /// cleared in OnDisable so a disabled manager does not leave it set.
    /// </summary>
    public static bool IsTutorialLoading = false;

    /// <summary>
    /// Optional for the lock lookup in Start and for the walk flags in onPlayerCanOpenDoor, which
    /// check them before use.
    /// </summary>
    [SerializeField] private Door doorOne;
    [SerializeField] private Door doorTwo;

    [SerializeField] private GameObject markerDoorOne;
    [SerializeField] private GameObject markerDoorTwo;
    [SerializeField] private GameObject markerLootOne;
    [SerializeField] private GameObject markerLootTwo;

    private DoorLock doorOneLock;
    private DoorLock doorTwoLock;
    private LootBox lootOne;
    private LootBox lootTwo;

    //pods
    private List<Character> enemyPodOne;
    /// <summary>
    /// The first two spawned pods fill these in order. Per-pod loot lists start null and are
    /// created on the first drop, so a pod's loot counts as collected only after it has dropped
    /// something.
    /// </summary>
    private List<Character> enemyPodTwo;
    private List<Loot> enemyPodOneLoot;
    private List<Loot> enemyPodTwoLoot;

    private TutorialBox[] tutorials;

    //flags for map
    bool lookedAtMap;
    bool closedMap;

    //flags for doors
    bool walkedToDoorOne;
    bool walkedToDoorTwo;

    //flags for pods and loot
    bool killedPodOne;
    bool collectPodOneLoot;
    bool killedPodTwo;
    bool collectPodTwoLoot;

    //flags for loot pts
    bool walkedToLootOne;
    bool collectedLootOne;
    bool walkedToLootTwo;
    bool collectedLootTwo;
    bool collectedLevelLoot;

    /// <summary>
    /// deadTipShown keeps the dead-teammate tip to one showing; isInterruptShowing holds back the
    /// tip chain until the next MoveToEvent clears it.
    /// </summary>
    bool deadTipShown;
    bool isInterruptShowing;

    void Awake()
    {

    }

    /// <summary>
    /// Each subscription pairs with a removal in OnDisable; a new event needs both.
    /// </summary>
    void OnEnable()
    {
        Events.instance.AddListener<EnemyPodSpawnedEvent>(onEnemyPodSpawned);
        Events.instance.AddListener<PlayerCanOpenDoorEvent>(onPlayerCanOpenDoor);
        Events.instance.AddListener<DoorOpenedEvent>(onDoorOpened);
        Events.instance.AddListener<AlertLevelChangedEvent>(onAlertLevelChanged);
        Events.instance.AddListener<ShowMapEvent>(onShowMap);
        Events.instance.AddListener<HideMapEvent>(onHideMap);
        Events.instance.AddListener<DeathEvent>(onDeath);
        Events.instance.AddListener<PlayerCanCollectLootEvent>(onPlayerCanCollectLoot);
        Events.instance.AddListener<CollectLootEvent>(onCollectLoot);
        Events.instance.AddListener<InterruptMovementEvent>(onInterruptMovement);
        Events.instance.AddListener<EnemyDropLootEvent>(onDropLoot);
        Events.instance.AddListener<DisplayTargetsEvent>(onDisplayTargets);
        Events.instance.AddListener<MoveToEvent>(onMoveTo);
        Events.instance.AddListener<StartMoveEvent>(onStartMove);
    }

    void OnDisable()
    {
        Events.instance.RemoveListener<EnemyPodSpawnedEvent>(onEnemyPodSpawned);
        Events.instance.RemoveListener<PlayerCanOpenDoorEvent>(onPlayerCanOpenDoor);
        Events.instance.RemoveListener<DoorOpenedEvent>(onDoorOpened);
        Events.instance.RemoveListener<AlertLevelChangedEvent>(onAlertLevelChanged);
        Events.instance.RemoveListener<ShowMapEvent>(onShowMap);
        Events.instance.RemoveListener<HideMapEvent>(onHideMap);
        Events.instance.RemoveListener<DeathEvent>(onDeath);
        Events.instance.RemoveListener<PlayerCanCollectLootEvent>(onPlayerCanCollectLoot);
        Events.instance.RemoveListener<CollectLootEvent>(onCollectLoot);
        Events.instance.RemoveListener<InterruptMovementEvent>(onInterruptMovement);
        Events.instance.RemoveListener<EnemyDropLootEvent>(onDropLoot);
        Events.instance.RemoveListener<DisplayTargetsEvent>(onDisplayTargets);
        Events.instance.RemoveListener<MoveToEvent>(onMoveTo);
        Events.instance.RemoveListener<StartMoveEvent>(onStartMove);

        IsTutorialLoading = false;
    }

    /// <summary>
    /// Runs after OnEnable, so events arriving before Start find no door locks yet; openDoors
    /// checks for that. showMarkers sets the initial marker state.
    /// </summary>
    void Start()
    {
        tutorials = TutorialBox.TutorialSceneBoxes;

        if (doorOne) doorOneLock = doorOne.gameObject.GetComponent<DoorLock>();
        if (doorTwo) doorTwoLock = doorTwo.gameObject.GetComponent<DoorLock>();

        showMarkers();
    }

    private void onDisplayTargets(DisplayTargetsEvent e)
    {
        
    }

    /// <summary>
    /// Player moves refresh doors, markers and tip; non-player moves hide the box.
    /// </summary>
    private void onStartMove(StartMoveEvent e)
    {
        if (e.Character.IsPlayerCharacter)
        {
            updateTutorial();
        }
        else
        {
            hideTutorial();
        }
    }

    /// <summary>
    /// Later pods are ignored. The list is held by reference, so onDeath sees the pod's members as
    /// they stand at that time.
    /// </summary>
    private void onEnemyPodSpawned(EnemyPodSpawnedEvent e)
    {
        if (enemyPodOne == null)
        {
            enemyPodOne = e.Pod;
        }
        else if (enemyPodTwo == null)
        {
            enemyPodTwo = e.Pod;
        }
    }

    private void onPlayerCanOpenDoor(PlayerCanOpenDoorEvent e)
    {
        // Once a walk flag is true it is not reassigned; before that, an event for another door
        // just writes false.
        if (doorOne && !walkedToDoorOne)
            walkedToDoorOne = e.Door == doorOne;
        if (doorTwo && !walkedToDoorTwo)
            walkedToDoorTwo = e.Door == doorTwo;

        updateTutorial();
    }

    private void onDoorOpened(DoorOpenedEvent e)
    {
        updateTutorial();
    }

    private void onAlertLevelChanged(AlertLevelChangedEvent e)
    {
        // Skips the refresh when there is no current attacker or it has no moves left.
        if (BattleManager.CurrentAttacker == null || BattleManager.CurrentAttacker.MovesLeft <= 0) return;
        updateTutorial();
    }

    private void onShowMap(ShowMapEvent e)
    {
        lookedAtMap = true;
        updateTutorial();
    }

    private void onHideMap(HideMapEvent e)
    {
        closedMap = true;
        updateTutorial();
    }

    /// <summary>
    /// The first LootBox reported becomes lootOne and sets walkedToLootOne; after that, the next
    /// report fills lootTwo. A container that is not a LootBox leaves the flag false.
    /// </summary>
    private void onPlayerCanCollectLoot(PlayerCanCollectLootEvent e)
    {
        // if we don't have one looted
        if (!walkedToLootOne)
        {
            if (lootOne == null && e.Container is LootBox) lootOne = (LootBox)e.Container;
            walkedToLootOne = lootOne != null;
        }
        // if player doesn't have loot 2 and they have grabbed the first one we need to set the second one to the pts
        else if (!walkedToLootTwo)
        {
            if (lootTwo == null && e.Container is LootBox) lootTwo = (LootBox)e.Container;
            walkedToLootTwo = lootTwo != null;
        }

        updateTutorial();
    }

    /// <summary>
    /// Removes collected loot from whichever pod list holds it; a pod's loot counts as collected
    /// once its list exists and is empty. Collecting from lootOne or lootTwo also sets the matching
    /// walked flag.
    /// </summary>
    private void onCollectLoot(CollectLootEvent e)
    {
        //pod 1
        if (enemyPodOneLoot != null && enemyPodOneLoot.Contains(e.Loot))
        {
            enemyPodOneLoot.Remove(e.Loot);
        }

        collectPodOneLoot = enemyPodOneLoot != null && !enemyPodOneLoot.Any();

        //pod 2
        if (enemyPodTwoLoot != null && enemyPodTwoLoot.Contains(e.Loot))
        {
            enemyPodTwoLoot.Remove(e.Loot);
        }

        collectPodTwoLoot = enemyPodTwoLoot != null && !enemyPodTwoLoot.Any();

        //loot not in enemy pod list(not info loot)
        if (e.Container is LootDrop)
        {
            // Loot from a LootDrop that is in neither pod list counts as level loot.
            if (enemyPodOneLoot == null || !enemyPodOneLoot.Contains(e.Loot))
            {
                if (enemyPodTwoLoot == null || !enemyPodTwoLoot.Contains(e.Loot))
                {
                    collectedLevelLoot = true;
                }
            }
        }

        //loot
        if (e.Container == lootOne && !collectedLootOne)
        {
            walkedToLootOne = true;
            collectedLootOne = true;
        }
        if (e.Container == lootTwo && !collectedLootTwo)
        {
            walkedToLootTwo = true;
            collectedLootTwo = true;
        }

        updateTutorial();
    }

    /// <summary>
    /// Recomputed on every death: a pod counts as killed when none of its members is alive, and an
    /// empty pod counts as killed.
    /// </summary>
    private void onDeath(DeathEvent e)
    {
        killedPodOne = !enemyPodOne.Any(c => !c.Dead);//all dead
        killedPodTwo = !enemyPodTwo.Any(c => !c.Dead);

        hideTutorial();
    }
    /// <summary>
    /// Shows the interrupt tip with the lock and marks it showing, which stops showTutorial() from
    /// replacing it until the next MoveToEvent.
    /// </summary>
    private void onInterruptMovement(InterruptMovementEvent e)
    {
        showTutorial("InterruptMovement", true);
        isInterruptShowing = true;
    }

    /// <summary>
    /// The first MoveToEvent after an interrupt only hides it; later ones re-pick a tip without
    /// refreshing doors or markers.
    /// </summary>
    private void onMoveTo(MoveToEvent e)
    {
        if (isInterruptShowing)
        {
            hideTutorial();
            isInterruptShowing = false;
        }
        else
        {
            showTutorial();
        }

    }
    /// <summary>
    /// Drops go into a pod's list according to which pod holds the dropping character; characters
    /// in neither pod are ignored.
    /// </summary>
    private void onDropLoot(EnemyDropLootEvent e)
    {
        if (enemyPodOne.Contains(e.Character))
        {
            if (enemyPodOneLoot == null)
            {
                enemyPodOneLoot = new List<Loot>();
            }

            enemyPodOneLoot.Add(e.Loot);
        }
        else if (enemyPodTwo.Contains(e.Character))
        {
            if (enemyPodTwoLoot == null)
            {
                enemyPodTwoLoot = new List<Loot>();
            }

            enemyPodTwoLoot.Add(e.Loot);
        }
    }

    /// <summary>
    /// openDoors runs first so any unlock it raises comes before the marker and tip checks that
    /// read the locks and doors.
    /// </summary>
    private void updateTutorial()
    {
        openDoors();
        showMarkers();
        showTutorial();
    }

    /// <summary>
    /// Priority chain: the first matching rule raises its tip and returns, so the order of rules
    /// sets precedence. All high-alert combat tips come first. The exploration tips follow the
    /// level's order: map, level loot, door one, pod one, loot, door two. Nothing is shown outside
    /// the ally turn or while the interrupt tip is up.
    /// </summary>
    private void showTutorial()
    {
        if (!BattleManager.IsAllyTurn(string.Empty) || isInterruptShowing) return;

        if (AlertLevelManager.currentLevel == AlertLevel.High && !deadTipShown)
        {
            if (GameState.Team.Any(c => c.Dead))
            {
                showTutorial("DeadTutorial");
                deadTipShown = true;
                return;
            }
        }

        // Class tips only appear before the attacker has moved, and the Other class is skipped. A
        // soldier carrying a shotgun gets its own key; other classes use the enum name as the key.
        if (AlertLevelManager.currentLevel == AlertLevel.High && BattleManager.CurrentAttacker.Class != Character.ClassType.Other && !BattleManager.CurrentAttacker.HasMoved)
        {
            if (BattleManager.CurrentAttacker.Class == Character.ClassType.Soldier && BattleManager.CurrentAttacker.Weapon.Class == Weapon.ClassType.Shotgun)
            {
                showTutorial("SoldierShotgun");
            }
            else
            {
                showTutorial(BattleManager.CurrentAttacker.Class.ToString());
            }

            return;
        }

        //cover
        if (AlertLevelManager.currentLevel == AlertLevel.High && BattleManager.CurrentAttacker.IsPlayerCharacter && !BattleManager.CurrentAttacker.IsNextToCover && !BattleManager.CurrentAttacker.HasMoved)
        {
            showTutorial("FindCover");
            return;
        }

        //targeting
        if (AlertLevelManager.currentLevel == AlertLevel.High && BattleManager.CurrentAttacker.IsPlayerCharacter && TargetManager.Targets.Count > 0 && TargetManager.Targets.First().Value.ChanceToHit >= 65 && BattleManager.CurrentAttacker.CanFire())
        {
            // The 65 threshold is mirrored in the Overwatch rule. A first target at 65% or more
            // leads here if the attacker can fire. Below 65%, or with no targets, leads to
            // Overwatch when the attacker is next to cover, cannot defer or has moved.
            showTutorial("Targeting");
            return;
        }

        //overwatch
        if (AlertLevelManager.currentLevel == AlertLevel.High && (BattleManager.CurrentAttacker.IsNextToCover || !BattleManager.CanDefer || BattleManager.CurrentAttacker.HasMoved) && (TargetManager.Targets.Count == 0 || TargetManager.Targets.First().Value.ChanceToHit < 65))
        {
            showTutorial("Overwatch");
            return;
        }

        if (AlertLevelManager.currentLevel == AlertLevel.High && BattleManager.CurrentAttacker.IsPlayerCharacter && BattleManager.CanDefer)
        {
            showTutorial("SwitchCharacters");
            return;
        }

        //look map
        if (!lookedAtMap)
        {
            // Both map tips use the lock, so for about two seconds after either appears no other
            // tip replaces it.
            showTutorial("MiniMapOpen", true);
            return;
        }
        //close map
        else if (!closedMap)
        {
            showTutorial("MiniMapClose", true);
            return;
        }

        if (lookedAtMap && closedMap && !collectedLevelLoot)
        {
            showTutorial("CollectLevelLoot");
            return;
        }

        // Door one counts as not yet reached while CanInteract is false. Once it is interactable,
        // reached and unlocked, the open-door tip follows, using the controller or mouse wording.
        if (lookedAtMap && closedMap && collectedLevelLoot && !doorOne.IsOpen && !doorOne.CanInteract)
        {
            showTutorial("WalkToDoor");
            return;
        }

        if (walkedToDoorOne && doorOneLock.IsUnlocked && !doorOne.IsOpen && doorOne.CanInteract)
        {
            if (InputConsolidated.IsControllerInUse)
            {
                showTutorial("OpenDoor");
                return;
            }
            else
            {
                showTutorial("OpenDoorMouse");
                return;
            }
        }

        if (doorOne.IsOpen && !killedPodOne && AlertLevelManager.currentLevel != AlertLevel.High)
        {
            showTutorial("FirstEnemyStealth");
            return;
        }

        if ((killedPodOne && !collectPodOneLoot) || (killedPodTwo && !collectPodTwoLoot))
        {
            showTutorial("CollectEnemyLoot");
            return;
        }

        // Loot one is pointed out once pod one is dead; loot two once door two is open and the
        // alert is not high.
        if ((killedPodOne && !walkedToLootOne) || (doorTwo.IsOpen && !walkedToLootTwo && AlertLevelManager.currentLevel != AlertLevel.High))
        {
            showTutorial("WalkToLoot");
            return;
        }

        if ((lootOne != null && lootOne.CanInteract && !collectedLootOne) || (lootTwo != null && lootTwo.CanInteract && !collectedLootTwo))
        {
            showTutorial("CollectLoot");
            return;
        }

        // Requires pod one killed, its loot collected and loot one collected. openDoors unlocks
        // door two on pod one killed and loot one collected alone.
        if (killedPodOne && collectPodOneLoot && collectedLootOne && !doorTwo.IsOpen && !walkedToDoorTwo)
        {
            showTutorial("WalkToDoor");
            return;
        }

        if (walkedToDoorTwo && doorTwoLock.IsUnlocked && !doorTwo.IsOpen)
        {
            if (InputConsolidated.IsControllerInUse)
            {
                showTutorial("OpenDoor");
                return;
            }
            else
            {
                showTutorial("OpenDoorMouse");
                return;
            }
        }

        // No rule matched, so the box is hidden.
        hideTutorial();
    }

    /// <summary>
    /// While the lock is held, requests are dropped rather than queued. A locked call raises its
    /// tip first and then starts unlock. A second locked call during the hold returns early, so
    /// holds do not overlap through this path.
    /// </summary>
    private void showTutorial(string tutorial, bool shouldLock = false)
    {
        if (IsTutorialLoading)
        {
            return;
        }

        Events.instance.Raise(new ShowTutorialBoxEvent { Key = tutorial });

        if (shouldLock)
        {
            StartCoroutine(unlock());
        }
    }

    /// <summary>
    /// Holds the lock for two one-second waits, with GameManager.IsPaused waited out before,
    /// between and after them, so pausing extends the hold. WaitForSeconds uses scaled time, so the
    /// time scale also stretches it.
    /// </summary>
    System.Collections.IEnumerator unlock()
    {
        IsTutorialLoading = true;
        while (GameManager.IsPaused)
        {
            yield return null;
        }
        yield return new WaitForSeconds(1f);
        while (GameManager.IsPaused)
        {
            yield return null;
        }
        yield return new WaitForSeconds(1f);
        while (GameManager.IsPaused)
        {
            yield return null;
        }
        IsTutorialLoading = false;
    }

    private void hideTutorial()
    {
        Events.instance.Raise(new HideTutorialBoxEvent());
    }

    /// <summary>
    /// Recomputed from the flags on each call, so a marker turns off as soon as its step is done;
    /// unassigned markers are skipped.
    /// </summary>
    private void showMarkers()
    {
        if (markerLootOne)
        {
            // if pod 1 is murdered and they have the loot but not loot1 , show marker
            markerLootOne.SetActive(killedPodOne && collectPodOneLoot && !collectedLootOne);
        }

        if (markerLootTwo)
        {
            // if door 2 is open and alert is low but not loot2 , show marker
            markerLootTwo.SetActive(doorTwo.IsOpen && AlertLevelManager.currentLevel == AlertLevel.Low && !collectedLootTwo);
        }

        if (markerDoorOne)
        {
            // if player has looked at map, closed the map, collected loot from level, and can't interact with level(not at door yet) door1 is not open, set marker
            markerDoorOne.SetActive(lookedAtMap && closedMap && collectedLevelLoot && !doorOne.CanInteract && !doorOne.IsOpen);
        }

        if (markerDoorTwo)
        {
            // if player has collected 1st pod but is not at door2 and door 2 is not open
            markerDoorTwo.SetActive(collectPodOneLoot && collectedLootOne && doorOne.IsOpen && !doorTwo.CanInteract && !doorTwo.IsOpen);
        }
    }

    /// <summary>
    /// Raises an unlock on every call while the lock still reports locked and the prerequisites
    /// hold. Door one needs the map opened and closed, the level loot and the player at the door.
    /// Door two needs pod one killed and loot one collected.
    /// </summary>
    private void openDoors()
    {
        if (doorOneLock != null && !doorOneLock.IsUnlocked && lookedAtMap && closedMap && collectedLevelLoot && walkedToDoorOne)
        {
            Events.instance.Raise(new UnlockableUnlockedEvent { Unlockable = doorOneLock });
        }

        if (doorTwoLock != null && !doorTwoLock.IsUnlocked && killedPodOne && collectedLootOne)
        {
            Events.instance.Raise(new UnlockableUnlockedEvent { Unlockable = doorTwoLock });
        }
    }
}
