/*
 * Runs the battle HUD panel, the movement path line and a single area-attack circle from game
 * events. The first instance becomes a static singleton, and later duplicates destroy themselves
 * in Awake. Area-attack previews run as coroutines that hide the circle, wait 0.1 seconds, then
 * reposition it and configure it through SendMessage. The circle goes at the closest target, a
 * searched walkable grid node, selected cover or the selected unit for a weapon. Path drawing
 * creates the movement line on first use and reuses it, and clearing the path only deactivates it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;
using DG.Tweening;
using Rewired;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake. A later instance that finds it taken destroys its own GameObject and
    /// skips the rest of Awake.
    /// </summary>
    static UIManager instance;

    [SerializeField]
    private GameObject hudPanel = null;

    [SerializeField]
    private GameObject pathDotPrefab = null;

    [SerializeField]
    private GameObject coverDotPrefab = null;

    [SerializeField]
    private GameObject areaAttackPrefab = null;

    [SerializeField]
    private GameObject movementLinePrefab = null;

    /// <summary>
    /// May be assigned in the scene or created from movementLinePrefab on the first draw. Either
    /// way clearPath hides it rather than destroying it.
    /// </summary>
    [SerializeField]
    private GameObject movementLine = null;

    /// <summary>
    /// MovementPath component of movementLine, fetched once when first needed.
    /// </summary>
    private MovementPath movementLinePath = null;

    private List<GameObject> pathList = null;
    /// <summary>
    /// One instance, created in Start and reused for every area-attack preview.
    /// </summary>
    private GameObject areaAttackCircle;
    private CanvasScaler scaler;

    void Awake()
    {
        if (instance == null) instance = this;
        else if (instance != this) { Destroy(gameObject); return; }

        pathList = new List<GameObject>();

        // Hides a movement line assigned in the scene so nothing shows before the first
        // DrawPathEvent.
        clearPath();

        scaler = GetComponent<CanvasScaler>();
    }

    void OnEnable()
    {
        // Listen to events
        GameEvents.Events.instance.AddListener<GameEvents.CloseModalEvent>(onCloseModal);
        // Each AddListener has a matching RemoveListener in OnDisable; keep both lists aligned.
        GameEvents.Events.instance.AddListener<GameEvents.DrawPathEvent>(onDrawPath);
        GameEvents.Events.instance.AddListener<GameEvents.EndTurnEvent>(onEndTurn);
        GameEvents.Events.instance.AddListener<GameEvents.ClearPathEvent>(onClearPath);
        GameEvents.Events.instance.AddListener<GameEvents.TacticalCompletedEvent>(onTacticalCompleted);
        GameEvents.Events.instance.AddListener<GameEvents.EndDialogEvent>(onEndConversation);
        GameEvents.Events.instance.AddListener<GameEvents.AreaAttackDisplayEvent>(onAreaAttackDisplay);
        GameEvents.Events.instance.AddListener<GameEvents.AttackEvent>(onAttack);
        GameEvents.Events.instance.AddListener<GameEvents.ToggleAreaAttackEvent>(onToggleAreaAttack);
        GameEvents.Events.instance.AddListener<GameEvents.SelectEvent>(onSelect);
        GameEvents.Events.instance.AddListener<GameEvents.ShowMenuEvent>(onShowMenu);
        GameEvents.Events.instance.AddListener<GameEvents.HideMenuEvent>(onHideMenu);
        GameEvents.Events.instance.AddListener<GameEvents.StartMoveEvent>(onStartMove);
        GameEvents.Events.instance.AddListener<GameEvents.NewScreenResolutionsEvent>(onUpdateResolution);
    }

    void OnDisable()
    {
        // Stop listening to events
        GameEvents.Events.instance.RemoveListener<GameEvents.CloseModalEvent>(onCloseModal);
        GameEvents.Events.instance.RemoveListener<GameEvents.DrawPathEvent>(onDrawPath);
        GameEvents.Events.instance.RemoveListener<GameEvents.EndTurnEvent>(onEndTurn);
        GameEvents.Events.instance.RemoveListener<GameEvents.ClearPathEvent>(onClearPath);
        GameEvents.Events.instance.RemoveListener<GameEvents.TacticalCompletedEvent>(onTacticalCompleted);
        GameEvents.Events.instance.RemoveListener<GameEvents.EndDialogEvent>(onEndConversation);
        GameEvents.Events.instance.RemoveListener<GameEvents.AreaAttackDisplayEvent>(onAreaAttackDisplay);
        GameEvents.Events.instance.RemoveListener<GameEvents.AttackEvent>(onAttack);
        GameEvents.Events.instance.RemoveListener<GameEvents.ToggleAreaAttackEvent>(onToggleAreaAttack);
        GameEvents.Events.instance.RemoveListener<GameEvents.SelectEvent>(onSelect);
        GameEvents.Events.instance.RemoveListener<GameEvents.ShowMenuEvent>(onShowMenu);
        GameEvents.Events.instance.RemoveListener<GameEvents.HideMenuEvent>(onHideMenu);
        GameEvents.Events.instance.RemoveListener<GameEvents.StartMoveEvent>(onStartMove);
        GameEvents.Events.instance.RemoveListener<GameEvents.NewScreenResolutionsEvent>(onUpdateResolution);
    }

    void Start()
    {
        updateCanvasResolution();
        hudPanel.SetActive(true);
        // Instantiated without a parent and kept hidden until a toggle or selection shows it.
        areaAttackCircle = Instantiate(areaAttackPrefab);
        areaAttackCircle.SetActive(false);
    }

    private void updateCanvasResolution()
    {
        // 4K keeps a 1080p reference and matches height fully, so the UI scales by screen height:
        // 2160 / 1080 gives a factor of 2.
        if (ScreenResolutionManager.CurrentScreen == ScreenResolutionManager.ScreenSize.r4K)
        {
            scaler.referenceResolution = new Vector2(1920, 1080);
            scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            scaler.matchWidthOrHeight = 1f;
        }
        // fix for HD so buttons aren't so small
        else if(ScreenResolutionManager.CurrentScreen == ScreenResolutionManager.ScreenSize.r1080p)
        {
            // 1080p changes only the reference resolution and leaves match mode and weight as they
            // were. Any other size uses 1280x720, which gives a larger UI on the same screen than
            // the 1920x1080 reference would.
            scaler.referenceResolution = new Vector2(1920, 1080);
        }
        else scaler.referenceResolution = new Vector2(1280, 720);
    }

    private void onUpdateResolution(GameEvents.NewScreenResolutionsEvent e)
    {
        updateCanvasResolution();
    }

    private void onStartMove(GameEvents.StartMoveEvent e)
    {
        GameEvents.Events.instance.Raise(new GameEvents.HideHUDEvent { Visible = true });
    }

    private void onShowMenu(GameEvents.ShowMenuEvent e)
    {
    }

    private void onHideMenu(GameEvents.HideMenuEvent e)
    {
    }

    private void onToggleAreaAttack(GameEvents.ToggleAreaAttackEvent e)
    {
        StartCoroutine(selectAreaAttack(e.Equipment));
    }

    private IEnumerator selectAreaAttack(IEquipment equipment)
    {
        // wait must happen - true should stay true
        yield return null;

        // have to wait to check this :/
        bool isSelecting = ArenaManager.CurrentPlayer != null && ArenaManager.CurrentPlayer.IsSelectingArea;
       
        // The circle is shown exactly when the current player is selecting an area, and hidden
        // otherwise, including when there is no current player.
        areaAttackCircle.SetActive(isSelecting);
     
        if (!isSelecting) yield break;

        // When there is a target closest to the current attacker, the display event places the
        // circle on it through onAreaAttackDisplay.
        Character target = ArenaManager.FindClosestTarget(BattleManager.CurrentAttacker);

        if (target != null)
        {
            GameEvents.Events.instance.Raise(new GameEvents.AreaAttackDisplayEvent
            {
                Character = ArenaManager.CurrentPlayer,
                Location = target.Position
            });
        }
        else
        {
            Vector3 position = ArenaManager.CurrentPlayer.Position;

            // default vectors shoot in the cardinal directions
            Vector3 offset = Vector3.zero;

            // Fallback with no target: start three units along the player's facing. If no walkable
            // node is there, try three units right, left, up and down from position plus offset.
            Vector3[] facingLocs = { Vector3.right, Vector3.left, Vector3.up, Vector3.down };

            // calculate vector to shoot in
            Vector3 facingLoc = position + offset + (ArenaManager.CurrentPlayer.Facing * 3);

            // search for node closest to the facing vector
            NNInfo node = AstarData.active.GetNearest(facingLoc);
          
            // Each pass keeps the last walkable candidate in right, left, up, down order, so down
            // wins when several are walkable. If none is walkable, offset grows by (1, 1, 0), so
            // the second pass probes around position + (1, 1, 0).
            while (node.node == null || !node.node.Walkable)
            {
                // walks the 4 directions around the offset position
                // and keeps the last walkable one found
                foreach (Vector3 vec in facingLocs)
                {
                    facingLoc = position + offset + (vec * 3);
                    NNInfo newNode = AstarData.active.GetNearest(facingLoc);
                    if (newNode.node == null || !newNode.node.Walkable) 
                    {
                        continue;
                    }
                    node = newNode;
                }
                // increment the distance away along a 45 degree line
                offset += new Vector3(1, 1, 0);
            }

            // node.node.position is the pathfinding library's integer position type, so it is cast
            // to Vector3 for the event.
            GameEvents.Events.instance.Raise(new GameEvents.AreaAttackDisplayEvent
            {
                Character = ArenaManager.CurrentPlayer,
                Location = (Vector3)node.node.position
            });
        }
    }

    private void onAreaAttackDisplay(GameEvents.AreaAttackDisplayEvent e)
    {
        StartCoroutine(MoveAreaAttack(e));
    }

    private IEnumerator MoveAreaAttack(GameEvents.AreaAttackDisplayEvent e)
    {

        // not the spot we were on last time, should be fine to remove
        areaAttackCircle.SetActive(false);

        // wait for new hit chance from nodepreview calculation
        yield return new WaitForSeconds(0.1f);

        areaAttackCircle.SetActive(true);

        areaAttackCircle.transform.position = e.Location;

        // hit chance preview is based on node so set it first before setting other stats
        if (e.Node != null)
        {
            // SendMessage calls methods by name on the circle's components, so renaming SetNode,
            // SetLocation, SetStats or ShowUI there breaks these calls only at run time.
            areaAttackCircle.SendMessage("SetNode", e.Node);
        }
        // if no node we must be showing it for a weapon
        else
        {
            areaAttackCircle.SendMessage("SetLocation", e.Location);
        }

        areaAttackCircle.SendMessage("SetStats", ArenaManager.CurrentPlayer);

        areaAttackCircle.SendMessage("ShowUI");

        // Only controller input moves the camera onto the circle; otherwise the view stays where
        // it is.
        if(InputConsolidated.IsControllerInUse) GameEvents.Events.instance.Raise(new GameEvents.FocusOnEvent
        {
            Location = e.Location
        });
    }

    private IEnumerator ShowAreaAttackForCover(EnvironmentDetails cover)
    {
        Debug.Log("ShowAreaAttackForCover");

        // Same hide, wait, show sequence as MoveAreaAttack, but position and stats come from the
        // selected cover.
        areaAttackCircle.SetActive(false);

        yield return new WaitForSeconds(0.1f);

        areaAttackCircle.SetActive(true);

        areaAttackCircle.transform.position = cover.Position;

        areaAttackCircle.SendMessage("SetLocation", cover.Position);

        areaAttackCircle.SendMessage("SetStats", cover);

        areaAttackCircle.SendMessage("ShowUI");
    }

    private IEnumerator ShowAreaAttackForWeapon(Weapon weapon, Vector3 position)
    {
        // Unlike the other two previews, this sets stats before location and ends by hiding the UI
        // instead of showing it.
        areaAttackCircle.SetActive(false);

        yield return new WaitForSeconds(0.1f);

        areaAttackCircle.SetActive(true);

        areaAttackCircle.transform.position = position;

        areaAttackCircle.SendMessage("SetStats", weapon);

        areaAttackCircle.SendMessage("SetLocation", position);

        // circle has a built in method to always hide UI
        areaAttackCircle.SendMessage("HideUI");
    }

    private void onSelect(GameEvents.SelectEvent e)
    {
        // Every selection first hides the circle and the path; the checks below may then bring the
        // circle back.
        areaAttackCircle.SetActive(false);

        clearPath();

        // Cover needs both a positive area range and a positive attack value to get a circle.
        if (e.Selected is EnvironmentDetails && ((EnvironmentDetails)e.Selected).AreaAttackRange > 0 && e.Selected.Attack > 0)
        {
            // just do two circles instead of more complex code - moving a object in and out of view is what makes it laggy
            StartCoroutine(ShowAreaAttackForCover(e.Selected as EnvironmentDetails));
        }

        if (e.Selector != null && e.Selected != null)
        {
            // The weapon circle is centred on the selected unit. It is skipped for dead selections
            // and weapons without area range, and the is Weapon check also guards the cast.
            if (e.Selector.Weapon.AreaAttackRange > 0 && e.Selector.Weapon is Weapon && !e.Selected.Dead)
            {
                StartCoroutine(ShowAreaAttackForWeapon(e.Selector.Weapon as Weapon, e.Selected.Position));
            }
        }
    }

    private void onAttack(GameEvents.AttackEvent e)
    {
        // An attack ends the preview, so the circle is hidden.
        areaAttackCircle.SetActive(false);
    }

    private void onEndConversation(GameEvents.EndDialogEvent e)
    {
        hudPanel.SetActive(true);
    }

    private void onTacticalCompleted(GameEvents.TacticalCompletedEvent e)
    {
        // The HUD is hidden on tactical completion and shown again by a dialog end or a modal
        // close.
        hudPanel.SetActive(false);
    }

    private void onCloseModal(GameEvents.CloseModalEvent e)
    {
        hudPanel.SetActive(true);
    }

    private void onDrawPath(GameEvents.DrawPathEvent e)
    {
        drawPath(e.Path, e.Character);
    }

    private void onClearPath(GameEvents.ClearPathEvent e)
    {
        clearPath();
    }

    private void onEndTurn(GameEvents.EndTurnEvent e)
    {
        // Paths are hidden at turn end as well as on an explicit ClearPathEvent.
        clearPath();
    }

    private void drawPath(List<Vector3> path, Character character)
    {
        // only show the path for a visible character that can move
        if (GameState.CurrentMission != null && (GameState.CurrentMission.IsVisible(character.Position)) && character.CanMove)
        {
            // instantate a movement line if there is none
            if (movementLine == null && movementLinePrefab)
            {
                movementLine = UIUtils.InstantiatePrefab(movementLinePrefab, null);
            }

            // If the line has no MovementPath, the field stays null and every later draw repeats
            // the lookup.
            if (movementLine && movementLinePath == null)
            {
                movementLinePath = movementLine.GetComponent<MovementPath>();
            }

            if (movementLine && movementLinePath)
            {
                // Reactivating here undoes clearPath. A draw skipped by the visibility or movement
                // check leaves the line in its previous state.
                movementLine.SetActive(true);
                movementLinePath.SetCharacter(character);
                movementLinePath.SetPath(path);
            }
        }
    }

    private void clearPath()
    {
        if (movementLine)
        {
            // Only deactivates, keeping the object and its cached MovementPath for the next draw.
            movementLine.SetActive(false);
        }
    }
}
