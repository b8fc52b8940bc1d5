/*
 * Shows a character status's small icon, and ignores display items of any other type.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterStatusDisplay : MonoBehaviour {
    [SerializeField]
    private Image statIconSmall;

    public void SetCharacterStatus(CharacterStatus status) {
        if (statIconSmall != null) {
            statIconSmall.sprite = status.IconSmall;
        }
    }

    public void SetDisplayItem(IDisplay item) {
        if (item is CharacterStatus) {
            SetCharacterStatus(item as CharacterStatus);
        }
    }
}
