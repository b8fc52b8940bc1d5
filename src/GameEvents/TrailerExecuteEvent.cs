/*
 * Carries a trailer camera point and the transition length to it.
 */
using UnityEngine;

namespace GameEvents
{
    public class TrailerExecuteEvent : GameEvent
    {
          public TrailerCameraPoint Element;
          public float TransitionLength;
    }
}
