/// <summary>
/// A lock (door lock, scenario lock) opened by an activation node or the tutorial.
/// </summary>
public interface IUnlockable
{
	bool IsUnlocked { get; }
}
