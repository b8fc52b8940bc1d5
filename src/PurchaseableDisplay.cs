/*
 * Shows one purchaseable on a single card. It fills in the cost and, where relevant, the quantity,
 * then turns on one sub-display chosen by the item's kind and fills it through SendMessage.
 * hideAll runs first, so only the newly chosen sub-display stays visible. Under controller input,
 * a click adds the child UIPanel to InputConsolidated, and that panel's cancel event removes it
 * again.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PurchaseableDisplay : MonoBehaviour
{
	
	[SerializeField]
	private TextMeshProUGUI costDisplay;
	
	[SerializeField]
	private TextMeshProUGUI quantityDisplay;
	
	[SerializeField]
	private GameObject characterDisplay;
	
	[SerializeField]
	private GameObject weaponDisplay;
	
	[SerializeField]
	private GameObject equipmentDisplay;
	
	[SerializeField]
	private GameObject fuelDisplay;
	
	[SerializeField]
	private Image background;
	
	private UIPanel panel;
	private Button button;
	
	
	/// <summary>
	/// The cost and quantity labels start hidden until SetPurchaseable fills them.
	/// </summary>
	void Awake() {
		panel = GetComponentInChildren<UIPanel>();
		if (panel) {
			panel.OnCancelEvent += onCancelView;
		}
		
		button = GetComponent<Button>();
		if (button) {
			button.onClick.AddListener(onClickView);
		}
		
		if (costDisplay) {
			costDisplay.gameObject.SetActive(false);
		}
		if (quantityDisplay) {
			quantityDisplay.gameObject.SetActive(false);
		}
		
		hideAll();
	}

	public void Hide() {
		hideAll();
	}

	public void SetPurchaseable(IPurchaseable purchaseable) {
		hideAll();
		if (costDisplay) {
			costDisplay.gameObject.SetActive(true);
			// A negative cost marks a sale: for example, -40 is shown as 40, and the background
			// below switches to the selling color.
			costDisplay.text = Mathf.Abs(purchaseable.Cost).ToString();
		}
		
		if (background) {
			// A non-negative cost keeps the current color, so once the selling color is set, it
			// stays for later purchaseables shown on this display.
			background.color = purchaseable.Cost < 0 ? GameColors.SellingBackgroundColor : background.color;
		}

		if (quantityDisplay) {
			// A quantity of 1 or less hides the count; for example, 1 shows nothing and 3 shows
			// "3".
			if (purchaseable.Quantity > 1) {
				quantityDisplay.gameObject.SetActive(true);
				quantityDisplay.text = purchaseable.Quantity.ToString();
			} else {
				quantityDisplay.gameObject.SetActive(false);
			}
		}

		if (characterDisplay && purchaseable is Character) {
			characterDisplay.SetActive(true);
			characterDisplay.SendMessage("SetCharacter", (Character)purchaseable);
		} else if (equipmentDisplay && purchaseable is MissionReward) {
			MissionReward mr = (MissionReward)purchaseable;
			if (mr.Equipment != null) {
				if (mr.Equipment.Type == EquipmentType.Weapon && weaponDisplay) {
					weaponDisplay.SetActive(true);
					weaponDisplay.SendMessage("SetEquipment", mr.Equipment);
				} else {
					equipmentDisplay.SetActive(true);
					equipmentDisplay.SendMessage("SetEquipment", mr.Equipment);
				}
			} else if (mr.Character != null) {
				characterDisplay.SetActive(true);
				characterDisplay.SendMessage("SetCharacter", mr.Character);
			} else if (mr.Fuel > 0) {
				fuelDisplay.SetActive(true);
				fuelDisplay.SendMessage("SetDisplayItem", purchaseable);
			}
		} else if (equipmentDisplay && purchaseable is Equipment) {
			IEquipment e = purchaseable as IEquipment;
			if (e.Type == EquipmentType.Weapon && weaponDisplay) {
				weaponDisplay.SetActive(true);
				weaponDisplay.SendMessage("SetEquipment", e);
			} else {
				equipmentDisplay.SetActive(true);
				equipmentDisplay.SendMessage("SetEquipment", e);
			}
		}
	}
	
	private void hideAll() {
		if (equipmentDisplay) {
			equipmentDisplay.SetActive(false);
		}
		if (weaponDisplay) {
			weaponDisplay.SetActive(false);
		}
		if (characterDisplay) {
			characterDisplay.SetActive(false);
		}
		if (fuelDisplay) {
			fuelDisplay.SetActive(false);
		}
	}

	public void SetCharacter(Character character) {
		if (character != null) {
			SetPurchaseable(character);
		}
	}

	/// <summary>
	/// Cancel events from other panels are ignored. The panel is removed only under controller
	/// input, which mirrors onClickView.
	/// </summary>
	private void onCancelView(UIPanel p) {
		if (p == panel) {
			if (InputConsolidated.IsControllerInUse) {
				InputConsolidated.RemovePanel(panel);
			}
		}
	}

	private void onClickView() {
		if (InputConsolidated.IsControllerInUse) {
			InputConsolidated.AddPanel(panel);
		}
	}

}
