/*
 * Tier filter button. A click raises ShowDatabaseTierEvent with its tier, and every such event,
 * from any source, marks the button selected only when the tiers match.
 */
using GameEvents;
using UnityEngine;

public class EquipmentTierButton : ButtonUI
{
	private int tier;

	public void SetTier(int tier)
	{
		this.tier = tier;
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		Events.instance.AddListener<ShowDatabaseTierEvent>(onShowDatabaseTier);
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		Events.instance.RemoveListener<ShowDatabaseTierEvent>(onShowDatabaseTier);
	}

	private void onShowDatabaseTier(ShowDatabaseTierEvent e)
	{
		Selected = e.Tier == tier;
	}

	protected override void onClick()
	{
		Events.instance.Raise(new ShowDatabaseTierEvent
		{
			Tier = tier
		});
	}
}
