/*
 * A grid button that opens one character screen and shows as selected while that screen is
 * showing. While it is enabled it listens for ShowScreenEvent, and a click raises the same event
 * for its own target. This keeps every button's selected state matched to the current screen. It
 * also records itself as its parent panel's default selection, so focus returns to the last button
 * used.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CharacterNavigationButton : ButtonUI
{
    [SerializeField]
    private Image icon;
    [SerializeField]
    private TextMeshProUGUI displayName;

    private CharacterScreensManager.Screen target;
    private CharacterNavigationAsset asset;

    private UIPanel panel;
    public CharacterNavigationAsset Asset
    {
        // Copies the target out of the asset and fills the optional icon and label.
        set
        {
            asset = value;
            target = value.Target;
            if (icon)
            {
                icon.sprite = value.Icon;
            }
            if (displayName)
            {
                displayName.text = value.Name;
            }
        }
    }
    protected override void Awake()
    {
        base.Awake();
    }
    protected override void OnEnable()
    {
        base.OnEnable();
        // Subscribed only while enabled and removed in OnDisable, so a disabled button does not
        // update its selection state.
        GameEvents.Events.instance.AddListener<GameEvents.ShowScreenEvent<CharacterScreensManager.Screen>>(onShowScreen);
    }
    protected override void OnDisable()
    {
        base.OnDisable();
        GameEvents.Events.instance.RemoveListener<GameEvents.ShowScreenEvent<CharacterScreensManager.Screen>>(onShowScreen);
    }
    private void Start()
    {
        // Finds the UIPanel that CharacterNavigation adds to the grid object; the lookup is done
        // in Start, after the parent's Awake has added it.
        panel = GetComponentInParent<UIPanel>();
    }
    protected override void onClick()
    {
        // A None target raises no event, but the button still becomes the panel's default
        // selection.
        if (target != CharacterScreensManager.Screen.None)
        {
            GameEvents.Events.instance.Raise(new GameEvents.ShowScreenEvent<CharacterScreensManager.Screen> { Screen = target });
        }
        panel.defaultSelect = this.gameObject;
    }

    private void onShowScreen(GameEvents.ShowScreenEvent<CharacterScreensManager.Screen> e)
    {
        // Only the button whose target matches the shown screen is selected, and a None screen
        // deselects all of them.
        Selected = e.Screen != CharacterScreensManager.Screen.None && e.Screen == target;
    }
}
