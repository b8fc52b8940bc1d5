/*
 * Declares payload classes for menus and UI: character and equipment previews, purchases, screen
 * resolution, camera zoom, volume, cursor, alerts and confirmations, modals, maps, loot containers
 * and usable items. Most are plain field holders. A few properties choose between a value the
 * sender set and one derived at read time from AssetFinder, ScreenResolutionManager or a target
 * character. Localised button labels are filled from ScriptLocalization when each event is
 * constructed.
 */
using System.Collections.Generic;
using System.Linq;
using Rewired;
using UnityEngine.UI;
using I2.Loc;

namespace GameEvents {
    public class PreviewCharacterEvent : GameEvent {
        public Character Character;
    }
    public class ChooseCharacterEvent : GameEvent {
        public Character Character;
    }
    public class AddCharacterEvent : GameEvent {
        public Character Character;
    }
    public class RemoveCharacterEvent : GameEvent {
        public Character Character;
    }
    public class UpdateCharactersEvent : GameEvent {
        public List<Character> Team;
        public List<Character> SendToBase;
    }
    public class PreviewNameEvent : GameEvent {
        public Character Character;
        public string Name;
    }
    public class PreviewEquipmentEvent : GameEvent {
        public Character Character;
        public IEquipment Equipment;
        public EquipmentType Type;
    }
    public class UpdateCharacterNameEvent : GameEvent {
        public Character Character;
        public string Name;
    }
    public class UpdateDefaultEquipmentEvent : GameEvent {
        public Character Character;
        public IEquipment Equipment;
        public EquipmentType Type;
    }
    public class CompleteTransactionEvent : GameEvent {
        public List<IPurchaseable> Purchases;
    }
    public class PreviewPurchaseableEvent : GameEvent {
        public IPurchaseable Purchaseable;
    }
    public class ShowPurchaseableEvent : GameEvent {
        public IPurchaseable Purchaseable;
    }
    public class RemovePurchaseableEvent : GameEvent {
        public IPurchaseable Purchaseable;
    }
    public class AddPurchaseableEvent : GameEvent {
        public IPurchaseable Purchaseable;
    }
    public class BuyPurchaseableEvent : GameEvent {
        public IPurchaseable Purchaseable;
    }
    public class CharacterUpdatedEvent : GameEvent {
        public Character Character;
    }
    
    public class UpdateScreenResolutionEvent : GameEvent {
        /// <summary>
        /// An index within the bounds of ScreenResolutionManager.AvailableResolutions wins over a
        /// resolution set directly. An unset or too-large index falls back to the stored
        /// resolution; for example, index 5 with three available resolutions returns the stored
        /// value.
        /// </summary>
        public UnityEngine.Resolution Resolution {
            get {
                if (index != null && (int)index < ScreenResolutionManager.AvailableResolutions.Length) {
                    return ScreenResolutionManager.AvailableResolutions[(int)index];
                }
                return resolution;
            }
            set {
                resolution = value;
            }
        }

        UnityEngine.Resolution resolution;
        /// <summary>
        /// Nullable so that "no index" can be told apart from index 0. Index is write-only and is
        /// read only by the Resolution getter.
        /// </summary>
        int? index;
        public int Index {
            set {
                index = value;
            }
        }
    }
    public class SelectPanelEvent : GameEvent {
        public UIPanel Panel;
    }
    public class DeselectPanelEvent : GameEvent {
        public UIPanel Panel;
    }
    public class ShowControllerOutlineEvent : GameEvent {
        public UnityEngine.Transform Parent;
        public UnityEngine.Transform Transform;
    }
    public class HideControllerOutlineEvent : GameEvent {
        public UnityEngine.Transform Parent;
        public UnityEngine.Transform Transform;
    }
    public class OpenBugReportEvent : GameEvent {}
    public class ChangeScreenResolutionUIEvent : GameEvent {}
    public class UpdateFullscreenEvent : GameEvent {
        public bool Fullscreen;
    }
    public class NewScreenResolutionsEvent : GameEvent {
        public UnityEngine.Resolution[] Resolutions;
    }
    public class ChangeCameraZoomEvent : GameEvent {
        public float OrthographicSize;
        /// <summary>
        /// Both are nullable, so each can be left unset independently of OrthographicSize.
        /// </summary>
        public int? Index;
        public int? Direction;
    }
    public class CameraZoomUpdatedEvent : GameEvent {
        public float OrthographicSize;
        public int Index;
    }
    public class UpdateVolumeEvent : GameEvent {
        public enum Type {
            /// <summary>
            /// None is the first member, so it is the default VolumeType of a new event.
            /// </summary>
            None, Music, Sound, Voice, UISound
        }
        public Type VolumeType;
        public float Volume;
    }
    public class PlayerInputUpdatedEvent : GameEvent {
        public bool IsGettingInput;
    }
    public class CenterCursorEvent : GameEvent {
        /// <summary>
        /// Nullable so that the location can be omitted.
        /// </summary>
        public UnityEngine.Vector3? Location;
    }

    public class UpdateCursorEvent : GameEvent {
        CustomCursorAsset asset;
        public CustomCursorAsset Asset {
            // An explicit asset wins. Otherwise the first cursor asset with a matching Type is
            // looked up on each read, is not cached, and may be null.
            get {
                if (asset != null) {
                    return asset;
                }
                return AssetFinder.AllCursors.Where(c=>c.Type == Type).FirstOrDefault();
            } 
            set {
                asset = value;
            }
        }

        CustomCursorAsset.CursorType type;
        public CustomCursorAsset.CursorType Type {
            // Taken from the asset when one is set, so Asset and Type agree. The stored type
            // matters only when no asset is given.
            get {
                if (asset != null) {
                    return asset.Type;
                } else {
                    return type;
                }
            }
            set {
                type = value;
            }
        }
    }
    public class UpdatedParticipantsEvent : GameEvent {

    }
    public class UpdateTargetsEvent : GameEvent {

    }

    public class OpenAlertEvent : GameEvent {
        public System.Action Action;
        public string Message;
        public bool IsAfter;
        /// <summary>
        /// Initialised from ScriptLocalization when the event is constructed; a sender may replace
        /// it with its own label.
        /// </summary>
        public string OKButton = ScriptLocalization.code_ok;
    }
    public class OpenConfirmEvent : GameEvent {
        /// <summary>
        /// Takes a bool, unlike OpenAlertEvent's parameterless Action.
        /// </summary>
        public System.Action<bool> Action;
        public string Message;
        public bool ShowClose;
        public string OKButton = ScriptLocalization.code_ok;
        public string CancelButton = ScriptLocalization.code_cancel;
    }
    public class ShowPromoModalEvent : GameEvent {
        public PromoUI.PromoType PromoType;
    }
    public class ClearPromoModalEvent : GameEvent {
        public PromoUI.PromoType Type;
    }
    public class ShowBuyModalEvent : GameEvent {
    }
    public class CloseModalEvent : GameEvent {
        public UnityEngine.GameObject Modal;
    }

    public class ExpandMapEvent : GameEvent {
    }
    public class ShowMapEvent : GameEvent {
        public UnityEngine.Texture Minimap;
    }
    public class HideMapEvent : GameEvent {
    }

    public class ShowArenaLoadEvent : GameEvent {
    }

    public class ShowMenuEvent : GameEvent {
        public MainMenu.Screen Screen;
        public Character Character;
    }
    public class HideMenuEvent : GameEvent {
    }
    public class ShowSettingsEvent : GameEvent {
    }
    public class ShowCreditsEvent : GameEvent {
    }

    public class RefreshStatsEvent : GameEvent {
        public IEntity Entity;
    }
    public class RefreshCharactersEvent : GameEvent {
    }
    public class RotateAvatarEvent : GameEvent {
        public Character Character;
        public int Index;
    }

    public class OpenContainerEvent : GameEvent {
        public LootContainer Container;
    }
    public class CollectContainerEvent : GameEvent {
        public LootContainer Container;
    }
    public class DropLootEvent : GameEvent {
        public LootContainer Container;
        public Loot Loot;
    }
    public class EnemyDropLootEvent : GameEvent {
        public Character Character;
        public Loot Loot;
    }
    public class CloseContainerEvent : GameEvent {
        public LootContainer Container;
    }
    public class SaveStartEvent : GameEvent { }
    public class SaveEndEvent : GameEvent { }
    
    [System.Obsolete("Use ShowDisplayItem event instead")]
    public class ShowStatEvent : GameEvent {
        public PlayerStat.Type Type;
        /// <summary>
        /// Looked up in AssetFinder.AllStats on every read; yields null when no stat has the given
        /// Type.
        /// </summary>
        public PlayerStat Stat => AssetFinder.AllStats.Where(s => s.StatType == Type).FirstOrDefault();
    }
    public class ShowScoreboardEvent : GameEvent {
    }
    public class ShowCharacterHelpEvent : GameEvent {
        public Character Character;
        public string Title;
        public string Description;
        public int Value;
        public CharacterStats Stats;
    }
    public class HideCharacterHelpEvent : GameEvent {
    }

    public class ShowUsableItemEvent : GameEvent {
        public IUsable Item;
    }
    public class ChooseUseItemEvent : GameEvent {
        public IUsable Item;
        public Character Character;
        public Character Target;

        UnityEngine.Vector3 targetLocation;
        /// <summary>
        /// A set Target overrides any stored location by returning its Position. The stored value
        /// is used only when there is no Target.
        /// </summary>
        public UnityEngine.Vector3 TargetLocation {
            get {
                if (Target != null) {
                    return Target.Position;
                }
                return targetLocation;
            }
            set {
                targetLocation = value;
            }
        }
    }
}
