/*
 * Animates a UI element's Image and TextMeshPro colors between tints with DOTween. It acts on the
 * children whose color matches DefaultColor ignoring alpha, or on all children when
 * IncludeAllColors is set. The child arrays and each image's original alpha are found lazily and
 * cached. A transition either sets colors at once or builds a 0.35 s sequence, and isTransitioning
 * blocks overlapping transitions until the colors are set or the sequence completes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using Rewired;

public class UICache:MonoBehaviour {
	private bool init;
	private bool transitioned;
	private Sequence sequence;
	private Image _background;
	private float[] _imagesAlpha;
	private Image[] _images;
	private TextMeshProUGUI[] _texts;

	[NonSerialized]
	public bool IncludeAllColors = false;

	private GameObject buttonObj {
		get {
			return this.gameObject;
		}
	}

	/// <summary>
	/// Prefers an Image on a child named background and otherwise uses this object's own Image.
	/// </summary>
	private Image background {
		get {
			if (_background == null) {
				RectTransform rt = UIUtils.FindRectTransform(transform, "background");
				if (rt != null) {
					_background = rt.GetComponent<Image>();
				} else {
					_background = buttonObj.GetComponent<Image>();
				}
			}
			return _background;
		}
	}

	/// <summary>
	/// Captured once, in the same order as images, so each image can keep its own alpha when
	/// tinted.
	/// </summary>
	private float[] imagesAlpha {
		get {
			if (_imagesAlpha == null && images != null) {
				_imagesAlpha = this.images.Select(i=>i.color.a).ToArray();
			}
			return _imagesAlpha;
		}
	}

	/// <summary>
	/// An empty result is not kept as final: the search repeats on each access until some child
	/// matches.
	/// </summary>
	private Image[] images {
		get {
			if (buttonObj) {
				if (_images == null || _images.Length==0) {
					if (IncludeAllColors) {
						_images = buttonObj.GetComponentsInChildren<Image>();
					} else {
						_images = buttonObj.GetComponentsInChildren<Image>().Where(i=>includeColor(i.color)).ToArray();
					}
				}
			}
			return _images;
		}
		set {
			_images = value;
		}
	}

	private TextMeshProUGUI[] texts {
		get {
			if (buttonObj) {
				if (_texts == null || _texts.Length==0) {
					if (IncludeAllColors) {
						_texts = buttonObj.GetComponentsInChildren<TextMeshProUGUI>();
					} else {
						_texts = buttonObj.GetComponentsInChildren<TextMeshProUGUI>().Where(i=>includeColor(i.color)).ToArray();
					}
				}
			}
			return _texts;
		}
		set {
			_texts = value;
		}
	}

	public bool includeColor(Color color) {
		return Utils.ApproximatelyNoAlpha(color,DefaultColor);
	}

	private Color _defaultColor = GameColors.ButtonDefault;
	public Color DefaultColor {
		get {
			return _defaultColor;
		}
		set {
			StartCoroutine(resetDefaultColor(value));
		}
	}

    /// <summary>
    /// Waits for any running transition, then snaps the elements to the new color. It zeroes
    /// CurrentColor so the next transition is not skipped as already done, and clears the caches so
    /// later lookups match the new default.
    /// </summary>
    private IEnumerator resetDefaultColor(Color color)
    {
		while(isTransitioning)
		{
			yield return null;
		}

		this.transition(color, true);

		_defaultColor = color;
		_currentColor = new Color(0,0,0,0);
		Reset();
    }

    private Color _currentColor = new Color(0,0,0,0);
	public Color CurrentColor {
		get {
			return _currentColor;
		}
		set {
			_currentColor = value;
		}
	}

	private bool isTransitioning = false;
	public bool IsTransitioning {
		get {
			return isTransitioning;
		}
	}

	void Start() {
		init=true;
	}

	/// <summary>
	/// Kill without completing skips the OnComplete callback, so transitionImmediate is what clears
	/// isTransitioning and restores the default color.
	/// </summary>
	void OnDisable() {
        if (sequence != null && sequence.IsPlaying()) {
            DOTween.Kill(this,false);
        }
		this.transitionImmediate(this.DefaultColor);
	}

	void OnDestroy() {
		DOTween.Kill(this,false);
	}

	public void Reset() {
		this._images = null;
		this._texts = null;
	}

	void InitSequence() {
		sequence = DOTween.Sequence();
		sequence.SetId(this);
	}

	public void Transition(Color color, bool immediate = false) {
		this.transition(color,immediate);
	}

	/// <summary>
	/// Does nothing while a transition runs or when the element is already at roughly the target
	/// color.
	/// </summary>
	void transition(Color color, bool immediate = false) {
		if (isTransitioning) {
			return;
		}
		if (!Utils.Approximately(CurrentColor,color)) {
	    	if (immediate) {
	    		transitionImmediate(color);
	    	} else {
	    		transitionSequence(color);
	    	}
    	}
	}

    void transitionImmediate(Color color) {
		isTransitioning = true;
    	transitionImages(color,true);
    	if (texts != null) {
	    	foreach(var text in this.texts) {
	    		transitionText(text,color,true);
	    	}
	    }
	    CurrentColor = color;
		isTransitioning = false;
    }

    /// <summary>
    /// Every tween is inserted at time 0, so they all run in parallel. If building them hits a
    /// destroyed or null object, the method falls back to setting the colors at once.
    /// </summary>
    void transitionSequence(Color color) {
		isTransitioning = true;
    	InitSequence();

    	bool MissingReference = false;

    	try{

    		transitionImages(color,false);
	    	if (texts != null) {
		    	foreach(var text in this.texts) {
		    		transitionText(text,color,false);
		    	}
		    }
    	} catch (MissingReferenceException) {
    		MissingReference = true;
    		Debug.LogWarning("GameObject is null but you tried to use it");
    	} catch (NullReferenceException) {
    		MissingReference = true;
    		Debug.LogWarning("GameObject is null but you tried to use it");
    	}
    	if (MissingReference) {
    		transitionImmediate(color);
    		return;
    	}
    	sequence.OnComplete(()=>{
    		CurrentColor=color;
			isTransitioning=false;
    	});
    	sequence.Play();
    }

	void transitionImages(Color color, bool immediate) {
		if (images != null) {
			int i = 0;
			foreach(var image in this.images) {
				// The target color takes the cached alpha of the image at the same index.
				if (i < imagesAlpha.Length) {
	        		color = Utils.GetColorTransparent(color,imagesAlpha[i]);
	        	}
	        	transitionImage(image,color,immediate);
	        	i++;
	        }
	    }
	}

	void transitionImage(Image image, Color color, bool immediate) {
    	try {
	    	if (image && image.gameObject!=null) {
		    	if (immediate) {
	    			image.color = color;
		    	} else {
			        sequence.Insert(0, image.DOColor(color, 0.35f));
		    	}
	    	}
		} catch (MissingReferenceException) {
			Debug.LogWarning("Image GameObject is null but you tried to use it");
		} catch (NullReferenceException) {
			Debug.LogWarning("Image GameObject is null but you tried to use it");
		}
    }

    void transitionText(TextMeshProUGUI textItem, Color color, bool immediate) {
    	if (immediate) {
    		textItem.color = color;
    	} else {
	        sequence.Insert(0, DOTween.To(()=> textItem.color, x=> textItem.color = x,
	        color, .35f));
	    }
    }
}
