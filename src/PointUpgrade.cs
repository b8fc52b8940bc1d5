/*
 * Base class for a row of stat point items. Subclasses decide which stat the row shows, how its
 * value is read and which ChangeStatPointEvent concerns it. Setup clears the grid, waits for end
 * of frame, then labels the display with the current value and adds one StatPoint per possible
 * point. Later matching events update the shown number, and hovering or selecting any point shows
 * the subclass's stat display.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

using GameEvents;

/// <summary>
/// Holds a class type and a grid to add stats and shows description and icon associated with class
/// </summary>
public abstract class PointUpgrade : ItemGrid, IPointerEnterHandler {
	[SerializeField] GameObject statDisplay;
	TextMeshProUGUI statValue;
	protected CharacterStats characterStats;
	int currentValue;
	protected int minValue;
	protected int maxValue;

	protected abstract bool isPointChanged(ChangeStatPointEvent e);
	protected abstract int getStatValue();
	protected abstract void setStatDetails(StatPoint point);
	protected abstract void showStatDisplay();

	public void OnPointerEnter (PointerEventData eventData)
	{		
		showStatDisplay ();
	}
	
	void onSelect(){
		showStatDisplay ();
	}
	protected virtual void OnEnable(){
		maxValue = 5;
		Events.instance.AddListener<ChangeStatPointEvent> (onChangePoints);
	}
	protected virtual void OnDisable(){
		Events.instance.RemoveListener<ChangeStatPointEvent> (onChangePoints);
	}
	void onChangePoints(ChangeStatPointEvent e){
		if (isPointChanged(e)) {
			statValue.text = e.NewValue.ToString ();
		}
	}
	protected void createGrid(){
		StartCoroutine (setUp ());
	}
	public void SetStats(CharacterStats stats){
		characterStats = stats;
	}
	IEnumerator setUp(){
		clearGrid (false);
		yield return new WaitForEndOfFrame ();
		statValue = statDisplay.GetComponentInChildren<TextMeshProUGUI> ();
		setStatPointData (statDisplay, 0);
		currentValue = getStatValue ();
		// minValue is recorded after the statDisplay has been set up, so only the grid points get
		// this minimum.
		minValue = currentValue;
		statValue.text = currentValue.ToString ();
		// With maxValue 5 from OnEnable, the grid gets points 1 to 5; index 0 is the statDisplay
		// itself.
		for (int i = 1; i <= maxValue; i++) {
			GameObject item = addToGrid ();
			setStatPointData (item, i);
		}
		
	}
	void setStatPointData(GameObject newStat, int pointIndex){
		StatPoint s = newStat.GetComponent<StatPoint> ();
		setStatDetails (s);
		s.SetMinValue (minValue);
		s.SetValue (pointIndex);
		s.SetCurrentValue (getStatValue ());
        s.OnSelectEvent += onSelect;
	}
}
