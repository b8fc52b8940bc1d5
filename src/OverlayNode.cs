/*
 * One tile of the movement overlay: a background sprite colored by its move value and shaped and
 * rotated by a neighbor bitmask, plus pooled cover segment children under iconParent. Init stores
 * the position and the eight surrounding positions. The Neighbors and MoveOverlay setters redraw
 * the background only when the value changes, while the Cover setter always rebuilds segments and
 * hover bounds. UpdateHighlight highlights the tile when the click position lies in its hover
 * bounds, and a polling coroutine re-evaluates it after 0.2 seconds without another call. OnDelete
 * returns the segments and the node itself to the pool.
 */
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

public class OverlayNode : MonoBehaviour {
    const float fadeSpeed = 12f;
    /// <summary>
    /// Taken from a 2 by 2 box collider each time refreshCover runs.
    /// </summary>
    Bounds hoverBounds;

    bool shouldHighlight {
        get { return hoverBounds.Contains(InputConsolidated.GetClickPosition()); }
    }

    bool isHighlighted;

    Color[] moveColors {
        get { return GameColors.OverlayMoves; }
    }

    [SerializeField]
    Color reachableColor;
    [SerializeField]
    Sprite highlightSprite, reachableSprite;

    /// <summary>
    /// Maps a Neighbors bitmask to the sprite and rotation drawn for it.
    /// </summary>
    Dictionary<int, Autotile> tiles;

    [SerializeField]
    Sprite walkNEWS;
    [SerializeField]
    Sprite walkEWS;
    [SerializeField]
    Sprite walkWS;
    [SerializeField]
    Sprite walkW;
    [SerializeField]
    Sprite walkNone;
    [SerializeField]
    Sprite walkEW;
    [SerializeField]
    Sprite walkNEWS_CornerSW;
    [SerializeField]
    Sprite walkNWS_CornerSW;
    [SerializeField]
    Sprite walkEWS_CornerSW;
    [SerializeField]
    Sprite walkWS_CornerSW;
    [SerializeField]
    Sprite walkNEWS_CornerSWSE;
    [SerializeField]
    Sprite walkEWS_CornerSWSE;
    [SerializeField]
    Sprite walkNEWS_CornerSWNE;

    [SerializeField]
    Sprite walkNEWS_Corner3;

    [SerializeField]
    Sprite walkNEWS_CornerAll;

    /// <summary>
    /// The grid's factory calls this right after taking the node from the pool.
    /// </summary>
    public void Init(Int3 pos) {
        Pos = pos;
        NeighborInfos = FindNeighbors(Pos);
    }

    public Int3 Pos { get; private set; }
    public OverlayGridSystem.NeighborInfo[] NeighborInfos { get; private set; }

    /// <summary>
    /// Builds the E, W, N, S, NE, SE, NW and SW positions one offset step away in x and y; z is set
    /// to 0 whatever pos.z is.
    /// </summary>
    OverlayGridSystem.NeighborInfo[] FindNeighbors(Int3 pos) {
        var offset = 1000;
        return new OverlayGridSystem.NeighborInfo[8] {
            new OverlayGridSystem.NeighborInfo { Pos = new Int3(pos.x + offset, pos.y, 0), Edge = OverlayGridSystem.Edge.E },
            new OverlayGridSystem.NeighborInfo { Pos = new Int3(pos.x - offset, pos.y, 0), Edge = OverlayGridSystem.Edge.W },
            new OverlayGridSystem.NeighborInfo { Pos = new Int3(pos.x, pos.y + offset, 0), Edge = OverlayGridSystem.Edge.N },
            new OverlayGridSystem.NeighborInfo { Pos = new Int3(pos.x, pos.y - offset, 0), Edge = OverlayGridSystem.Edge.S },
            new OverlayGridSystem.NeighborInfo { Pos = new Int3(pos.x + offset, pos.y + offset, 0), Edge = OverlayGridSystem.Edge.NE},
            new OverlayGridSystem.NeighborInfo { Pos = new Int3(pos.x + offset, pos.y - offset, 0), Edge = OverlayGridSystem.Edge.SE},
            new OverlayGridSystem.NeighborInfo { Pos = new Int3(pos.x - offset, pos.y + offset, 0), Edge = OverlayGridSystem.Edge.NW},
            new OverlayGridSystem.NeighborInfo { Pos = new Int3(pos.x - offset, pos.y - offset, 0), Edge = OverlayGridSystem.Edge.SW}
        };
    }

    int neighbors;
    /// <summary>
    /// refreshBg looks this value up in tiles, so it can only be given values that are keys there.
    /// </summary>
    public int Neighbors { set { if (neighbors != value) { neighbors = value; refreshBg(); } } get { return neighbors; } }

    int moveOverlay;
    public int MoveOverlay { set { if (moveOverlay != value) { moveOverlay = value; refreshBg(); } } get { return moveOverlay; } }
    bool isDestroyed;
    CoverGrouping cover;

    /// <summary>
    /// Unlike the other setters, this one rebuilds even when the same grouping is assigned again.
    /// </summary>
    public CoverGrouping Cover { get { return cover; } set { cover = value; refreshCover(); } }

    [SerializeField]
    Transform iconParent;
    [SerializeField]
    SpriteRenderer bg;
    [SerializeField]
    GameObject segmentPrefab;

    Color _bgGoal;
    /// <summary>
    /// The setter writes the color to the renderer at once.
    /// </summary>
    Color bgGoal { get { return _bgGoal; } set { _bgGoal = value; bg.color = value; } }

    void Awake() {
        // Awake runs before OnEnable, so the tileset exists before refreshBg first reads it.
        clearOverlay(true);
        buildMoveTileset();
    }

    void Start() {
        // The tile starts transparent in its goal color.
        bg.color = Utils.GetColorTransparent(bgGoal);
        StartCoroutine(pollTurnOffHighlight());
    }

    void OnEnable() {
        refreshCover();
        refreshBg();
    }

    void OnDisable() {

    }

    void OnDestroy() {
        isDestroyed = true;
    }

    /// <summary>
    /// Fades the background to transparent and returns each cover segment, then the node, to their
    /// pools.
    /// </summary>
    public void OnDelete() {
        bgGoal = Utils.GetColorTransparent(bgGoal);
        foreach (Transform child in iconParent) {
            PoolManager.GiveBack(child.gameObject, PoolManager.Object.CoverSegment);
        }
        PoolManager.GiveBack(gameObject, PoolManager.Object.OverlayNode);
    }

    /// <summary>
    /// With remove set, the children are cleared through UIUtils; otherwise each first child goes
    /// back to the pool. The loop relies on childCount dropping and stops after 2000 passes.
    /// </summary>
    protected virtual void clearOverlay(bool remove = false) {
        if (remove) {
            UIUtils.ClearChildren(iconParent);
        }
        else {
            int counter = 0;
            while (iconParent.childCount > 0) {
                PoolManager.GiveBack(iconParent.GetChild(0).gameObject, PoolManager.Object.CoverSegment);
                counter++;
                if (counter > 2000) { break; }
            }
        }

    }

    void refreshCover() {
        // Any old segments go back to the pool first, then one pooled segment is made per entry in
        // AllCover.
        clearOverlay();
        if (Cover != null && Cover.AllCover != null) {
            foreach (var c in Cover.AllCover) {
                var segment = PoolManager.Instantiate(segmentPrefab, PoolManager.Object.CoverSegment, iconParent, Vector3.zero).GetComponent<CoverSegment>();
                segment.SetCover(c);
            }
        }

        // The collider is added on first use and then only resized, and the hover bounds are read
        // from it.
        var collider = gameObject.GetComponent<BoxCollider2D>();
        if (collider == null) {
            collider = gameObject.AddComponent<BoxCollider2D>();
        }
        collider.size = new Vector2(2f, 2f);
        hoverBounds = collider.bounds;

        highlight(false);
    }

    void refreshBg() {
        // The move value is clamped to the color table. For example, with a four-color table a
        // value of 7 uses index 3 and stays opaque. A value of 4 is drawn transparent.
        var moveIndex = Mathf.Clamp(MoveOverlay, 0, moveColors.Length - 1);
        bgGoal = MoveOverlay != 4 ?
            moveColors[moveIndex]
            :
            Utils.GetColorTransparent(moveColors[moveIndex]);

        bg.sprite = tiles[Neighbors].Sprite;
        bg.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, tiles[Neighbors].Angle));
    }

    bool turnOffHighlightTrigger;
    const float delay = .2f;
    /// <summary>
    /// Also arms the trigger that postpones the coroutine's own re-check.
    /// </summary>
    public void UpdateHighlight() {
        if (isHighlighted != shouldHighlight) {
            highlight(shouldHighlight);
        }
        turnOffHighlightTrigger = true;
    }

    /// <summary>
    /// After the single-frame yield the loop goes on to the timer whether or not the trigger was
    /// set, so each pass runs a 0.2 second window.
    /// </summary>
    IEnumerator pollTurnOffHighlight() {
        while (true) {
            if (!turnOffHighlightTrigger) {
                yield return null;
            }

            turnOffHighlightTrigger = false;
            var elapsed = 0f;
            var trigger = false;
            while (elapsed < delay) {
                elapsed += Time.deltaTime;
                if (turnOffHighlightTrigger) {
                    trigger = true;
                    break;
                }
                yield return null;
            }

            // No call came in the window, so the node re-checks itself; that call sets the trigger
            // again.
            if (!trigger) {
                UpdateHighlight();
            }
        }
    }

    void highlight(bool fadeIn) {
        // Sends Highlight to every component under iconParent; those without a receiver are
        // skipped.
        iconParent.BroadcastMessage("Highlight", fadeIn, SendMessageOptions.DontRequireReceiver);
        isHighlighted = fadeIn;
    }

    class Autotile {
        public Sprite Sprite;
        public float Angle;
    }

    /// <summary>
    /// Keys 0 to 15 use the lower four bits only. Higher keys add one or more of 16, 32, 64 and 128
    /// to select corner sprites; for example 31 is 15 plus 16, and 255 sets all eight bits.
    /// Rotations of -270 and 90 degrees give the same result.
    /// </summary>
    void buildMoveTileset() {
        tiles = new Dictionary<int, Autotile> {
            { 0, new Autotile { Sprite = walkNone, Angle = 180f } },
            { 1, new Autotile { Sprite = walkW, Angle = 90f } },
            { 2, new Autotile { Sprite = walkW, Angle = 0f } },
            { 3, new Autotile { Sprite = walkWS, Angle = 0f } },
            { 4, new Autotile { Sprite = walkW, Angle = 180f } },
            { 5, new Autotile { Sprite = walkWS, Angle = 90f } },
            { 6, new Autotile { Sprite = walkEW, Angle = 0f } },
            { 7, new Autotile { Sprite = walkEWS, Angle = 0f } },
            { 8, new Autotile { Sprite = walkW, Angle = -90f } },
            { 9, new Autotile { Sprite = walkEW, Angle = -90f } },
            { 10, new Autotile { Sprite = walkWS, Angle = -90f } },
            { 11, new Autotile { Sprite = walkEWS, Angle = -90f } },
            { 12, new Autotile { Sprite = walkWS, Angle = 180f } },
            { 13, new Autotile { Sprite = walkEWS, Angle = 90f } },
            { 14, new Autotile { Sprite = walkEWS, Angle = 180f } },
            { 15, new Autotile { Sprite = walkNEWS, Angle = 180f } },

            // Corner Tiles
            { 31, new Autotile { Sprite = walkNEWS_CornerSW, Angle = 0f } },
            { 27, new Autotile { Sprite = walkNWS_CornerSW, Angle = 0f } },
            { 23, new Autotile { Sprite = walkEWS_CornerSW, Angle = 0f } },
            { 19, new Autotile { Sprite = walkWS_CornerSW, Angle = 0f } },

            { 47, new Autotile { Sprite = walkNEWS_CornerSW, Angle = -90f } },
            { 43, new Autotile { Sprite = walkEWS_CornerSW, Angle = -90f } },
            { 46, new Autotile { Sprite = walkNWS_CornerSW, Angle = -90f } },
            { 42, new Autotile { Sprite = walkWS_CornerSW, Angle = -90f } },

            { 79, new Autotile { Sprite = walkNEWS_CornerSW, Angle = 90f } },
            { 77, new Autotile { Sprite = walkEWS_CornerSW, Angle = 90f } },
            { 71, new Autotile { Sprite = walkNWS_CornerSW, Angle = 90f } },
            { 69, new Autotile { Sprite = walkWS_CornerSW, Angle = 90f } },

            { 143, new Autotile { Sprite = walkNEWS_CornerSW, Angle = 180f } },
            { 141, new Autotile { Sprite = walkNWS_CornerSW, Angle = 180f } },
            { 142, new Autotile { Sprite = walkEWS_CornerSW, Angle = 180f } },
            { 140, new Autotile { Sprite = walkWS_CornerSW, Angle = 180f } },

            // SWSE corners
            { 95, new Autotile { Sprite = walkNEWS_CornerSWSE, Angle = 0f } },
            { 63, new Autotile { Sprite = walkNEWS_CornerSWSE, Angle = -90f } },
            { 175, new Autotile { Sprite = walkNEWS_CornerSWSE, Angle = -180f } },
            { 207, new Autotile { Sprite = walkNEWS_CornerSWSE, Angle = -270f } },

            { 87, new Autotile { Sprite = walkEWS_CornerSWSE, Angle = 0f } },
            { 59, new Autotile { Sprite = walkEWS_CornerSWSE, Angle = -90f } },
            { 174, new Autotile { Sprite = walkEWS_CornerSWSE, Angle = -180f } },
            { 205, new Autotile { Sprite = walkEWS_CornerSWSE, Angle = -270f } },

            // SWNE corners

            { 159, new Autotile { Sprite = walkNEWS_CornerSWNE, Angle = 0f } },
            { 111, new Autotile { Sprite = walkNEWS_CornerSWNE, Angle = -90f } },


            // 3 corners
            { 127, new Autotile { Sprite = walkNEWS_Corner3, Angle = 270f } },
            { 191, new Autotile { Sprite = walkNEWS_Corner3, Angle = 180f } },
            { 223, new Autotile { Sprite = walkNEWS_Corner3, Angle = 0f } },
            { 239, new Autotile { Sprite = walkNEWS_Corner3, Angle = 90f } },

            // All
            { 255, new Autotile { Sprite = walkNEWS_CornerAll, Angle = 0f } },
        };
    }
}
