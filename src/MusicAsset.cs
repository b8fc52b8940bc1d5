/*
 * A music clip with its name, credit details and alert level.
 */
using UnityEngine;

public class MusicAsset : ScriptableObject
{
	public string Name;
	public string Credit;
	public string Link;
	public bool ShowCredit;
	public AlertLevel AlertLevel;
	public AudioClip Music;
}
