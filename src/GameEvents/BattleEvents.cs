/*
 * Event payloads for the battle flow: readying and firing attacks, selection, path drawing, action
 * choices, status health changes, floating messages, and characters joining or leaving a battle.
 * Most are plain field bags. The few with logic fill unset values when read, from the current
 * player, the battle's current attacker, or defaults chosen by message type. ReadyAttackEvent
 * builds its Move from Attacker, Target and the stored location on first read and then caches it,
 * so those should be set before Move or TargetLocation is first read.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace GameEvents
{
	public class ReadyAttackEvent : GameEvent
	{
		private IEntity attacker;
		/// <summary>
		/// Assigning null restores the fallback to ArenaManager.CurrentPlayer.
		/// </summary>
		public IEntity Attacker
		{
			get
			{
				// if attacker hasn't been assigned yet, assume it is the player's attack event (single player)
				if (attacker != null)
				{
					return attacker;
				}
				return ArenaManager.CurrentPlayer;
			}
			set
			{
				attacker = value;
			}
		}
		public IEntity Target;

		private Vector3 targetLocation;
		/// <summary>
		/// Resolved in order: the Target's transform position, then the Move's target character
		/// position, then a Move target point that is not approximately Vector3.zero, and only then
		/// the stored value. Reading it with no Target builds the Move as a side effect.
		/// </summary>
		public Vector3 TargetLocation 
		{ 
			get
			{
				if (Target != null)
                {
					return Target.Object.transform.position;
                }
				else if (Move.TargetCharacter != null)
				{
					return Move.TargetCharacter.Position;
				}
				else if (!Move.Target.Approximately(Vector3.zero))
				{
					return Move.Target;
				}
				return targetLocation;
			}
			set
			{
				targetLocation = value;
			}
		}

		private Move move;
		/// <summary>
		/// Built on first read and cached. The mover is Attacker cast to Character, the target
		/// point is Target's position when Target is set and the stored location otherwise, and the
		/// weapon is the attacker's. Later changes to those do not reach a built Move, and
		/// assigning null makes the next read rebuild it.
		/// </summary>
		public Move Move 
		{
			get
			{
				if (move == null)
				{
					move = new Move
					{
						Mover = (Character)Attacker,
						Type = MoveType.Attack,
						ActionType = global::Move.Action.Turn,
						TargetCharacter = Target,
						Target = Target != null ? Target.Object.transform.position : targetLocation,
						Weapon = Attacker.Weapon
					};
				}
				return move;
			}
			set
			{
				move = value;
			}
		}
	}

	public class AttackEvent : ReadyAttackEvent { }

	public class EmptyClipEvent : AttackEvent 
	{
		public Queue<IEntity> Targets;
	}

	public class SelectEvent : GameEvent
	{
		private IEntity selector;
		/// <summary>
		/// With nothing stored and no battle running this yields null. Because the setter stores
		/// only in the demo scene, assignments elsewhere are dropped and the battle fallback
		/// applies.
		/// </summary>
		public IEntity Selector 
		{ 
			get
            {
				// if selector is accessed and hasn't been assigned yet, assume it is the Battle Manager trying to select
				if (selector != null)
				{
					return selector;
				}
				else if (BattleManager.InBattle)
				{
					return BattleManager.CurrentAttacker;
				}
				return null;
			}
			set
			{
				// only the demo scene will ever set this
				if (GameManager.IsDemoScene) {
					selector = value;
				}
			}	
		}
		public IEntity Selected;
		public bool IsMouseClick;
	}

	public class ClearSelectionEvent : GameEvent { }

	public class AlertLevelChangedEvent : GameEvent { 
		public AlertLevel AlertLevel;
	}

	public class DeselectEvent : GameEvent 
	{ 
		public IEntity Deselected;
	}

	public class DrawPathEvent : GameEvent 
	{
		public Vector3 Origin;
		public List<Vector3> Path;
		public Character Character;
	}

	public class ChooseAttackEvent : GameEvent { 
		public Character Attacker;
		public IEntity Target;
		public Vector3 TargetLocation;
	}

	public class ChooseDefendEvent : GameEvent { 
		public Character Character;
	}

	public class ReloadEvent : GameEvent 
	{
		public Character Character;
	}

	public class ChooseReloadEvent : GameEvent
	{
		public Character Character;
	}

	public class ChoosePutOutFireEvent : GameEvent 
	{
		public Character Character;
	}

	public class PutOutFireEvent : GameEvent 
	{ 
		public Character Character;
	}

	public class StatusHealthChangeEvent : GameEvent
    {
		public Character Character;
		private int healthChange;
		/// <summary>
		/// the opposite value that it is set to
		/// -5 means it goes down
		/// </summary>
		public int HealthChange
		{
			get
            {
				// Example: assigning 5 reads back as -5, and assigning -8 reads back as 8; writing
				// a read value back flips its sign again.
				return -1 * healthChange;
            }
			set
            {
				healthChange = value;
            }
		}
	}

	public class StatusDamageEvent : GameEvent 
	{
		public Character Character;
		public int Damage;
	}

	/// <summary>
	/// Presentation values default from MessageType while their nullable backing fields are null,
	/// so any assigned value overrides the type rule, even one equal to the default.
	/// </summary>
	public class ShowMessageEvent : GameEvent
	{
		public enum Type
		{
			None,
			Damage,
			Heal,
			Alert,
			Skill,
			Dialog,
			Cutscene
		}

		public enum Animation
        {
			None,
			Rise,
			Fade
        }

		public Type MessageType;
		/// <summary>
		/// Skill, Damage and Heal rise by default; every other type, None included, fades.
		/// </summary>
		public Animation AnimationType
		{
			get
			{
				if (animationType != null)
				{
					return animationType.Value;
				}
				else if (MessageType == Type.Skill || MessageType == Type.Damage || MessageType == Type.Heal)
				{
					return Animation.Rise;
				}
				return Animation.Fade;
			}
			set
			{
				animationType = value;
			}
		}

		public IEntity Receiver;
		private GameObject receivingObj;
		public GameObject ReceivingObj 
		{ 
			get 
			{ 
				// if an object is set, return it
				if (receivingObj != null)
				{
					return receivingObj;
				}
				// otherwise if there is a receiver, return its object
				else if (Receiver != null)
				{
					return Receiver.Object;
				}
				// otherwise return null
				return null;
			} 
			set
			{ 
				receivingObj = value; 
			} 
		}
		public string Message;

		private Animation? animationType;

		private Color? color;
		/// <summary>
		/// Default colors: Damage and Alert bright red, Heal green, Dialog and Cutscene white,
		/// Skill yellow; None falls through to orange.
		/// </summary>
		public Color Color
		{
			get
			{
				if (color != null)
				{
					return color.Value;
				}
				else if (MessageType == Type.Damage || MessageType == Type.Alert)
				{
					return GameColors.BrightRed;
				}
				else if (MessageType == Type.Heal)
				{
					return GameColors.Green;
				}
				else if (MessageType == Type.Dialog || MessageType == Type.Cutscene)
                {
					return Color.white;
                }
				else if (MessageType == Type.Skill)
                {
					return GameColors.Yellow;
                }
				return GameColors.Orange;
			}
			set
			{
				color = value;
			}
		}

		private float? time;
		/// <summary>
		/// Default duration: 1 for Damage and Heal, 1.5 for Alert, 2 for every other type, so a
		/// Skill message gets 2 unless set.
		/// </summary>
		public float Time
        {
			get
			{
				if (time != null)
				{
					return time.Value;
				}
				else if (MessageType == Type.Damage || MessageType == Type.Heal)
				{
					return 1;
				}
				else if (MessageType == Type.Alert)
				{
					return 1.5f;
				}
				return 2;
			}
			set
			{
				time = value;
			}
        }

		public System.Action OnComplete;
	}

	public class JoinBattleEvent : GameEvent
	{
		/// <summary>
		/// A set Character takes precedence and the Pod is then ignored, even if it lists the
		/// character; with neither set the result is false.
		/// </summary>
		public bool IsCharacter(Character character)
		{
			if (Character != null) 
			{
				return Character == character;
			}
			return Pod != null && Pod.Contains(character);
		}

		public Character Character;
		public List<Character> Pod;
	}

	public class HideCharacterEvent : GameEvent
    {
		public Character Character;
    }

	public class RemoveFromBattleEvent : GameEvent 
	{ 
		/// <summary>
		/// Same rule as JoinBattleEvent.IsCharacter: a set Character wins over the Pod, and both
		/// null gives false.
		/// </summary>
		public bool IsCharacter(Character character)
		{
			if (Character != null)
			{
				return Character == character;
			}
			return Pod != null && Pod.Contains(character);
		}

		public Character Character;
		public List<Character> Pod;
	}

	public class AllJoinedBattleEvent : GameEvent { }

	public class StartBattleEvent : GameEvent { }

	public class ScanPathfindingEvent : GameEvent
	{

	}

	public class SignalLostEvent : GameEvent 
	{
	}
}
