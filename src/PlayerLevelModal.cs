/*
 * Announces a change in the player's level as a modal with the new level and a shaking confirm
 * button. A LevelUpPlayerEvent opens it and stores the event's confirm callback. Clicking the
 * button runs that callback and hides the modal.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;


public class PlayerLevelModal : Modal
{
    [SerializeField]
    private TextMeshProUGUI messageDisplay;
    [SerializeField]
    private TextMeshProUGUI levelDisplay;
    [SerializeField]
    private Button button;

    /// <summary>
    /// The callback from the last level event; replaced by each new event.
    /// </summary>
    private Action onComplete;

    protected override void Awake()
    {
        if (button)
        {
            // The listener is added before the base Awake.
            button.onClick.AddListener(onClick);
        }
        base.Awake();
    }
    protected override void OnEnable()
    {
        GameEvents.Events.instance.AddListener<GameEvents.LevelUpPlayerEvent>(onLevelUpPlayer);
        base.OnEnable();
    }
    protected override void OnDisable()
    {
        GameEvents.Events.instance.RemoveListener<GameEvents.LevelUpPlayerEvent>(onLevelUpPlayer);
        base.OnDisable();
    }
    private void onLevelUpPlayer(GameEvents.LevelUpPlayerEvent e)
    {
        modalVisible = true;
        if (modalVisible)
        {
            onComplete = e.OnConfirm;
            // Compares the event's previous level with the current one: previous 3 and current 4
            // reads as a promotion to 4; an equal or higher previous level reads as a demotion.
            if (e.Previous < GameState.instance.Stats.Level)
            {
                messageDisplay.text = "You have been promoted to Level";
                levelDisplay.text =  GameState.instance.Stats.Level.ToString();
            }
            else
            {
                messageDisplay.text = "You have been demoted to Level";
                levelDisplay.text = GameState.instance.Stats.Level.ToString();
            }
            // Shakes the button's anchored position for one second at strength 6; -1 loops tell
            // DOTween to repeat it with no end.
            button.gameObject.GetComponent<RectTransform>().DOShakeAnchorPos(1f, 6f).SetLoops(-1);
        }
    }
    private void onClick()
    {
        // The stored callback runs before the modal hides; with no callback the click only hides
        // it.
        if (onComplete != null)
        {
            onComplete();
        }
        modalVisible = false;
    }   
}
