/*
 * Keeps one loading overlay alive across scene loads. A ShowLoadingEvent shows it and a
 * ClearLoadingEvent hides it, through the base Modal's modalVisible flag. The listeners are added
 * in OnEnable and removed in OnDisable.
 */
using UnityEngine;

public class LoadingModal : Modal
{
    private GameObject arenaLoading = null;
    public static bool Ready { get; private set; }
    protected override void Awake()
    {
        base.Awake();
        DontDestroyOnLoad(gameObject);
        // Ready has a private setter, so only this class sets it. Other code can read it to learn
        // that the modal has woken.
        Ready = true;
    }

    protected override void OnEnable()
    {
        GameEvents.Events.instance.AddListener<GameEvents.ClearLoadingEvent>(onClearLoading);
        GameEvents.Events.instance.AddListener<GameEvents.ShowLoadingEvent>(onShowLoading);
    }

    protected override void OnDisable()
    {
        GameEvents.Events.instance.RemoveListener<GameEvents.ClearLoadingEvent>(onClearLoading);
        GameEvents.Events.instance.RemoveListener<GameEvents.ShowLoadingEvent>(onShowLoading);
    }
    private void Start()
    {
    }

    private void onShowLoading(GameEvents.ShowLoadingEvent e)
    {
        modalVisible = true;
    }

    private void onClearLoading(GameEvents.ClearLoadingEvent e)
    {
        modalVisible = false;
    }
}
