/*
 * Names a character and a status effect kind. Each read of StatusEffect wraps the first
 * status-effect asset whose Status matches in a new CharacterStatus, whose Asset is null when none
 * matches.
 */
using System.Linq;

namespace GameEvents {
    public class AddStatusEffectEvent : GameEvent {
        public Character Character;
        public CharacterStatus.Effect Effect;

        public CharacterStatus StatusEffect {
            get {
                return new CharacterStatus { Asset = AssetFinder.AllStatusEffects.Where (s => s.Status == Effect).FirstOrDefault () };
            }
        }
    }
}
