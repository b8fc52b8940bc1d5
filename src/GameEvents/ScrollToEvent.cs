/*
 * Carries a character and an equipment item to listeners.
 */
namespace GameEvents {
    public class ScrollToEvent : GameEvent
    {
        public Character Character;
        public IEquipment Equipment;
    }
}
