/*
 * Runs the equipment browser: a row of type filters, a row of tier filters, a grid of matching
 * droppable assets and a detail pane for one asset. Filtering moves through events.
 * ShowEquipmentChooserEvent records the type and raises ShowDatabaseTierEvent with tier -1 (all
 * tiers), and that event's handler rebuilds the grid; ShowDatabaseEquipmentEvent fills the detail
 * pane. Each enable subscribes to these events and starts initialize, which resets the view and,
 * one frame later, raises the all-types event. While a controller is in use, shoulder buttons
 * cycle the types and trigger buttons cycle the tiers, both wrapping around.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameEvents;
using I2.Loc;
using TMPro;
using UnityEngine;

public class EquipmentDatabase : MonoBehaviour
{
	[SerializeField]
	private GameObject equipmentNoneDisplay;
	[SerializeField]
	private GameObject equipmentDisplay;
	[SerializeField]
	private Transform typeGrid;
	[SerializeField]
	private Transform tierGrid;
	[SerializeField]
	private GameObject itemGrid;
	[SerializeField]
	private GameObject lockedPrefab;
	[SerializeField]
	private GameObject typePrefab;
	[SerializeField]
	private GameObject tierPrefab;
	[SerializeField]
	private ButtonUI closeButton;

	private EquipmentAssetGrid equipmentAssetGrid;
	private EquipmentType currrentType;
	private int currentTier;
	/// <summary>
	/// Tier filter values, with -1 (all tiers) first. The list is built by the first showItems call
	/// and then kept.
	/// </summary>
	private List<int> tiers;
	private int typeIndex;
	private int tierIndex;
	private UIPanel equipmentPanel;

	private bool started = true;

	/// <summary>
	/// Order of the type filter buttons and of the shoulder-button cycle; None stands for all
	/// types.
	/// </summary>
	private EquipmentType[] types = new EquipmentType[5]
	{
		EquipmentType.None,
		EquipmentType.Weapon,
		EquipmentType.Armor,
		EquipmentType.Usable,
		EquipmentType.Item
	};

	private void Awake()
	{
		if ((bool)itemGrid)
		{
			equipmentAssetGrid = itemGrid.GetComponent<EquipmentAssetGrid>();
		}
		if ((bool)closeButton)
		{
			closeButton.OnClick = onClickClose;
		}
		equipmentPanel = UIUtils.GetOrAddComponent<UIPanel>(gameObject);
	}

	private void Start()
	{
		started = true;
	}

	private void OnEnable()
	{
		Events.instance.AddListener<ShowEquipmentChooserEvent>(onShowDatabaseTypeEquipment);
		Events.instance.AddListener<ShowDatabaseTierEvent>(onShowDatabaseTier);
		Events.instance.AddListener<ShowDatabaseEquipmentEvent>(onShowDatabaseEquipment);
		equipmentPanel.OnCancelEvent += onClickClose;
		StartCoroutine(initialize());
	}

	private void OnDisable()
	{
		Events.instance.RemoveListener<ShowEquipmentChooserEvent>(onShowDatabaseTypeEquipment);
		Events.instance.RemoveListener<ShowDatabaseTierEvent>(onShowDatabaseTier);
		Events.instance.RemoveListener<ShowDatabaseEquipmentEvent>(onShowDatabaseEquipment);
		equipmentPanel.OnCancelEvent -= onClickClose;
	}

	private void Update()
	{
		if (!InputConsolidated.IsControllerInUse)
		{
			return;
		}
		if (InputConsolidated.IsButtonDown("UIShoulderNext", InputConsolidated.InputLayer.Modal, false))
		{
			// Wraps around: next from index 4 (Item) returns to 0 (None).
			typeIndex++;
			if (typeIndex > types.Length - 1)
			{
				typeIndex = 0;
			}
			Events.instance.Raise(new ShowEquipmentChooserEvent
			{
				Type = types[typeIndex]
			});
		}
		else if (InputConsolidated.IsButtonDown("UIShoulderPrevious", InputConsolidated.InputLayer.Modal, false))
		{
			typeIndex--;
			if (typeIndex < 0)
			{
				typeIndex = types.Length - 1;
			}
			Events.instance.Raise(new ShowEquipmentChooserEvent
			{
				Type = types[typeIndex]
			});
		}
		else if (InputConsolidated.IsButtonDown("UITriggerNext", InputConsolidated.InputLayer.Modal, false))
		{
			// tiers holds -1 followed by each distinct tier, so wrapping back to index 0 selects
			// all tiers again.
			tierIndex++;
			if (tierIndex > tiers.Count - 1)
			{
				tierIndex = 0;
			}
			Events.instance.Raise(new ShowDatabaseTierEvent
			{
				Tier = tiers[tierIndex]
			});
		}
		else if (InputConsolidated.IsButtonDown("UITriggerPrevious", InputConsolidated.InputLayer.Modal, false))
		{
			tierIndex--;
			if (tierIndex < 0)
			{
				tierIndex = tiers.Count - 1;
			}
			Events.instance.Raise(new ShowDatabaseTierEvent
			{
				Tier = tiers[tierIndex]
			});
		}
	}

	public void Startup()
	{
	}

	private void onClickClose()
	{
		Events.instance.Raise(new ShowScreenEvent<PanelScreenManager.Screen>());
	}

	/// <summary>
	/// Cancel handler: OnCancelEvent passes the cancelled panel, and only this browser's own panel
	/// closes it.
	/// </summary>
	private void onClickClose(UIPanel panel)
	{
		if (panel == equipmentPanel)
		{
			onClickClose();
		}
	}

	private void onShowDatabaseTypeEquipment(ShowEquipmentChooserEvent e)
	{
		currrentType = e.Type;
		// A type change always resets the tier filter to all tiers; the tier handler then
		// refreshes the grid.
		Events.instance.Raise(new ShowDatabaseTierEvent
		{
			Tier = -1
		});
	}

	private void onShowDatabaseTier(ShowDatabaseTierEvent e)
	{
		currentTier = e.Tier;
		showItems(currrentType, e.Tier);
		equipmentPanel.Select(null);
	}

	private void onShowDatabaseEquipment(ShowDatabaseEquipmentEvent e)
	{
		showItem(e.Asset);
	}

	private IEnumerator initialize()
	{
		if (started)
		{
			// Clears the detail pane, builds the unfiltered grid (and with it, on the first run,
			// the tier row) and the type row. It then yields one frame before the save log check
			// and the initial all-types event.
			showItem();
			showItems(EquipmentType.None);
			showTypes();
			typeIndex = 0;
			tierIndex = 0;
			yield return null;
			if (GameState.instance != null)
			{
				GameState.instance.SaveData.CheckLog();
			}
			Events.instance.Raise(new ShowEquipmentChooserEvent
			{
				Type = EquipmentType.None
			});
		}
	}

	private void showTypes()
	{
		UIUtils.ClearChildren(typeGrid);
		EquipmentType[] array = types;
		foreach (EquipmentType type in array)
		{
			addType(type);
		}
	}

	private void showItems(EquipmentType type, int tier = -1)
	{
		showItem();
		// None as the type, or a negative tier, matches everything, because the comparison falls
		// back to the asset's own value; type Weapon with tier 2 keeps only tier-2 weapons.
		// Results are sorted by tier, then by name. The query is lazy and runs again on each
		// enumeration.
		IEnumerable<EquipmentAsset> items = from e in EquipmentAsset.AllDroppable
			where e.Type == ((type == EquipmentType.None) ? e.Type : type) && e.Tier == ((tier < 0) ? e.Tier : tier)
			orderby e.Tier, e.Name
			select e;
		// Tier buttons are built once. Later calls reuse them even when a type filter narrows the
		// items.
		if (tiers == null)
		{
			UIUtils.ClearChildren(tierGrid);
			tiers = new List<int> { -1 };
			// Example: items of tiers 3, 1, 1 and 2 give tiers [-1, 1, 2, 3].
			tiers.AddRange((from e in items.Select((EquipmentAsset e) => e.Tier).Distinct()
				orderby e
				select e).ToList());
			foreach (int tier2 in tiers)
			{
				addTier(tier2);
			}
		}
		if ((bool)equipmentAssetGrid)
		{
			equipmentAssetGrid.SetEquipment(items);
		}
	}

	private void addTier(int tier)
	{
		if ((bool)tierPrefab && (bool)tierGrid)
		{
			GameObject gameObject = UIUtils.InstantiatePrefab(tierPrefab, tierGrid);
			gameObject.SendMessage("SetTier", tier);
			TextMeshProUGUI componentInChildren = gameObject.GetComponentInChildren<TextMeshProUGUI>();
			if ((bool)componentInChildren)
			{
				// -1 gets the localized "all" label; any other tier is formatted into the
				// localized tier string.
				if (tier < 0)
				{
					componentInChildren.text = ScriptLocalization.code_all;
				}
				else
				{
					componentInChildren.text = string.Format(ScriptLocalization.code_tier, tier);
				}
			}
		}
	}

	private void addType(EquipmentType type)
	{
		if ((bool)typePrefab && (bool)typeGrid)
		{
			GameObject gameObject = UIUtils.InstantiatePrefab(typePrefab, typeGrid);
			gameObject.SendMessage("SetType", type);
			TextMeshProUGUI componentInChildren = gameObject.GetComponentInChildren<TextMeshProUGUI>();
			if ((bool)componentInChildren)
			{
				if (type == EquipmentType.None)
				{
					componentInChildren.text = ScriptLocalization.code_all;
				}
				else if (type == EquipmentType.Usable)
				{
					componentInChildren.text = ScriptLocalization.code_usable_item;
				}
				else
				{
					// Other types use the translation keyed by the lower-case enum name, such as
					// "weapon".
					componentInChildren.text = LocalizationManager.GetTranslation(type.ToString().ToLower());
				}
			}
		}
	}

	private void showItem(EquipmentAsset asset = null)
	{
		if (asset == null)
		{
			if ((bool)equipmentNoneDisplay)
			{
				equipmentNoneDisplay.SetActive(true);
			}
			if ((bool)equipmentDisplay)
			{
				equipmentDisplay.SetActive(false);
			}
			return;
		}
		if ((bool)equipmentNoneDisplay)
		{
			equipmentNoneDisplay.SetActive(false);
		}
		if ((bool)equipmentDisplay)
		{
			// Turning the pane off and back on makes its components run their disable and enable
			// callbacks again before the new equipment arrives.
			equipmentDisplay.SetActive(false);
			equipmentDisplay.SetActive(true);
		}
		// Built with GenderType.None, because no character is involved in the browser.
		IEquipment instance = Utils.CreateEquipmentInstance(asset, CharacterBody.GenderType.None);
		if ((bool)equipmentDisplay)
		{
			equipmentDisplay.SendMessage("SetEquipment", instance);
		}
	}
}
