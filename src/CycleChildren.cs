/*
 * Shows this object's children one at a time in a loop. Each child stays visible for showFor
 * seconds, followed by a delayFor-second gap with nothing shown. Disabling stops the loop and
 * resets it to the first child.
 */
using UnityEngine;
using System.Collections;

public class CycleChildren : MonoBehaviour {

    [SerializeField]
    float showFor = 1;
    [SerializeField]
    float delayFor = 1;

    int childIndex = 0;

    void OnEnable() {
        // Started by name so OnDisable can stop it by the same name.
        StartCoroutine("cycleChildren");
    }

    void OnDisable() {
        StopCoroutine("cycleChildren");
        childIndex = 0;
    }

    IEnumerator cycleChildren() {
        // All children are hidden first, so only the current one is ever shown.
        foreach (Transform t in transform) {
            t.gameObject.SetActive(false);
        }
        while (true) {
            // GetChild throws if there are no children.
            transform.GetChild(childIndex).gameObject.SetActive(true);
            yield return new WaitForSeconds(showFor);
            transform.GetChild(childIndex).gameObject.SetActive(false);
            yield return new WaitForSeconds(delayFor);
            childIndex++;
            if (childIndex >= transform.childCount) {
                childIndex = 0;
            }
        }
    }
}
