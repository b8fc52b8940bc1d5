/*
 * Fills a grid with zones, using the locked prefab for locked zones; both kinds receive SetZone.
 */
using System.Collections.Generic;
using UnityEngine;


public class ZoneGrid : ItemGrid {
	[SerializeField] GameObject lockedPrefab;

	public void SetZones(IEnumerable<Zone> zones) {
		clearGrid(false);

		foreach(var zone in zones) {
			if(zone.Locked) {
				addToGrid(lockedPrefab, PoolManager.Object.None).SendMessage("SetZone", zone);
			} else {
				addToGrid().SendMessage("SetZone", zone);
			}
		}
	}
}
