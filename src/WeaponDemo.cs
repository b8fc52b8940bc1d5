/*
 * Runs a weapon demo scene. Start spawns the player character, builds one weapon instance per
 * weapon-type equipment asset and equips the first. It also wires the buttons and places a target
 * at every "Cover Spawn" tagged object. Previous and next cycle through the list with wraparound.
 * Each switch raises a replace-equipment event and updates the name label. Firing goes through the
 * character's WeaponController, aimed at the first spawned target or at the target a select-target
 * event carries.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Demo Weapon Script
/// </summary>
public class WeaponDemo : MonoBehaviour
{
    /// <summary>
    /// Next Weapon Btn
    /// </summary>
    [SerializeField]
    private Button next;
    /// <summary>
    /// Previous Weapon Btn
    /// </summary>
    [SerializeField]
    private Button previous;
    /// <summary>
    /// Fire Weapon Btn
    /// </summary>
    [SerializeField]
    private Button fire;
    /// <summary>
    /// Empty Clip Btn
    /// </summary>
    [SerializeField]
    private Button empty;
    /// <summary>
    /// Equipment Name
    /// </summary>
    [SerializeField]
    private Text weaponName;
    /// <summary>
    /// Test Character Prefab
    /// </summary>
    [SerializeField]
    private GameObject characterPrefab;
    /// <summary>
    /// Item Demo
    /// </summary>
    [SerializeField]
    private GameObject itemDemo;
    [SerializeField]
    private GameObject targetEnvPrefab;

    private WeaponController controller;

    /// <summary>
    /// Filled in Start in asset order; weaponIndex points into it.
    /// </summary>
    private List<Weapon> weapons;

    private Character attacker;

    private GameObject target;

    private int weaponIndex;

    private void Awake()
    {
        weapons = new List<Weapon>();
    }

    private void OnEnable()
    {
        // Paired with the removal in OnDisable, so target selection only fires while this
        // component is enabled.
        GameEvents.Events.instance.AddListener<GameEvents.DemoSelectTargetEvent>(onSelectTarget);
    }

    private void OnDisable()
    {
        GameEvents.Events.instance.RemoveListener<GameEvents.DemoSelectTargetEvent>(onSelectTarget);
    }

    private void Start()
    {
        var allWeapons = AssetFinder.AllEquipment.Where(e => e.Type == EquipmentType.Weapon).ToArray();

        //1. Get player character
        attacker = CharacterUtils.GetPlayerCharacter();
        //2. Create character board
        GameObject character = ArenaManager.CreateCharacter(attacker, transform.position, characterPrefab);
        // The spawned character is expected to carry a WeaponController, which both fire paths
        // use.
        controller = character.GetComponent<WeaponController>();
        //2. Get all Weapon Asset
        foreach (var asset in allWeapons)
        {
            // The cast expects every weapon-type asset to produce a Weapon instance.
            var weapon = (Weapon)Utils.CreateEquipmentInstance(asset);

            weapons.Add(weapon);
        }
        //3. Add Weapon
        enableWeapon(0);

        previous.onClick.AddListener(clickPrev);
        next.onClick.AddListener(clickNext);
        fire.onClick.AddListener(clickFire);
        empty.onClick.AddListener(clickEmptyClip);
        if (itemDemo)
        {
            itemDemo.SendMessage("SetCharacter", attacker);
        }

        
        GameObject parent = new GameObject { name = "Targets" };
       
        foreach (var point in GameObject.FindGameObjectsWithTag("Cover Spawn"))
        {
            GameObject targetEnv = Instantiate(targetEnvPrefab, point.transform.position, Quaternion.identity);
            targetEnv.transform.parent = parent.transform;
            // Only the first spawned target environment is kept as the fire button's aim.
            if (target == null)
            {
                target = targetEnv;
            }
        }

        GameEvents.Events.instance.Raise(new GameEvents.SceneStartEvent());
    }

    private void onSelectTarget(GameEvents.DemoSelectTargetEvent e)
    {
        controller.FireWeapon(attacker, e.Target.transform.position);
    }

    private void clickPrev()
    {
        int index = weaponIndex - 1;

        // Wraps to the last weapon: with 3 weapons, stepping back from 0 gives 2.
        if (index < 0)
        {
            index = weapons.Count - 1;
        }

        enableWeapon(index);
    }

    private void clickNext()
    {
        int index = weaponIndex + 1;

        // Wraps to the first weapon: with 3 weapons, stepping on from 2 gives 0.
        if (index >= weapons.Count)
        {
            index = 0;
        }
        enableWeapon(index);
    }

    private void clickEmptyClip()
    {
    }

    private void clickFire()
    {
        controller.FireWeapon(attacker, target.transform.position);
    }

    private void enableWeapon(int index)
    {
        // Rejects an index past the end, including 0 when the list is empty, and leaves
        // weaponIndex unchanged in that case.
        if (weapons.Count > index)
        {
            weaponIndex = index;
           // The event's listeners do the actual equipping. This class only tracks the index and
           // the label.
           GameEvents.Events.instance.Raise(new GameEvents.ReplaceEquipmentEvent() { Character= attacker, ToAdd = weapons[weaponIndex] });
            weaponName.text = weapons[weaponIndex].Asset.Name;
        }
        else
        {
            Debug.LogError("not enough weapons " + index);
        }
    }
}
