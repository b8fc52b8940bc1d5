/*
 * Carries a dialog tag, a skippable flag and a speaker that is either given directly or built from
 * an NPC asset.
 */
using UnityEngine;

namespace GameEvents {
    public class StartDialogEvent : GameEvent {

        public NPCAsset SpeakerAsset;
        private IEntity speaker;
        public IEntity Speaker {
            get {
                // Built once from SpeakerAsset and then cached; an explicitly set speaker is never
                // replaced.
                if (speaker == null && SpeakerAsset != null) {
                    var npcAssembly = new NPCAssembly {
                        Asset = SpeakerAsset
                    };
                    speaker = npcAssembly.GetNPCCharacter ();
                }
                return speaker;
            }
            set { speaker = value; }
        }

        public string Tag;
        public bool IsSkippable;
    }
}
