/*
 * After a two-second delay, places the box relative to each direct child of relativeParent in turn
 * through BoxAutoPosition.New. It waits three seconds between children and repeats the cycle
 * forever.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TestBoxPosition : MonoBehaviour {

    public RectTransform box;
    public RectTransform relativeParent;

    void Start() {
        StartCoroutine(moveBox());
    }

    IEnumerator moveBox() {

        yield return new WaitForSeconds(2f);

        while (true) {
            foreach (RectTransform relativeTo in relativeParent) {
                BoxAutoPosition.New(relativeTo, box, relativeParent);
                yield return new WaitForSeconds(3f);
            }
        }
    }
}
