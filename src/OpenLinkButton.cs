using UnityEngine;
using UnityEngine.UI;

// A button showing a link's icon that opens the link in the browser.
public class OpenLinkButton : ButtonUI
{
	[SerializeField] Image icon;

	IconLink link;

	public IconLink IconLink
	{
		get { return link; }
		set
		{
			link = value;
			if (icon && link != null)
			{
				icon.sprite = link.Icon;
			}
		}
	}

	protected override void onClick()
	{
		if (link != null && !string.IsNullOrEmpty(link.Link))
		{
			Application.OpenURL(link.Link);
		}
	}
}
