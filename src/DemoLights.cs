/*
 * Declares an empty MonoBehaviour with no fields or methods.
 */
using Random = UnityEngine.Random;

public class DemoLights : UnityEngine.MonoBehaviour
{

}
