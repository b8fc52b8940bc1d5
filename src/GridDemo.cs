using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GridDemo : DemoManager {
    
    [SerializeField] private GameObject line;
    [SerializeField] private GameObject square;
    [SerializeField] private GameObject clickSquare;
    [SerializeField] private Transform parent;
    
    /// <summary>
    /// Cache for the lr property; it is filled on first use.
    /// </summary>
    private LineRenderer _lr;
    
    /// <summary>
    /// Null means the point is not set yet; both are set back to null after each cast.
    /// </summary>
    private Vector3? start;
    private Vector3? end;
    private bool isClicking;
    
    private List<BoardNode> lineCastResults;

    private LineRenderer lr
    {
        get 
        {
            // The LineRenderer is looked up only once, and only when a line object is assigned.
            if (_lr == null && line != null) {
                _lr = line.GetComponent<LineRenderer>();
            }
            return _lr;
        }
    }

    protected override void initialSetup() {

    }

    protected override void onTrailerExecute(GameEvents.TrailerExecuteEvent e) {
        
    }

    private void Update() {
        if (InputConsolidated.IsMouseClicked(0, InputConsolidated.InputLayer.Game)) {
            // A coroutine starts on every click; the isClicking guard inside drops clicks made
            // while one is still running.
            StartCoroutine(handleClick());
        }
    }

    private IEnumerator handleClick() {
        if (!isClicking) {
            isClicking = true;
            Vector3 pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            // Example: click 1 clears and sets start, click 2 sets end and casts (which resets
            // both), and click 3 behaves like click 1.
            if (!start.HasValue) {
                clearLineCast();
                start = pos;
                drawClick(start.Value);
            }
            else if (!end.HasValue) {
                end = pos;
                drawClick(end.Value);
            }
            
            if (start != null && end != null) {
                performLineCast();
            }
            // Clicks made during this half second do nothing because isClicking stays true.
            yield return new WaitForSeconds(.5f);
            isClicking = false;
        }
    }

    private void performLineCast() {
        if (start.HasValue && end.HasValue) {
            lineCastResults = BoardManager.instance.LineCast(start.Value, end.Value);
            drawLine();
            drawSquares();
            // Resetting both points makes the next click begin a new line.
            start = null;
            end = null;
        }
    }

    private void drawClick(Vector3 location) {
        UIUtils.InstantiatePrefab(clickSquare, parent, new Vector3(location.x, location.y, 0));
    }

    private void drawLine() {
        if (lr != null && lineCastResults != null) {
            lr.gameObject.SetActive(true);
            lr.positionCount = 2;
            // First and Last throw on an empty list, so this assumes LineCast returned at least
            // one node.
            lr.SetPosition(0, lineCastResults.First().Position);
            lr.SetPosition(1, lineCastResults.Last().Position);
            lr.startColor = Utils.GetHexColor("524E7A95");
            lr.endColor = Utils.GetHexColor("524E7A95");
        }
    }

    private void drawSquares() {
        if (lineCastResults == null || square == null) {
            return;
        }
        if (parent == null) {
            // Falls back to this object's transform when no parent is assigned.
            parent = transform;
        }
        foreach (BoardNode node in lineCastResults) {
            SpriteRenderer sr = UIUtils.InstantiatePrefab(square, parent, node.Position).GetComponent<SpriteRenderer>();
            
            // Obstructed nodes are drawn red and others green, both at 0.25 alpha.
            sr.color = node.IsObstruction? Utils.GetColorTransparent(Color.red, .25f) : Utils.GetColorTransparent(Color.green, .25f);
        }
    }

    private void clearLineCast() {
        if (lineCastResults != null) {
            lineCastResults.Clear();
        }
        // Removes every child of parent, including the click markers and squares from the last
        // cast.
        UIUtils.ClearChildren(parent);
        if (lr != null) {
            lr.gameObject.SetActive(false);
        }
    }
}
