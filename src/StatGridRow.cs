/*
 * One name and value row of a stats grid; the numeric overloads format the value and pass it on to
 * the string overload.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StatGridRow : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI nameDisplay;
	[SerializeField]
	private TextMeshProUGUI valueDisplay;

	private Image background;

	public void SetData(string name, int value)
	{
		// "n0" adds group separators and drops decimals; 12345 shows as "12,345" in a culture that
		// uses commas.
		SetData(name, value.ToString("n0"));
	}

	public void SetData(string name, float value)
	{
		// Floats always show two decimals, so 3.14159 shows as 3.14.
		SetData(name, value.ToString("0.00"));
	}

	public void SetData(string name, string value)
	{
		if ((bool)nameDisplay)
		{
			nameDisplay.text = name;
		}
		if ((bool)valueDisplay)
		{
			valueDisplay.text = value;
		}
	}

	private void Awake()
	{
		background = GetComponent<Image>();
	}

	private void OnEnable()
	{
	}

	private void OnDisable()
	{
	}

	private void Start()
	{
	}
}
