using UnityEngine;
using UnityEngine.UI;

// Shows the health left of a damageable object (cover, turrets) on a slider, hidden while it is whole.
public class HealthSlider : MonoBehaviour
{
	[SerializeField] Slider slider;

	void Awake()
	{
		if (slider == null)
		{
			slider = GetComponentInChildren<Slider>();
		}
	}
}
