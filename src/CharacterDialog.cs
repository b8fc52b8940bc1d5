/*
 * Lets the player interact with a nearby character. Within 1.5 units of the current player, a
 * Companion-tagged character raises an AddCompanionEvent and a Character/Merchant-tagged one opens
 * the merchant for the current mission; anything else does nothing.
 */
using UnityEngine;
using GameEvents;

public class CharacterDialog : MonoBehaviour, IConversation, ICharacter
{
	private IEntity entity;

    public bool CanInteract
    {
        get
        {
            return entity != null && ArenaManager.CurrentPlayer != null && Vector3.Distance(entity.Position, ArenaManager.CurrentPlayer.Position) <= 1.5f;
        }
    }

	public void SetCharacter(Character details)
	{
		entity = details;
	}

    public void SetEntity(IEntity entity)
    {
        this.entity = entity;
    }

    public void StartConversation(string id = null)
    {
        if (gameObject.CompareTag("Companion") && CanInteract && entity is Character)
        {
            Events.instance.Raise(new AddCompanionEvent() {Character = entity as Character});
            return;
        }
		if (gameObject.CompareTag("Character/Merchant") && CanInteract)
        {
            Events.instance.Raise(new ShowMerchantEvent() { Mission = GameState.CurrentMission });
        }
    }

    public IEntity Entity
    {
        get { return entity; }
        set {  }
    }

    public Dialog.DialogTree Dialog
    {
        // Needs an entity set through SetCharacter or SetEntity first, because entity is read
        // without a null check.
        get { return entity.Dialog; }
    }
}
