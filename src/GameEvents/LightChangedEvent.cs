/*
 * Carries a light source and whether it is now on.
 */
namespace GameEvents
{
    public class LightChangedEvent : GameEvent
    {
        public LightSource Light;
        public bool IsOn;
    }
}
