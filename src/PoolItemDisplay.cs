/*
 * Shows a pool entry's name, original count and current count in three text fields. Each
 * write-only property ignores its value when its matching text field is not assigned.
 */
using UnityEngine;
using TMPro;

public class PoolItemDisplay : MonoBehaviour {

    [SerializeField]
    TextMeshProUGUI nameDisplay;

    [SerializeField]
    TextMeshProUGUI origDisplay;

    [SerializeField]
    TextMeshProUGUI currentDisplay;

    public string Name {
        set {
            if (nameDisplay) {
                nameDisplay.text = value;
            }
        }
    }

    public int Original {
        set {
            if (origDisplay) {
                origDisplay.text = value.ToString();
            }
        }

    }

    public int Current {
        set {
            if (currentDisplay) {
                currentDisplay.text = value.ToString();
            }
        }
    }
}
