/// <summary>
/// Records a scene name and a save point ID.
/// </summary>
[System.Serializable]
public class SceneState
{
    public string Name;
    public string SavePointId;
}
