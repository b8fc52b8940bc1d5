/*
 * Test harness for usable items. It collects every usable equipment asset that has a prefab, lets
 * UI buttons cycle through the items on the character given to SetCharacter, and fires the
 * selected item at the most recently selected target. Selecting an item equips it through
 * ReplaceEquipmentEvent and shows its name. Firing sets the character's weapon type and passes the
 * target's position to the character's UsableController. The first item is equipped only if
 * SetCharacter runs after Start has filled the list.
 */
using GameEvents;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ItemDemo : MonoBehaviour, ICharacter
{
    [SerializeField]
    private Button next;
    [SerializeField]
    private Button previous;
    [SerializeField]
    private Button fire;
    [SerializeField]
    private Text weaponName;
    [SerializeField]
    private GameObject target;

    private System.Collections.Generic.List<UsableItem> usables;
    /// <summary>
    /// Starts as the serialized target and is replaced by each DemoSelectTargetEvent.
    /// </summary>
    private GameObject lastTarget;
    private Character attacker;
    private UsableController controller;
    private int usableIndex;

    private void Awake()
    {
        usables = new System.Collections.Generic.List<UsableItem>();

        if (target != null) lastTarget = target;

        next.onClick.AddListener(clickNext);
        previous.onClick.AddListener(clickPrev);
        fire.onClick.AddListener(clickFire);
    }

    private void OnEnable()
    {
        Events.instance.AddListener<DemoSelectTargetEvent>(onSelectTarget);
    }

    private void OnDisable()
    {
        Events.instance.RemoveListener<DemoSelectTargetEvent>(onSelectTarget);
    }

    private void Start()
    {
        usables = new System.Collections.Generic.List<UsableItem>();
        foreach (EquipmentAsset asset in AssetFinder.AllEquipment.Where(e => e.Type == EquipmentType.Usable && e.Prefab != null).ToList())
        {
            usables.Add((UsableItem)(object)Utils.CreateEquipmentInstance(asset, CharacterBody.GenderType.None));
        }
    }

    private void onSelectTarget(DemoSelectTargetEvent e)
    {
        lastTarget = e.Target;
    }

    /// <summary>
    /// Selection wraps around, so with three items, previous from 0 goes to 2 and next from 2 goes
    /// to 0. With an empty list the index comes out as -1 or 0, and enableItem only logs an error.
    /// </summary>
    private void clickPrev()
    {
        int index = usableIndex - 1;
        if (index < 0) index = usables.Count - 1;
        enableItem(index);
    }

    private void clickNext()
    {
        int index = usableIndex + 1;
        if (index >= usables.Count) index = 0;
        enableItem(index);
    }

    private void clickFire()
    {
        attacker.WeaponType = usables[usableIndex].EquipmentType;
        controller.UseItem(lastTarget.transform.position);
    }

    private void enableItem(int index)
    {
        // An out-of-range index leaves the current selection and the equipped item unchanged.
        if (index >= 0 && usables.Count > index)
        {
            usableIndex = index;

            Events.instance.Raise(new ReplaceEquipmentEvent()
            {
                Character = attacker,
                ToAdd = usables[usableIndex]
            });

            weaponName.text = usables[usableIndex].Asset.Name;
        }
        else
        {
            Debug.LogError("not enough items " + index);
        }
    }

    public void SetCharacter(Character details)
    {
        attacker = details;

        controller = attacker.Object.GetComponent<UsableController>();

        if (usables.Count > 0) enableItem(0);
    }

}
