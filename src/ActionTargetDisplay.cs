/*
 * Shows what an action targets: an avatar for a character, a sprite for an environment object, or
 * a location icon. Every setter hides all three views first, so at most one is visible.
 */
using UnityEngine;
using UnityEngine.UI;

public class ActionTargetDisplay : MonoBehaviour {

	[SerializeField] private GameObject avatar;
	[SerializeField] private Image cover;
	[SerializeField] private GameObject locationIcon;

	private void Awake() {
		hideAll();
	}

	public void SetEntity(IEntity entity) {
		hideAll();
		if (entity is Character) {
			if (avatar) {
				avatar.SetActive(true);
				// The avatar object is sent SetCharacter by message, so the handling component
				// only needs a method with that name.
				avatar.SendMessage("SetCharacter", (Character)entity);
			}
		} else if (entity is EnvironmentDetails && cover) {
			cover.gameObject.SetActive(true);
			// The environment's first state sprite is used as the cover image.
			cover.sprite = ((EnvironmentDetails)entity).Asset.States[0];
		}
	}

	/// <summary>
	/// The position is not used; only the generic location icon is shown.
	/// </summary>
	public void SetLocation(Vector3 location) {
		hideAll();
		if (locationIcon) {
			locationIcon.SetActive(true);
		}
	}

	private void hideAll() {
		if (avatar) {
			avatar.SetActive(false);
		}
		if (cover) {
			cover.gameObject.SetActive(false);
		}
		if (locationIcon) {
			locationIcon.SetActive(false);
		}
	}
}
