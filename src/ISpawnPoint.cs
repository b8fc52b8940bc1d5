/// <summary>
/// A place in a room where an asset (character, NPC, environment piece) is spawned.
/// </summary>
public interface ISpawnPoint
{
}
