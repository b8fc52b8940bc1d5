/*
 * Fills a grid with one item per objective, clearing the grid first and sending each new item its
 * objective through SetObjective.
 */
using System.Collections.Generic;
using UnityEngine;


public class ObjectivesGrid : ItemGrid {

	public void SetZone(Zone zone) {
		SetObjectives(zone.Objectives);
	}

	/// <summary>
	/// Each item receives the objective by SendMessage, so its prefab needs a component with
	/// SetObjective.
	/// </summary>
	public void SetObjectives(IEnumerable<Objective> objectives) {
		clearGrid(false);

		foreach(var objective in objectives) {
			addToGrid().SendMessage("SetObjective", objective);
		}
	}
}
