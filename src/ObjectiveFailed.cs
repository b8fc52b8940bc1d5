/*
 * Plays a timed "sub destroyed" sequence when an objective has failed. SetObjective resets the
 * visuals, then builds one DOTween sequence of callbacks: a sound, the explosions one by one,
 * hiding the sub icon and finally showing the buttons. The sequence's id is this component, and
 * OnDisable kills it by that id, so a panel that is hidden partway through stops firing callbacks.
 */
using TMPro;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ObjectiveFailed : MonoBehaviour {
	[SerializeField] Image subIcon;
	[SerializeField] GameObject[] explosions;
	[SerializeField] GameObject buttons;

	void OnDisable() {
		DOTween.Kill(this);
	}

	public void SetObjective(Objective objective) {
		// Nothing happens for a null objective or one that has not failed, and the previous
		// visuals stay as they were.
		if(objective != null && objective.Failed) {
			if(subIcon != null && objective.Inventory.Sub != null) {
				subIcon.gameObject.SetActive(true);
				subIcon.sprite = objective.Inventory.Sub.IconLargeDisplay;
			}
			foreach(var explosion in explosions) {
				explosion.SetActive(false);
			}
			if(buttons) {
				buttons.SetActive(false);
			}
			// With three explosions the timeline is sound at 0s, explosions at 0.25, 0.5 and
			// 0.75s, icon hidden at 1.0s and buttons shown at 1.75s.
			var time = 0f;
			var sequence = DOTween.Sequence().SetId<Sequence>(this);
			sequence.InsertCallback(time, () => {
				SoundManager.PlayClip(SoundEffects.Type.SubExplode);
			});
			for(var i = 0; i < explosions.Length; i++) {
				time += 0.25f;
				// Copied into a local on each pass so every callback activates its own explosion;
				// the lambdas would otherwise all share the loop counter.
				var thisExplosion = explosions[i];
				sequence.InsertCallback(time, () => {
					thisExplosion.SetActive(true);
				});
			}
			time += 0.25f;
			sequence.InsertCallback(time, () => {
				if(subIcon) {
					subIcon.gameObject.SetActive(false);
				}
			});
			time += 0.75f;
			sequence.InsertCallback(time, () => {
				if(buttons) {
					buttons.SetActive(true);
				}
			});
			sequence.Play();
		}
	}
}
