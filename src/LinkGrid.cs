/*
 * On start, fills the grid with one button per configured IconLink and hands each link to the
 * button's OpenLinkButton component.
 */
using UnityEngine;

public class LinkGrid : ItemGrid
{
	#region Private Fields

	[SerializeField] private IconLink[] links;

	#endregion

	#region Monobehaviour Messages

	private void Start()
	{
		clearGrid(false);

		foreach(IconLink link in links)
		{
			addToGrid().GetComponent<OpenLinkButton>().IconLink = link;
		}
	}

	#endregion
}
