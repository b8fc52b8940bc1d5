/*
 * Per-character animation events: hit and recoil carry flags, while moving and stop-movement carry
 * only the character.
 */
using UnityEngine;


namespace GameEvents {
  public class ShowHitAnimationEvent : GameEvent {
	  public Character Character;
	  public bool IsHit;
  }

  public class ShowMovingAnimationEvent : GameEvent {
	public Character Character;
  }

  public class RecoilEvent : GameEvent {
    public Character Character;
    public bool IsRecoiling;
  }

  public class StopMovementEvent : GameEvent {
    public Character Character;
  }
}
