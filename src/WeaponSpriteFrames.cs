/*
 * Replaces this object's children with one sprite object per fixed frame index. Each sprite is
 * taken from the weapon's first non-empty sprite set, checked in the order male, female, android.
 * Nothing happens unless both weapon and prefab are set.
 */
using UnityEngine;

public class WeaponSpriteFrames : MonoBehaviour {

    public EquipmentAsset weapon;
    public GameObject prefab;

    private bool canUpdate()
    {
        return weapon != null && prefab != null;
    }

    public void ShowSprites()
    {
        if(canUpdate())
        {
            // Children are destroyed from the last index down, so each removal leaves the indices
            // still to visit unchanged.
            for (int c = transform.childCount - 1; c >= 0; c--)
            {
                DestroyImmediate(transform.GetChild(c).gameObject);
            }

            foreach (int i in getFrames())
            {
                var sprite = Instantiate(prefab);

                sprite.transform.SetParent(transform);
                sprite.transform.localPosition = Vector3.zero;

                SpriteRenderer img = sprite.GetComponent<SpriteRenderer>();

                // If all three sets are empty, the objects are still created and keep the prefab's
                // own sprite.
                if(weapon.SpritesMale.Length != 0)
                {
                    img.sprite = weapon.SpritesMale[i];
                } else if(weapon.SpritesFemale.Length != 0)
                {
                    img.sprite = weapon.SpritesFemale[i];
                } else if(weapon.SpritesAndroid.Length != 0)
                {
                    img.sprite = weapon.SpritesAndroid[i];
                }
            }
        }
    }

    /// <summary>
    /// The sprite set chosen above must be longer than 108, the largest index here.
    /// </summary>
    private int[] getFrames()
    {
        return new int[] { 35, 43, 51, 59, 84, 92, 100, 108 };
    }

}
