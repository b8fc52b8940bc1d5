/*
 * Keeps one spotlight sprite per entity, driven by spotlight on and off events. Turning a light on
 * instantiates the prefab under this object and fades it in from black. Turning it off drops the
 * entry and fades the sprite out before destroying it. Update moves each tracked sprite onto its
 * target's position every frame.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class Spotlights : MonoBehaviour
{
    public GameObject SpotlightPrefab;
    private List<SpotlightInfo> spotlights = new List<SpotlightInfo>();

    private void OnEnable()
    {
        GameEvents.Events.instance.AddListener<GameEvents.SpotlightOnEvent>(onSpotlightOn);
        GameEvents.Events.instance.AddListener<GameEvents.SpotlightOffEvent>(onSpotlightOff);
    }
    private void OnDisable()
    {
        GameEvents.Events.instance.RemoveListener<GameEvents.SpotlightOnEvent>(onSpotlightOn);
        GameEvents.Events.instance.RemoveListener<GameEvents.SpotlightOffEvent>(onSpotlightOff);
    }
    private void Update()
    {
        foreach (var spotlight in spotlights)
        {
            if (spotlight.Target != null)
            {
                spotlight.Renderer.transform.position = spotlight.Location;
            }
        }
    }

    private void onSpotlightOn(GameEvents.SpotlightOnEvent e)
    {
        if (e.Target != null)
            turnOnLight(e.Target);
    }
    private void onSpotlightOff(GameEvents.SpotlightOffEvent e)
    {
        if (e.Target != null)
            turnOffLight(e.Target);
    }

    private class SpotlightInfo
    {
        public SpriteRenderer Renderer;
        public IEntity Target;

        public Vector3 Location
        {
            get { return Target.Position; }
        }
    }

    private SpotlightInfo getLight(IEntity target)
    {
        // Targets are matched with ==, which on the interface type compares references. Returns
        // null when no entry matches.
        return spotlights.Where(s => s.Target == target).FirstOrDefault();
    }
    private void turnOnLight(IEntity target)
    {
        // A second on event for the same target only logs a warning.
        if (getLight(target) != null)
        {
            Debug.LogWarning(target + " already has a spotlight.");
            return;
        }
        var newSpotlight = Instantiate(SpotlightPrefab);
        newSpotlight.transform.SetParent(transform);
        SpriteRenderer spr = newSpotlight.GetComponent<SpriteRenderer>();
        // The prefab's color is read before the sprite is set to black, so the tween can fade back
        // to it. SetUpdate(true) makes the fade ignore Time.timeScale.
        Color col = spr.color;
        spotlights.Add(new SpotlightInfo { Renderer = spr, Target = target });
        spr.color = Color.black;

        spr.DOColor(col, 0.5f).SetUpdate(true);
    }
    private void turnOffLight(IEntity target)
    {
        var light = getLight(target);
        if (light == null)
        {
            Debug.LogWarning("unable to find spotlight for " + target);
            return;
        }

        // Removing the entry first stops Update from moving the fading sprite, and it lets a new
        // spotlight be turned on for the same target while the old one fades.
        spotlights.Remove(light);
        light.Renderer.DOColor(Color.black, 0.5f).SetUpdate(true).OnComplete(() =>
                {
                    Destroy(light.Renderer.gameObject);
                });
    }
}
