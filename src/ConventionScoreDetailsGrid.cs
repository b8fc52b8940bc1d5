/*
 * Replaces the grid's rows with one description-and-score row per line item, in list order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ConventionScoreDetailsGrid:ItemGrid {
	public void SetLineItems(List<ConventionScore.LineItem> lineItems) {
		clearGrid(false);
		foreach(var l in lineItems) {
			addToGrid().GetComponent<StatGridRow>().SetData(l.Description,l.Score);
		}
	}
}
