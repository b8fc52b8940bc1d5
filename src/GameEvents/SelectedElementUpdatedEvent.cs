/*
 * Carries the GameObject that is now the selected element.
 */
using UnityEngine;

namespace GameEvents
{
    public class SelectedElementUpdatedEvent : GameEvent
    {
        public GameObject SelectedElement;
    }
}
