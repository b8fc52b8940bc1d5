/*
 * After a serialized delay, fades the attached sprite to black and back again without end, each
 * half of the cycle taking flashTime seconds.
 */
using DG.Tweening;

public class FlashingLight : UnityEngine.MonoBehaviour
{
    [UnityEngine.SerializeField]
    private float delay;

    [UnityEngine.SerializeField]
    private float flashTime = 1f;

    private UnityEngine.SpriteRenderer light;

    private void Awake()
    {
        light = GetComponent<UnityEngine.SpriteRenderer>();
    }

    private void Start()
    {
        StartCoroutine(startFlashing());
    }

    private System.Collections.IEnumerator startFlashing()
    {
        yield return new UnityEngine.WaitForSeconds(delay);

        // A loop count of -1 repeats forever, and Yoyo plays every other pass in reverse, so the
        // color swings back to its start.
        light.DOColor(UnityEngine.Color.black, flashTime).SetLoops(-1, LoopType.Yoyo);
    }
}
