// What a scene needs to know about itself: its name and its music.
public interface ISceneData
{
	string SceneName { get; }
	MusicAsset Music { get; }
}
