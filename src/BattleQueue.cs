/*
 * Shows the battle turn order as a grid of character cards that are created once and then shown or
 * hidden through their CanvasGroup alpha instead of being rebuilt. preload destroys the grid's
 * children except the shared enemy placeholder, adds one card per team member, and sets
 * CardsPopulating while it runs. updateQueue walks BattleManager.ParticipantsQueue in order,
 * reorders visible player cards and a single enemy placeholder to match, hides dead characters,
 * and sizes the defer glyph to span the players who act before the first enemy. Battle events
 * drive it, and so does Update when it notices a change in the queue's length.
 */
using GameEvents;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class BattleQueue : ItemGrid
{
    [SerializeField] private GameObject hiddenEnemy;
    [SerializeField] private RectTransform deferUIGlyphRt;

    /// <summary>
    /// True from the start of preload until its cards and the enemy placeholder are in place.
    /// </summary>
    public static bool CardsPopulating;

    private CanvasGroup deferCG;
    private CanvasGroup hiddenEnemyCard;
    /// <summary>
    /// One card per character, kept across updates; the enemy placeholder is not stored here.
    /// </summary>
    private Dictionary<Character, CanvasGroup> reusableCards = new Dictionary<Character, CanvasGroup>();

    /// <summary>
    /// Number of visible living player cards that come before the first living enemy in the queue;
    /// used to size the defer glyph.
    /// </summary>
    private int playerCount;
    private GridLayoutGroup queueGrid;
    /// <summary>
    /// Queue length seen at the last updateQueue, which Update compares against to detect additions
    /// or removals.
    /// </summary>
    private int currentParticipantsCount;

    private bool canDefer
    {
        get { return !DialogDisplayUI.Open && BattleManager.CanDefer; }
    }

    private bool isDeferVisible
    {
        // Visible means an alpha of approximately 1; with no CanvasGroup it reads as false and
        // setting it does nothing.
        get { return deferCG && Utils.Approximately(deferCG.alpha, 1); }
        set
        {
            if (deferCG)
            {
                deferCG.alpha = value ? 1 : 0;
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();

        if (deferUIGlyphRt)
        {
            deferCG = UIUtils.GetOrAddComponent<CanvasGroup>(deferUIGlyphRt.gameObject);
        }

        // The defer glyph starts hidden until updateQueue decides whether deferring is allowed.
        isDeferVisible = false;

        if (parent)
        {
            queueGrid = parent.GetComponentInChildren<GridLayoutGroup>();
        }
    }

    private void OnEnable()
    {
        Events.instance.AddListener<UpdatedParticipantsEvent>(onUpdateParticipants);
        Events.instance.AddListener<StartMoveEvent>(onStartMove);
        Events.instance.AddListener<DeathEvent>(onDeath);
        Events.instance.AddListener<PreloadBattleCards>(onPreloadBattleCards);
        Events.instance.AddListener<DeferTurnEvent>(onDeferTurn);
        Events.instance.AddListener<AddCompanionEvent>(onAddCompanion);
        Events.instance.AddListener<HideCharacterEvent>(onHideCharacter);
    }

    private void OnDisable()
    {
        Events.instance.RemoveListener<UpdatedParticipantsEvent>(onUpdateParticipants);
        Events.instance.RemoveListener<StartMoveEvent>(onStartMove);
        Events.instance.RemoveListener<DeathEvent>(onDeath);
        Events.instance.RemoveListener<PreloadBattleCards>(onPreloadBattleCards);
        Events.instance.RemoveListener<DeferTurnEvent>(onDeferTurn);
        Events.instance.RemoveListener<AddCompanionEvent>(onAddCompanion);
        Events.instance.RemoveListener<HideCharacterEvent>(onHideCharacter);
    }

    private void Update()
    {
        // Polls for queue length changes that arrive without an event; reorders that keep the same
        // length are left to the event handlers.
        if (currentParticipantsCount != BattleManager.ParticipantsQueue.Count)
        {
            updateQueue();
        }
    }

    private void onHideCharacter(HideCharacterEvent e)
    {
        // Destroys the card and forgets it, so a later addCardToQueue for the same character
        // creates a fresh one.
        if(e.Character != null && reusableCards.ContainsKey(e.Character))
        {
            CanvasGroup canvasGroup = reusableCards[e.Character];
            reusableCards.Remove(e.Character);

            Destroy(canvasGroup.gameObject);
        }
    }

    private void onAddCompanion(AddCompanionEvent e)
    {
        // The companion card is added hidden and is revealed only by the delayed updateQueue, once
        // the queue should contain it.
        addCardToQueue(e.Character);
        hideCard(e.Character);

        StartCoroutine(updateDelayed());
    }

    private void onPreloadBattleCards(PreloadBattleCards e)
    {
        StartCoroutine(preload());
    }

    private void onDeferTurn(DeferTurnEvent e)
    {
        updateQueue();
    }

    private void onStartMove(StartMoveEvent e)
    {
        updateQueue();
    }

    private void onDeath(DeathEvent e)
    {
        updateQueue();
    }

    private void onUpdateParticipants(UpdatedParticipantsEvent e)
    {
        updateQueue();
    }

    private GameObject addCardToQueue(Character character)
    {
        // Null or already-carded characters get no new card, and null is returned.
        if (character != null && !reusableCards.ContainsKey(character))
        {
            GameObject card = addToGrid();

            // The card's own components receive the character through SetCharacter.
            card.SendMessage("SetCharacter", character);

            reusableCards.Add(character, UIUtils.GetOrAddComponent<CanvasGroup>(card));

            return card;
        }

        return null;
    }

    protected override void clearGrid(bool remove = false)
    {
        //intentionally empty
        //don't wanna destroy the objects, just hide them so that we can reuse them
    }

    private void showEnemy(bool show = true)
    {
        if(hiddenEnemyCard)
        {
            hiddenEnemyCard.alpha = show ? 1 : 0;
            hiddenEnemyCard.interactable = show;

            // Moving to the last sibling places it after cards shown earlier in the same pass,
            // which is how the grid order comes to follow the queue order.
            hiddenEnemyCard.transform.SetAsLastSibling();
        }
    }

    private void hideEnemy()
    {
        showEnemy(false);
    }
    private void showCard(Character character, bool show = true)
    {
        // Characters without a card are ignored.
        if (reusableCards.ContainsKey(character))
        {
            reusableCards[character].alpha = show ? 1 : 0;
            reusableCards[character].interactable = show;

            reusableCards[character].transform.SetAsLastSibling();
        }
    }

    private void hideCard(Character character)
    {
        showCard(character, false);
    }

    private void showDeferGlyph()
    {
        // Reset to hidden first so that the comparison below is true exactly when deferring is
        // allowed.
        isDeferVisible = false;

        if (isDeferVisible != canDefer)
        {
            isDeferVisible = canDefer;

            if (canDefer)
            {
                // Width covers playerCount cells plus their spacing; for example, 3 players with
                // 100-wide cells and 10 spacing give 3*100 + 3*10 = 330.
                deferUIGlyphRt.sizeDelta = new Vector2((playerCount * queueGrid.cellSize.x) + (playerCount * queueGrid.spacing.x), deferUIGlyphRt.sizeDelta.y);
            }
        }
    }

    private IEnumerator updateDelayed()
    {
        // Waits half a second before rebuilding the order.
        yield return new WaitForSeconds(0.5f);
        updateQueue();
    }

    private IEnumerator preload()
    {
        CardsPopulating = true;

        //clear
        foreach (Transform child in parent)
        {
            // The enemy placeholder survives because it is reparented and reused below.
            if (child.gameObject != hiddenEnemy)
                Destroy(child.gameObject);
        }
        reusableCards.Clear();

        foreach (Character character in GameState.Team)
        {
            addCardToQueue(character);

            // Creates one card per frame, spreading the work across frames.
            yield return null;
        }

        yield return null;

        hiddenEnemyCard = UIUtils.GetOrAddComponent<CanvasGroup>(hiddenEnemy);
        // Placing the placeholder under the grid parent puts it among the cards; it starts hidden.
        hiddenEnemy.transform.SetParent(parent);

        hideEnemy();

        CardsPopulating = false;
    }

    private bool canAdd(Character character)
    {
        // Enemies qualify only while visible and alive; any other non-null character always
        // qualifies, and null never does.
        if (character != null && character.CompareTag("Enemy"))
        {
            return character.IsVisible && !character.Dead;
        }
        else if (character != null)
        {
            return true;
        }

        return false;
    }

    private void updateQueue()
    {
        bool enemyFound = false;
        bool playerFinished = false;

        List<Character> hide = new List<Character>();

        playerCount = 0;

        // Order matters here: each shown card moves to the end, so after the loop the visible
        // cards follow the queue order.
        foreach (Character character in BattleManager.ParticipantsQueue)
        {
            // playerCount stops growing once the first living enemy has been seen.
            if (character.IsPlayerCharacter && !character.Dead && reusableCards.ContainsKey(character) && character.IsVisible)
            {
                showCard(character);

                if (!enemyFound && !playerFinished)
                {
                    playerCount++;
                }
            }
            else if (!character.Dead && !enemyFound && character.IsEnemyCharacter)
            {
                // Only the first living enemy in the queue is represented, by the single
                // placeholder card; the CanvasGroup argument converts to true when it exists.
                showEnemy(hiddenEnemyCard);

                enemyFound = true;
            }
        }

        currentParticipantsCount = BattleManager.ParticipantsQueue.Count;

        // Dead characters lose their card's visibility even if the loop above skipped them.
        hide.AddRange(reusableCards.Keys.Where(c => c.Dead));

        foreach (Character character in hide)
        {
            hideCard(character);
        }

        // With no living enemy in the queue, the placeholder is hidden.
        if (!enemyFound)
        {
            hideEnemy();
        }

        showDeferGlyph();
    }

    private void showCharacterSwitchTip()
    {
        // Raises the character-switching tutorial only outside the tutorial scene, at high alert,
        // and when a defer is possible.
        if (!GameManager.IsTutorialScene && AlertLevelManager.currentLevel == AlertLevel.High && canDefer)
        {
            Events.instance.Raise(new ShowTutorialBoxEvent() { Key = "CharacterSwitching" });
        }
    }
}
