/*
 * An asset that maps each sound effect type to an assignable AudioClip field. GetClip turns an
 * enum value into its clip, and callers get null for None or for any type the switch doesn't
 * cover. A new type needs a field, an enum entry and a case here; without the case, its clip is
 * never returned.
 */
using UnityEngine;

public class SoundGameEffects : ScriptableObject {

	/// <summary>
	/// None has no field and always resolves to null.
	/// </summary>
	public enum Type {
		None,
		Alarm,
		Heal,
		Revive,
		MechStep,
		DoorOpen,
		MovementLine,
		ActivateTurret,
		Laser,
        SkullActivate,
        ScramblerActivate,
        Miss,
        Dodge,
        Overwatch
	}
	public AudioClip Alarm;
	public AudioClip Heal;
	public AudioClip Revive;
	public AudioClip MechStep;

	public AudioClip DoorOpen;
	public AudioClip MovementLine;
    public AudioClip ActivateTurret;
    public AudioClip Laser;
    public AudioClip SkullActivate;
    public AudioClip ScramblerActivate;
    public AudioClip Miss;
    public AudioClip Dodge;

    public AudioClip Overwatch;

	/// <summary>
	/// Returns the field even when it is unassigned, so callers must handle a null clip either way.
	/// </summary>
	public AudioClip GetClip(Type type){
		switch(type){	
			case Type.Alarm:
				return Alarm;		
			case Type.Heal:
				return Heal;		
            case Type.Revive:
                return Revive;
			case Type.MechStep:
				return MechStep;
			case Type.DoorOpen:
				return DoorOpen;
			case Type.MovementLine:
				return MovementLine;
			case Type.ActivateTurret:
				return ActivateTurret;
			case Type.Laser:
				return Laser;
            case Type.SkullActivate:
                return SkullActivate;
            case Type.ScramblerActivate:
                return ScramblerActivate;
            case Type.Miss:
                return Miss;
            case Type.Dodge:
                return Dodge;

            case Type.Overwatch:
                return Overwatch;

			default:
				return null;
		}
	}
}
