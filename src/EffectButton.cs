/// <summary>
/// Invokes the OnClick delegate only when it is assigned and the button is interactable.
/// </summary>
public class EffectButton : ButtonUI {
    protected override void onClick() {
        if (OnClick != null && Interactable) {
            OnClick();
        }
    }
}
