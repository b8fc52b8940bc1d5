using UnityEngine;

// The build's version (Resources/Version), shown in bug reports and compared with the latest version online.
public class GameVersion : ScriptableObject
{
	public string Revision;
}
