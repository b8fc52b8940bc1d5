/*
 * Describes one camera cinematic: its origin, its target entities or points, its duration, its
 * banner text, color and animation, and callbacks for the playback stages. Properties backed by
 * private fields treat an unset value (null, empty, or the enum's None) as a request for a
 * default. That default comes from CinematicType or from the other fields, so it is recomputed on
 * every read. Origin falls back to the visible current player, OriginLocation and TargetLocations
 * derive positions from the entities, and FocusOn checks those derived values before it keeps an
 * explicit focus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameEvents
{
	public class Cinematic
	{
		public enum Focus
        {
			None,
			Both,		// the target and the origin
			Origin,		// just the origin
			Target		// just the target
        }

		public enum Type
		{
			None,
			Standard,           // Zoom the camera in on the targeted character
			Overwatch,			// Overwatch trigger
			ReturnFire,         // Opportunistic overwatch attack (Zoom in on the target)
			CoveringFire,       // Opportunistic overwatch attack
			CombinedArms,		// Opportunistic overwatch attack
			EmptyClip,          // Opportunistic overwatch attack (Zoom in on the target)
			Revive,             // Showing patient revive
			NewEnemySighted,    // Enemy is shown for the first time for the current battle
			EnemySpotted,		// Shown every time an enemy is seen
			Exit,				// Characters escaping
			Find,               // Finding an item
			RewardSighted,      // Seeing a reward
			Step,               // Set away for the camera to step into action mode for a second
			PlayerSpotted,
			HighAlert			// Spotted the player, alert raised
		}

		public enum Animation
		{
			None,
			Slide,
			Shake,
			Persist,
			Hold
		}

		public bool VisibleOnly = true;

		private Focus focusOn;
		/// <summary>
		/// With no explicit focus this is Both when an origin exists and there is any target entity
		/// or location, and Origin otherwise. An explicit Target is kept only if targets or target
		/// locations exist, and an explicit Both only if TargetLocations is non-empty. Everything
		/// else, including an explicit Origin, resolves to Origin. Example: FocusOn = Target with
		/// no Targets and no locations returns Origin. A Both request whose Targets are all null
		/// also degrades to Origin, because null entries are skipped.
		/// </summary>
		public Focus FocusOn
		{
			get
			{
				if (focusOn == Focus.None)
				{
					if (Origin != null)
					{
						if ((Targets != null && Targets.Count > 0) || (TargetLocations != null && TargetLocations.Count > 0))
                        {
							return Focus.Both;
						}
                        else
                        {
							return Focus.Origin;
                        }
					}
					return Focus.Origin;
				}
				else if (focusOn == Focus.Target && ((Targets != null && Targets.Count > 0) || (TargetLocations != null && TargetLocations.Count > 0)))
                {
					return focusOn;
                }
				else if (focusOn == Focus.Both && TargetLocations != null && TargetLocations.Count > 0)
                {
					return focusOn;
                }
				return Focus.Origin;
			}
			set
			{
				focusOn = value;
			}
		}

		public float PanTime = 0;
		public float ExtraDelay { private get; set; } = 0;
		public float YieldDelay = 3;
		/// <summary>
		/// Step cinematics always use 1. Every other type uses Settings.CinematicTime plus
		/// ExtraDelay, so a configured time of 2 and an ExtraDelay of 0.5 give 2.5.
		/// </summary>
		public float Delay
		{ 
			get
            {
				if (CinematicType == Type.Step)
                {
					return 1;
                }
				return Settings.CinematicTime + ExtraDelay; 
			} 
		}
		private IEntity origin;
		/// <summary>
		/// Falls back to the current player only when neither an origin entity nor an origin
		/// location was assigned and that player exists and is visible. Assigning just
		/// OriginLocation therefore leaves Origin null.
		/// </summary>
		public IEntity Origin
        {
            get
            {
				if (origin == null && originLocation == null  && ArenaManager.CurrentPlayer != null && ArenaManager.CurrentPlayer.IsVisible)
                {
					return ArenaManager.CurrentPlayer;
                }
				return origin;
			}
			set
            {
				origin = value;
            }
        }

		private Vector3? originLocation;
		/// <summary>
		/// An assigned location wins, then the position of Origin, including its current-player
		/// fallback; the result is null only when neither yields one.
		/// </summary>
		public Vector3? OriginLocation
        {
            get
            {
				if (originLocation != null)
                {
					return originLocation.Value;
				}
				else if (Origin != null)
				{
					return Origin.Position;
				}
                return null;
            }
            set
            {
				originLocation = value;
            }
        }

		public List<IEntity> Targets;
		private List<Vector3> targets;
		/// <summary>
		/// Assigned points win when non-empty. Otherwise the positions of the non-null Targets are
		/// projected into a new list on every read, so edits to that returned list are lost, while
		/// edits to an assigned list persist. The result is never null: it is an empty list when
		/// nothing applies.
		/// </summary>
		public List<Vector3> TargetLocations
        {	
			get
			{
				if (targets != null && targets.Count > 0)
				{
					return targets;
				}
				else if (Targets != null && Targets.Count > 0)
				{
					return Targets.Where(t => t != null).Select(t => t.Position).ToList();
				}
				return new List<Vector3>();
				
			}
            set
            {
				targets = value;
            }
        }

		public Type CinematicType;
		private Color? textColor;
		/// <summary>
		/// An explicit color wins. Otherwise Overwatch, Revive and Exit are green; ReturnFire,
		/// CoveringFire, CombinedArms, EmptyClip, EnemySpotted, PlayerSpotted and HighAlert are
		/// red; Standard and every unlisted type are white.
		/// </summary>
		public Color TextColor
        {
			get
			{
				if (textColor != null)
                {
					return textColor.Value;
                }
				switch (CinematicType)
                {
					case Type.Standard:
						{
							return Color.white;
						}
					case Type.Overwatch:
						{
							return GameColors.Green;
						}
					case Type.ReturnFire:
						{
							return Color.red;
						}
					case Type.CoveringFire:
						{
							return Color.red;
						}
					case Type.CombinedArms:
						{
							return Color.red;
						}
					case Type.EmptyClip:
						{
							return Color.red;
						}
					case Type.Revive:
						{
							return GameColors.Green;
						}
					case Type.EnemySpotted:
                        {
							return Color.red;
						}
					case Type.Exit:
						{
							return GameColors.Green;
						}
					case Type.PlayerSpotted:
						{
							return Color.red;
						}
					case Type.HighAlert:
						{
							return Color.red;
						}
				}
				return Color.white;

			}
            set
            {
				textColor = value;
            }
        }
		private string message;
		/// <summary>
		/// A null or empty message is replaced by localized text for the listed types, so assigning
		/// an empty string restores the default. Types without a case, Standard among them, yield
		/// an empty string.
		/// </summary>
		public string Message
        {
			get
			{
				if (string.IsNullOrEmpty(message))
				{
					switch (CinematicType)
					{
						case Type.Exit:
							return I2.Loc.ScriptLocalization.scenarios_verb_escape;
						case Type.Overwatch:
							return I2.Loc.ScriptLocalization.Overwatch;
						case Type.ReturnFire:
							return I2.Loc.ScriptLocalization.skill_name_return_fire;
						case Type.CoveringFire:
							return I2.Loc.ScriptLocalization.skill_name_covering_fire;
						case Type.CombinedArms:
							return I2.Loc.ScriptLocalization.skill_name_combined_arms;
						case Type.EmptyClip:
							return I2.Loc.ScriptLocalization.skill_name_bullet_hell;
						case Type.Revive:
							return I2.Loc.ScriptLocalization.code_cinematic_revive;
						case Type.EnemySpotted:
							return I2.Loc.ScriptLocalization.code_cinematic_spotted;
						case Type.PlayerSpotted:
							return I2.Loc.ScriptLocalization.code_cinematic_active;
						case Type.HighAlert:
							return I2.Loc.ScriptLocalization.code_cinematic_alerted;
					}
					return "";
				}
				return message;
			}
			set
            {
				message = value;
            }
        }
		private Animation animation;
		/// <summary>
		/// None marks the animation as unset, so assigning None cannot silence a type default.
		/// ReturnFire, CoveringFire, CombinedArms, EmptyClip, Revive and Exit slide; EnemySpotted
		/// and HighAlert shake; Overwatch and unlisted types stay None.
		/// </summary>
		public Animation CinematicAnimation
        {
            get
            {
				if (animation == Animation.None) 
				{
					switch (CinematicType)
					{
						case Type.Overwatch:
							{
								return Animation.None;
							}
						case Type.ReturnFire:
						case Type.CoveringFire:
						case Type.CombinedArms:
						case Type.EmptyClip:
						case Type.Revive:
						case Type.Exit:
						{
							return Animation.Slide;
						}
						case Type.EnemySpotted:
						case Type.HighAlert:
						{
							return Animation.Shake;
						}
					}
					return Animation.None;
				}
				return animation;
            }
            set
            {
				animation = value;
            }
        }

		public Action OnStart;
        public Action OnFocus;
        public Func<bool> WaitUntil;
        public Func<bool> YieldUntil;
        public Func<bool> Skip;
        public Action OnSkipComplete;
        public Action OnComplete;

        public bool SpotlightsOn = true;
    }
}
