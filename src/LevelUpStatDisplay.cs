using UnityEngine;

/// <summary>
/// Every Unity callback here is empty.
/// </summary>
public class LevelUpStatDisplay : MonoBehaviour
{
    // Use this for initialization
    void Awake()
    {
    }

    void OnEnable()
    {
    }

    void OnDisable()
    {
    }

    // Use this for initialization
    void Start()
    {
    }
}
