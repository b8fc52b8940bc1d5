using UnityEngine;

// Marks a string field that holds an object's unique id (shown read-only by the editor's drawer).
public class UniqueIdentifierAttribute : PropertyAttribute
{
}
