/*
 * A single-button alert. PopulateModal stores the message, the button label and an optional
 * callback. Clicking the button runs that callback and then clears modalVisible. ModalStacking is
 * added at Start, and Update calls makeActive every frame.
 */
using UnityEngine;
using TMPro;

public class AlertModal : Modal
{
    [SerializeField] private TextMeshProUGUI alertMessage = null;
    [SerializeField] private ButtonUI alertClear = null;
    [SerializeField] private TextMeshProUGUI alertClearMessage = null;
    private System.Action alertCallback = null;

    private void Start()
    {
        alertClear.OnClick = clickAlertButton;
        gameObject.AddComponent<ModalStacking>();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        modalVisible = true;
    }

    void Update()
    {
        makeActive();
    }

    public void PopulateModal(System.Action messageDelegate, string messageText, string buttonText = "OK")
    {
        alertCallback = messageDelegate;
        alertMessage.text = messageText;
        alertClearMessage.text = buttonText;
    }

    private void clickAlertButton()
    {
        // A null callback is skipped, so the button still hides the modal when none was given.
        System.Action localCallback = alertCallback;
        if (localCallback != null)
            localCallback();
        modalVisible = false;
    }
}
