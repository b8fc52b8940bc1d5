/*
 * Label for a piece of equipment that dims when the item is not in the game inventory and shows
 * help on hover. SetDisplayItem stores the equipment and its stats; pointer enter raises a
 * ShowHelpEvent with an availability line, and pointer exit hides it.
 */
using System.Linq;
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using GameEvents;

public class ClassWeaponDisplay : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private TMPro.TextMeshProUGUI displayName;

    private EquipmentAsset equipment;
    private IStats stats;

    private bool isInInventory
    {
        // Matches inventory entries by ID and is reevaluated on each read, so it reflects the
        // inventory at that moment.
        get { return equipment != null && GameState.instance.Inventory.Where(i => i.ID == equipment.ID).Any(); }
    }

    // Use this for initialization
    void Awake()
    {
        // Replaces the serialized reference with the text component on this same object.
        displayName = GetComponent<TMPro.TextMeshProUGUI>();
    }

    private void OnEnable()
    {
    }

    private void OnDisable()
    {
    }

    // Use this for initialization
    void Start()
    {
    }

    public void SetDisplayItem(IDisplay item)
    {
        // Items that are not EquipmentAsset are ignored and the previous equipment is kept.
        if (item as EquipmentAsset)
        {
            equipment = (EquipmentAsset) item;
            stats = equipment.Stats;
            // Only alpha changes, 1 when owned and 0.5 otherwise, while the existing RGB is kept.
            displayName.color = new Color
            {
                a = isInInventory ? 1f : 0.5f,
                r = displayName.color.r,
                g = displayName.color.g,
                b = displayName.color.b
            };
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (equipment != null)
        {
            Events.instance.Raise(new ShowHelpEvent
            {
                Title = equipment.Name,
                Text = string.Format("{0}\n{1}", equipment.Description, isInInventory ? ScriptLocalization.available : ScriptLocalization.code_not_available),
                Icon = equipment.Icon,
                IconColor = Color.white,
                Stats = stats
            });
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Events.instance.Raise(new HideHelpEvent());
    }
}
