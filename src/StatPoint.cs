using System;
using UnityEngine;
using UnityEngine.EventSystems;
using GameEvents;

/// <summary>
/// One point of a class on the level-up screen: clicking it asks for the stat to be set to this point.
/// Points up to the character's current value are kept; points up to the new value show as filled.
/// </summary>
public class StatPoint : MonoBehaviour, IPointerClickHandler, ISelectHandler, ISubmitHandler
{
	[SerializeField] private GameObject filled;
	[SerializeField] private GameObject locked;

	public event Action OnSelectEvent;

	private Character.ClassType klass = Character.ClassType.None;
	private int value;
	private int minValue;
	private int currentValue;

	public bool IsFilled
	{
		get { return value > 0 && value <= currentValue; }
	}

	public bool IsLocked
	{
		get { return value <= minValue; }
	}

	private void OnEnable()
	{
		Events.instance.AddListener<ChangeStatPointEvent>(onChangePoints);
	}

	private void OnDisable()
	{
		Events.instance.RemoveListener<ChangeStatPointEvent>(onChangePoints);
	}

	public void SetClass(CharacterClass characterClass)
	{
		klass = characterClass.Class;
	}

	public void SetMinValue(int min)
	{
		minValue = min;
		refresh();
	}

	public void SetValue(int point)
	{
		value = point;
		refresh();
	}

	public void SetCurrentValue(int current)
	{
		currentValue = current;
		refresh();
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		click();
	}

	public void OnSubmit(BaseEventData eventData)
	{
		click();
	}

	public void OnSelect(BaseEventData eventData)
	{
		if (OnSelectEvent != null)
		{
			OnSelectEvent();
		}
	}

	/// <summary>
	/// Clicking the last filled point takes it back, any other sets the stat to it
	/// </summary>
	private void click()
	{
		if (value <= 0)
		{
			return;
		}
		Events.instance.Raise(new ClickStatPointEvent()
		{
			Type = PlayerStat.Type.None,
			Class = klass,
			Value = value == currentValue ? value - 1 : value,
		});
	}

	private void onChangePoints(ChangeStatPointEvent e)
	{
		if (klass != Character.ClassType.None && e.Class == klass)
		{
			SetCurrentValue(e.NewValue);
		}
	}

	private void refresh()
	{
		if (filled)
		{
			filled.SetActive(IsFilled);
		}
		if (locked)
		{
			locked.SetActive(IsFilled && IsLocked);
		}
	}
}
