/*
 * Modal host for the merchant screen. ShowMerchantEvent sets modalVisible, shows the backdrop and
 * help, and sends SetMission to the modal; HideMerchantEvent hides all three again.
 */
using UnityEngine;

public class MerchantDisplayMgr : Modal
{
	[SerializeField] GameObject backdrop;
	[SerializeField] GameObject help;

	void Start()
	{
		modalVisible = false;
		if (backdrop)
		{
			backdrop.SetActive(false);
		}
		if (help)
		{
			help.SetActive(false);
		}
	}

	protected override void OnEnable()
	{
		GameEvents.Events.instance.AddListener<GameEvents.ShowMerchantEvent>(onShowMerchant);
		GameEvents.Events.instance.AddListener<GameEvents.HideMerchantEvent>(onHideMerchant);
	}

	protected override void OnDisable()
	{
		GameEvents.Events.instance.RemoveListener<GameEvents.ShowMerchantEvent>(onShowMerchant);
		GameEvents.Events.instance.RemoveListener<GameEvents.HideMerchantEvent>(onHideMerchant);
	}

	void onShowMerchant(GameEvents.ShowMerchantEvent e)
	{
		modalVisible = true;
		if (backdrop)
		{
			backdrop.SetActive(true);
		}
		if (help)
		{
			help.SetActive(true);
		}
		Mission mission = e.Mission;
		// With no mission on the event, the current mission is used, so callers may leave it
		// unset.
		if (mission == null)
		{
			mission = GameState.CurrentMission;
		}
		modal.SendMessage("SetMission", mission);
	}

	void onHideMerchant(GameEvents.HideMerchantEvent e)
	{
		modalVisible = false;
		if (backdrop)
		{
			backdrop.SetActive(false);
		}
		if (help)
		{
			help.SetActive(false);
		}
	}
}
