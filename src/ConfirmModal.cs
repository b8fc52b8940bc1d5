/*
 * A yes/no dialog: PopulateModal sets the text and a callback that receives true for yes and false
 * for no. Either answer clears modalVisible before invoking the callback. An optional close button
 * hides the modal without calling back, and a ShowCharacterEvent does the same. While enabled it
 * listens for that event and keeps the static IsOpen flag true.
 */
using UnityEngine;
using TMPro;
using GameEvents;
using static GameEvents.Events;

public class ConfirmModal : Modal
{
    /// <summary>
    /// Set true in OnEnable and false in OnDisable; it is shared by every instance, so it reflects
    /// whichever one changed state last.
    /// </summary>
    public static bool IsOpen = false;

    [SerializeField] private TextMeshProUGUI confirmMessage = null;
    [SerializeField] private ButtonUI confirmYes = null;
    [SerializeField] private ButtonUI confirmNo = null;
    [SerializeField] private ButtonUI close = null;
    [SerializeField] private TextMeshProUGUI confirmYesMessage = null;
    [SerializeField] private TextMeshProUGUI confirmNoMessage = null;
    private System.Action<bool> confirmCallback = null;

    private void Start()
    {
        if (confirmYes) confirmYes.OnClick = clickYesButton;
        if (confirmNo) confirmNo.OnClick = clickNoButton;
        if (close) close.OnClick = closeButton;
        gameObject.AddComponent<ModalStacking>();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        modalVisible = true;
        Events.instance.AddListener<ShowCharacterEvent>(onShowCharacter);
        IsOpen = true;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        Events.instance.RemoveListener<ShowCharacterEvent>(onShowCharacter);
        IsOpen = false;
    }

    void Update()
    {
        makeActive();
    }

    /// <summary>
    /// showClose decides whether the close button is shown, which also changes how closeModal
    /// treats a dismissal.
    /// </summary>
    public void PopulateModal(System.Action<bool> messageDelegate, string messageText, string yesButtonText = "", string noButtonText = "", bool showClose = false)
    {
        confirmCallback = messageDelegate;
        this.confirmMessage.text = messageText;
        confirmYesMessage.text = yesButtonText;
        confirmNoMessage.text = noButtonText;
        if (close) close.gameObject.SetActive(showClose);
    }

    private void clickYesButton()
    {
        modalVisible = false;
        confirmCallback(true);
    }

    private void clickNoButton()
    {
        modalVisible = false;
        confirmCallback(false);
    }

    private void closeButton()
    {
        modalVisible = false;
    }

    /// <summary>
    /// When no close button is shown, dismissing the panel counts as a no and the callback gets
    /// false; with it shown, dismissal gives no callback.
    /// </summary>
    protected override void closeModal(UIPanel p)
    {
        if (close == null || !close.gameObject.activeSelf)
            clickNoButton();
        base.closeModal(p);
    }

    void onShowCharacter(ShowCharacterEvent e)
    {
        closeButton();
    }
}
