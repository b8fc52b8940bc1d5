using UnityEngine;

/// <summary>
/// Something on the board a character can interact with: doors, loot boxes, activation nodes.
/// </summary>
public interface IInteractable
{
	bool CanInteract { get; }
	void Interact(Transform child = null);
}
