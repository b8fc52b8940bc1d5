/*
 * Raises a clear-loading event two seconds after the object starts, and does nothing else.
 */
using System.Collections;
using Random = UnityEngine.Random;

public class CutscenePlaceholder : UnityEngine.MonoBehaviour
{
	void Start()
	{
		StartCoroutine(onSceneStart());
    }

    System.Collections.IEnumerator onSceneStart()
    {
        yield return new UnityEngine.WaitForSeconds(2.0f);

        GameEvents.Events.instance.Raise(new GameEvents.ClearLoadingEvent());
    }
}
