/*
 * A component with an empty Awake, so attaching it adds no behaviour.
 */
using UnityEngine;

public class DisableOnSwitch : MonoBehaviour
{
    void Awake()
    {

    }
}
