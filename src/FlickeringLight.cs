/*
 * Gives every child sprite a random power flicker. After a quiet spell of 8 to 20 seconds, all
 * lights drop to black and come back in short bursts, then stay on until the next spell. Awake
 * records each renderer's starting color so that the coroutine started in Start can restore it.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class FlickeringLight : UnityEngine.MonoBehaviour
{
    enum State
    {
        On,
        Off
    }
    private UnityEngine.SpriteRenderer[] lights;
    private Dictionary<UnityEngine.SpriteRenderer, UnityEngine.Color> originalColors;

    private void Awake()
    {
        lights = GetComponentsInChildren<UnityEngine.SpriteRenderer>();
        originalColors = new Dictionary<UnityEngine.SpriteRenderer, UnityEngine.Color>();
        foreach (var light in lights)
        {
            originalColors.Add(light, light.color);
        }
    }

    private void Start()
    {
        StartCoroutine(flickerAllLights());
    }

    private System.Collections.IEnumerator flickerAllLights()
    {
        while (true)
        {
            yield return new UnityEngine.WaitForSeconds(UnityEngine.Random.Range(8f, 20f));
            flickerLights(State.Off);
            yield return new UnityEngine.WaitForSeconds(UnityEngine.Random.Range(0.01f, 0.4f));
            flickerLights(State.On);
            yield return new UnityEngine.WaitForSeconds(UnityEngine.Random.Range(0.01f, 0.4f));
            flickerLights(State.Off);
            // Random.Range with ints excludes the upper bound, so this picks 0, 1 or 2 and adds a
            // second on-off pair one time in three.
            if (UnityEngine.Random.Range(0, 3) == 0)
            {
                yield return new UnityEngine.WaitForSeconds(UnityEngine.Random.Range(0.01f, 0.4f));
                flickerLights(State.On);
                yield return new UnityEngine.WaitForSeconds(UnityEngine.Random.Range(0.01f, 0.4f));
                flickerLights(State.Off);
            }
            yield return new UnityEngine.WaitForSeconds(UnityEngine.Random.Range(0.01f, 0.4f));
            flickerLights(State.On);
        }
        // ReSharper disable once FunctionNeverReturns
    }

    /// <summary>
    /// Each change is a 0.1-second DOTween fade rather than an instant switch. On fades back to the
    /// color saved in Awake for that renderer.
    /// </summary>
    private void flickerLights(State state)
    {
        foreach (UnityEngine.SpriteRenderer light in lights)
        {
            if (state == State.Off)
            {
                light.DOColor(UnityEngine.Color.black, 0.1f);
            }
            else
            {
                light.DOColor(originalColors[light], 0.1f);
            }
        }
    }
}
