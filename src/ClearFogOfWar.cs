/*
 * Removes fog of war for a scene. While enabled it turns on the fog shader keyword and global
 * brightness, and on each scene start it clears the current mission map's explored and visible
 * layers. Any object that announces itself through a clipping toggle event is set unclipped, so
 * nothing stays hidden.
 */
using UnityEngine;

/// <summary>
/// Class that clears the whole fog of war map when a scene starts.
/// </summary>
public class ClearFogOfWar : MonoBehaviour {
	
	Map map;
	Camera fogCamera;
	MissionManager mgr;
	public float Unexplored = 0f;
	public float Explored = 0.6f;

	void Awake () {
		fogCamera = GetComponent<Camera>();
		mgr = GameObject.FindObjectOfType<MissionManager>();
	}

	void OnEnable()
	{
		GameEvents.Events.instance.AddListener<GameEvents.SceneStartEvent>(onSceneStart);
		GameEvents.Events.instance.AddListener<GameEvents.FogToggleClippingEvent>(onRegisterClipped);
		Shader.EnableKeyword("FOG_OF_WAR_ON");
		// This is pushed only here, so changes to Unexplored or Explored take effect only after
		// the component is enabled again.
		Shader.SetGlobalVector("_FogBrightness", new Vector2(Unexplored, Explored));
	}

	void OnDisable()
	{
		GameEvents.Events.instance.RemoveListener<GameEvents.SceneStartEvent>(onSceneStart);
		GameEvents.Events.instance.RemoveListener<GameEvents.FogToggleClippingEvent>(onRegisterClipped);
		Shader.DisableKeyword("FOG_OF_WAR_ON");
	}

	void onSceneStart (GameEvents.SceneStartEvent e)
	{
		// The lookup in Awake can come back null, so it is retried here; clearing is skipped while
		// there is still no manager or mission.
		if (mgr == null)
		{
			mgr = GameObject.FindObjectOfType<MissionManager>();
		}
		if (mgr != null && mgr.CurrentMission != null)
		{
			map = mgr.CurrentMission.Map;
			clearFog();
		}
	}

	void clearFog()
	{

		map.ClearMap(Map.Layer.Explored);
		map.ClearMap(Map.Layer.Visible);
		map.Apply();
	}

	#region FogEvents

	void onRegisterClipped(GameEvents.FogToggleClippingEvent e)
	{
		e.Clipped.IsClipped = false;
	}

	#endregion
}
