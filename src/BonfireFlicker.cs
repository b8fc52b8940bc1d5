/*
 * Drives a looping flicker on an Animator by toggling its "Flicker" bool. After a random 2 to 5
 * second pause, it pulses the bool on, off and on in 0.15 second steps, then holds the last pulse
 * a little longer.
 */
using System.Collections;
using UnityEngine;

public class BonfireFlicker : MonoBehaviour
{
    [SerializeField]
    private Animator anim;

    private bool flicker { set { if (anim != null) anim.SetBool("Flicker", value); } }

    private void Start()
    {
        if (anim == null)
        {
            anim = GetComponentInChildren<Animator>();
        }

        StartCoroutine(flickerLight());

    }

    private IEnumerator flickerLight()
    {
        var flickerYield = new WaitForSeconds(0.15f);
        while (true)
        {
            yield return new WaitForSeconds(Random.Range(2f, 5f));
            flicker = true;
            yield return flickerYield;
            flicker = false;
            yield return flickerYield;
            flicker = true;
            // The last pulse lasts 0.1875 to 0.3 seconds, which is 0.15 times a factor from 1.25
            // to 2.
            yield return new WaitForSeconds(0.15f * Random.Range(1.25f, 2f));
            flicker = false;
        }
    }
}
