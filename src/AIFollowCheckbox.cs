/*
 * Holds an inspector-assigned Toggle reference and defines no behavior.
 */
using UnityEngine;
using UnityEngine.UI;

public class AIFollowCheckbox : MonoBehaviour
{
    [SerializeField] private Toggle toggle;
}
