/*
 * Shows an entity's name and passes the entity on, through SetEntity messages, to each listed
 * element. Elements that are null or inactive in the hierarchy are skipped.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EntityDisplay : MonoBehaviour {
    [SerializeField]
    TextMeshProUGUI nameDisplay;
    [SerializeField]
    GameObject[] elements;

    void Awake() {
    }

    void OnEnable() {
    }

    void OnDisable() {
    }

    void Start() {
    }

    public void SetEntity(IEntity entity) {
        if (nameDisplay) {
            nameDisplay.text = entity.Name;
        }
        foreach (var ob in elements) {
            // Inactive elements keep whatever entity they last received.
            if (ob != null && ob.activeInHierarchy && entity != null) {
                ob.SendMessage("SetEntity", entity);
            }
        }
    }
}
