/*
 * Poses a character as a sacrifice. Start hides its blobShadow child. After 0.1 s, the coroutine
 * raises a RemoveEquipmentEvent for its first weapon, sets the Sacrifice animation flag and
 * rotates the character 77 degrees about the forward axis.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameEvents;
using UnityEngine;

public class CharacterSacrifice : MonoBehaviour, ICharacter {

	ICharacterAnimation anim;
	Character character;

	bool sacrifice {
		set {
			anim.SetBool("Sacrifice", value);
		}
	}

	void Awake()
	{
		anim = GetComponent<ICharacterAnimation>();
	}

	void Start()
	{
		Transform t = Utils.FindTransform(transform, "blobShadow");
		if (t != null)
		{
			t.gameObject.SetActive(false);
		}
		StartCoroutine(setSacrifice());
	}

	IEnumerator setSacrifice()
	{
		// SetCharacter must have been called by the end of this delay, because character is read
		// right after it; with no weapon, ToRemove is null.
		yield return new WaitForSeconds(0.1f);
        Events.instance.Raise(new RemoveEquipmentEvent() 
            { Character = character, ToRemove = character.Inventory.Where(e => e.Type == EquipmentType.Weapon).FirstOrDefault()});
		sacrifice = true;
		transform.RotateAround(Vector3.forward, 77);
	}

	public void SetCharacter (Character details)
	{
		character = details;
	}
}
