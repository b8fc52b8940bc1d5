/*
 * The fire confirmation panel, aimed at either an entity or a bare location. Both SetTarget
 * overloads build a HitChance and pass it to setFireValues. That fills the weapon, ammo, hit
 * chance and stat grid displays and sets whether the Fire button is interactable. onClick then
 * raises ChooseAttackEvent with the stored target and location.
 */
using UnityEngine;
using TMPro;
using I2.Loc;

public class FireConfirmUI : ActionConfirmUI {
	[SerializeField] private TextMeshProUGUI hitChanceDisplay;
	[SerializeField] private GameObject weaponDisplay;
	[SerializeField] private GameObject ammoDisplay;
	[SerializeField] private GameObject targetDisplay;
	[SerializeField] private GameObject fireStatGrid;

	private IEntity target;
	private Vector3 targetLocation;

	/// <summary>
	/// Also stores the entity's current position as the target location, so the attack event always
	/// carries a position.
	/// </summary>
	public void SetTarget(IEntity target) {
		this.target = target;
		targetLocation = target.Object.transform.position;
		setFireValues(new HitChance() {
			Attacker = ArenaManager.CurrentPlayer,
			Defender = target,
			ReportRequired = true
		});
		if (targetDisplay) {
			targetDisplay.SendMessage("SetEntity", target);
		}
	}

	public void SetTarget(Vector3 location) {
		// Location shots clear the entity, so ChooseAttackEvent is raised with a null Target.
		target = null;
		targetLocation = location;
		setFireValues(new HitChance() {
			Attacker = ArenaManager.CurrentPlayer,
			DefendLocation = location
		});
		if (targetDisplay) {
			targetDisplay.SendMessage("SetLocation", location);
		}
	}

	private void setFireValues(HitChance summary) {
		showDefaultAction();
		// The attacker must be a Character whose weapon implements IDisplay and IEquipment;
		// otherwise these casts throw.
		Character attacker = (Character)summary.Attacker;
		IDisplay weapon = (IDisplay)attacker.Weapon;
		if (ammoDisplay != null) {
			ammoDisplay.SendMessage("SetCharacter", attacker);
		}
		if (weaponDisplay) {					
			weaponDisplay.SendMessage("SetEquipment", (IEquipment)attacker.Weapon);					
		}	
		buttonLabel.text = string.Format(ScriptLocalization.code_action_fire, weapon.NameDisplay);
		// Shown as a whole-number percent: a ChanceToHit of 75 displays "75%", colored by the
		// summary's quality color.
		hitChanceDisplay.text = string.Format("{0}%", summary.ChanceToHit);
		hitChanceDisplay.color = summary.QualityColor;
		if (fireStatGrid) {
			fireStatGrid.SendMessage("SetSummary", summary);
		}
		// Interactability comes from BattleManager.CurrentAttacker, not the summary's attacker,
		// and it also gates the hotkey in the base Update.
		button.Interactable = BattleManager.CurrentAttacker.CanFire();
	}

	protected override void onClick() {
		GameEvents.Events.instance.Raise(new GameEvents.ChooseAttackEvent() {
			Attacker = ArenaManager.CurrentPlayer, 
			Target = target,
			TargetLocation = targetLocation,
		});
	}
}
