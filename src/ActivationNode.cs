/*
 * Represents a scene object that the player toggles once. A node tagged as a lock starts on; any
 * other node starts on or off according to the current scenario's default. While enabled it
 * listens for unlockable registrations and scene starts, and only lock nodes keep the
 * registrations. Activate flips the state, raises an unlock event for every registered unlockable,
 * plays the matching clip and then refreshes child particles and lights through setState, which
 * Start and every scene start also call.
 */
using System.Collections.Generic;
using UnityEngine;
using GameEvents;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// This is goal object, or lock that needs to be opened to finish a scene.
/// </summary>
public class ActivationNode : MonoBehaviour, IActivateable
{
    [SerializeField] private AudioClip onClip;
    [SerializeField] private AudioClip offClip;

    private List<IUnlockable> unlockables;
    private MissionManager mgr;
    private bool activated;
    private bool defaultState;
    private LightSource[] lights;
    private ParticleSystem[] particles;

    /// <summary>
    /// Runs before OnEnable, so the unlockables list exists before any registration event can
    /// arrive; both flags start equal, which is what lets CanActivate allow the first toggle.
    /// </summary>
    private void Awake()
    {
        if (IsLock)
        {
            activated = true;
            defaultState = true;
        }
        else
        {
            activated = GameState.CurrentMission.Scenario.NodeDefaultState == Scenario.NodeDefault.Enabled;
            defaultState = GameState.CurrentMission.Scenario.NodeDefaultState == Scenario.NodeDefault.Enabled;
        }

        unlockables = new List<IUnlockable>();
        lights = GetComponentsInChildren<LightSource>();
        particles = GetComponentsInChildren<ParticleSystem>();
    }

    private void OnEnable()
    {
        Events.instance.AddListener<UnlockableRegisterEvent>(onUnlockableRegister);
        Events.instance.AddListener<SceneStartEvent>(onSceneStart);
    }

    private void OnDisable()
    {
        Events.instance.RemoveListener<UnlockableRegisterEvent>(onUnlockableRegister);
        Events.instance.RemoveListener<SceneStartEvent>(onSceneStart);
    }

    // Use this for initialization
    private void Start()
    {
        // Looked up here rather than in Awake; CanActivate reads it for goal nodes, so a goal
        // needs a MissionManager in the scene.
        mgr = FindObjectOfType<MissionManager>();
        setState();
    }

    private void onUnlockableRegister(UnlockableRegisterEvent e)
    {
        if (IsLock)
        {
            unlockables.Add(e.Unlockable);
        }
    }

    private void onSceneStart(SceneStartEvent e)
    {
        setState();
    }

    #region IActivateable
    public bool IsGoal { get { return CompareTag("Mission/Goal"); } }
    public bool IsLock { get { return CompareTag("Mission/Unlock"); } }
    public bool IsActivated { get { return activated; } }
    public bool IsStateChanged { get { return activated != defaultState; } }
    public Vector3 Position { get { return transform.position; } }

    /// <summary>
    /// True only while the state still equals its starting value, so each node toggles once: a lock
    /// that starts on can be switched off but never back on. Goals also need the mission manager's
    /// permission.
    /// </summary>
    public bool CanActivate
    {
        get
        {
            // check if goal can activate and if this object's current and default states are the same
            if (!IsGoal) return activated == defaultState; // not goal and alredy inactive/activated
            Debug.LogFormat("CanActivate? goal {0} mgr {1} default {2}", IsGoal, mgr.CanActivateGoal, activated == defaultState);
            return activated == defaultState && mgr.CanActivateGoal;
        }
    }

    public void Activate()
    {
        if (CanActivate)
        {
            activated = !activated;

            // Raised whichever way the state flipped; on a non-lock node the list stays empty, so
            // nothing is raised.
            foreach (var u in unlockables)
            {
                Events.instance.Raise(new UnlockableUnlockedEvent { Unlockable = u });
            }

            if (onClip && activated)
            {
                SoundManager.PlayClip(onClip);
            }
            else if (offClip && !activated)
            {
                SoundManager.PlayClip(offClip);
            }
            setState();
        }
    }

    private void setState()
    {
        foreach (var ps in particles)
        {
            if (activated)
                ps.Play();
            else
                ps.Stop();
        }

        foreach (var light in lights)
        {
            light.enabled = activated;
        }
    }
    #endregion
}
