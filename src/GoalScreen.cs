/*
 * Plays a staged reveal of an achieved goal: all parts start hidden, then SetGoal shows them one
 * after another on a timer. Each stage is optional and gets the goal through SendMessage where it
 * shows details.
 */
using System.Collections;
using UnityEngine;

public class GoalScreen : MonoBehaviour
{

    [SerializeField]
    private GameObject title;
    [SerializeField]
    private GameObject box;
    [SerializeField]
    private GameObject success;
    [SerializeField]
    private GameObject next;
    [SerializeField]
    private GameObject button;

    private void Awake()
    {
        // Hidden on wake so nothing shows before SetGoal starts the sequence.
        if (title)
        {
            title.SetActive(false);
        }
        if (box)
        {
            box.SetActive(false);
        }
        if (success)
        {
            success.SetActive(false);
        }
        if (next)
        {
            next.SetActive(false);
        }
        if (button)
        {
            button.SetActive(false);
        }
    }

    public void SetGoal(Objective goal)
    {
        StartCoroutine(animateGoal(goal));
    }
    /// <summary>
    /// Timeline from the call: title at 0.5 s, box at 1 s, success at 3 s, then next and button
    /// together at 4 s. Calling SetGoal again starts a second sequence that runs alongside the
    /// first.
    /// </summary>
    private IEnumerator animateGoal(Objective goal)
    {
        yield return new WaitForSeconds(0.5f);
        if (title)
        {
            title.SetActive(true);
        }
        yield return new WaitForSeconds(0.5f);
        if (box)
        {
            box.SetActive(true);
            box.SendMessage("SetGoal", goal);
        }
        yield return new WaitForSeconds(2f);
        if (success)
        {
            success.SetActive(true);
            success.SendMessage("SetGoal", goal);
        }
        yield return new WaitForSeconds(1f);
        if (next)
        {
            next.SetActive(true);
        }
        if (button)
        {
            button.SetActive(true);
        }
    }
}
