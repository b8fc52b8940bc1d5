using UnityEngine;

// The data of a scene that is not a mission (Title, Base, Intro, ...): Resources/Scenes/Static.
public class SceneData : ScriptableObject, ISceneData
{
	[SerializeField]
	private string sceneName;
	[SerializeField]
	private MusicAsset music;

	public string SceneName
	{
		get { return sceneName; }
	}

	public MusicAsset Music
	{
		get { return music; }
	}
}
