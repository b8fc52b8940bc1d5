/*
 * A floating number that drifts down and fades out, then destroys its own GameObject. Setting
 * Value starts the whole animation, and disabling the object ends it early.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public class ValueReduced : MonoBehaviour {

	private Sequence sequence;
	private TextMeshProUGUI _display;
	/// <summary>
	/// The text component is found lazily on first use and cached.
	/// </summary>
	private TextMeshProUGUI display {
		get {
			if (_display == null) {
				_display = GetComponentInChildren<TextMeshProUGUI>();
			}
			return _display;
		}
	}
	public int Value {
		set {
			display.text = value.ToString();
			// Values above zero keep the current text color; zero and negatives turn red.
			display.color = value > 0 ? display.color : GameColors.Red;
			sequence = DOTween.Sequence();
			// Tagging the sequence with this lets OnDisable kill it by id.
			sequence.SetId(this);
			// Example: Value = -5 shows red "-5", moves 10 units down over 1.5 seconds, then fades
			// to transparent over 1 second before the object is destroyed.
			sequence.Append(display.rectTransform.DOAnchorPosY(display.rectTransform.anchoredPosition.y - 10, 1.5f, false));
			sequence.Append(DOTween.To(()=> display.color, x=> display.color = x, Utils.GetColorTransparent(display.color), 1));
            sequence.OnComplete(() =>
            {
                Destroy(gameObject);
            });
		}
	}

	private void OnDisable(){
		// Killing first stops the OnComplete callback from destroying the object a second time.
		DOTween.Kill(this);
		if (gameObject != null) {
			Destroy(gameObject);
		}		
	}
}
