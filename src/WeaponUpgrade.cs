using UnityEngine;

/// <summary>
/// Weapon Upgrade properties for Devotion Level
/// </summary>
[CreateAssetMenu(fileName = "WeaponUpgrade_", menuName = "ScriptableObjects/Weapon/Upgrade", order = 2)]
public class WeaponUpgrade : ScriptableObject {

    /// <summary>
    /// The Devotion Level class type the upgrade is associated with
    /// </summary>
    public Character.ClassType Class;

    /// <summary>
    /// The list of Equipment to add to team when the upgrade is enabled
    /// </summary>
    public EquipmentAsset[] DefaultEquipment;
}
