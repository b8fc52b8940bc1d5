/*
 * Bobs a UI element along one axis with a DOTween yoyo tween while it is enabled, and snaps it
 * back to its recorded start position when it is disabled.
 */
using DG.Tweening;
using UnityEngine;

public class Bounce : MonoBehaviour
{
    [SerializeField]
    private Direction direction;

    [SerializeField]
    private float amount = 20;

    private RectTransform rt;
    private Vector3 startLocation;

    private void Awake()
    {
        rt = GetComponent<RectTransform>();
        startLocation = rt.anchoredPosition;
    }

    private void OnEnable()
    {
        if (direction == Direction.Y)
        {
            // The tween id is this component, so OnDisable can kill just these tweens; -1 loops
            // repeats until killed, e.g. amount 20 moves 20 units out and back once a second.
            rt.DOAnchorPosY(startLocation.y + amount, 0.5f).SetLoops(-1, LoopType.Yoyo).SetId(this);
        }
        else
        {
            rt.DOAnchorPosX(startLocation.x + amount, 0.5f).SetLoops(-1, LoopType.Yoyo).SetId(this);
        }
    }

    private void OnDisable()
    {
        DOTween.Kill(this);
        rt.anchoredPosition = startLocation;
    }

    private enum Direction { X, Y };
}
