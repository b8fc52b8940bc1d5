/*
 * Pulses a selection outline forever by yoyo-tweening its scale. The tween starts at the end of
 * the frame after enable and is killed by its id on disable.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

public class ControllerSelectionDisplay : MonoBehaviour {

    RectTransform rt;
    Transform originalParent;

    void Awake () {
        rt = GetComponent<RectTransform>();
	}

    void OnEnable() {
       StartCoroutine(startAnim());
    }

    void OnDisable() {
        DOTween.Kill(this);
    }

    IEnumerator startAnim() {
        yield return new WaitForEndOfFrame();
        if(gameObject.activeInHierarchy) {
            rt.localScale = new Vector3(1f, 1f, 1f);
            rt.DOScale(getDimensionScale(), 0.3f).SetId(this).SetLoops(-1, LoopType.Yoyo);
        }
    }

    Vector3 getDimensionScale() {
        return new Vector3(getDimensionScale(rt.rect.width), getDimensionScale(rt.rect.height), 1f);
    }

    float getDimensionScale(float value) {
        // Grows each side by about 6 units regardless of size: a width of 60 scales to 1.1 and a
        // width of 120 to 1.05.
        return 1f + (6f / value);
    }
}
