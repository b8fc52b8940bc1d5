/*
 * Text label showing the number of points left, updated from each ChangeStatPointEvent while
 * enabled.
 */
using GameEvents;
using UnityEngine;

public class LevelUpPointsLeft : MonoBehaviour
{
    [SerializeField] private TMPro.TextMeshProUGUI pointsDisplay;

    // Use this for initialization
    void Awake()
    {
    }

    void OnEnable()
    {
        Events.instance.AddListener<ChangeStatPointEvent>(onChangePoints);
    }

    void OnDisable()
    {
        Events.instance.RemoveListener<ChangeStatPointEvent>(onChangePoints);
    }

    // Use this for initialization
    void Start()
    {
    }

    private void onChangePoints(ChangeStatPointEvent e)
    {
        // Changes raised while disabled are missed, so the label shows the last count received.
        pointsDisplay.text = e.PointsLeft.ToString();
    }
}
