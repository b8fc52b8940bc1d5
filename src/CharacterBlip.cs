/*
 * Shows a character's map sprite and keeps it in step with battle events. Turrets are hidden when
 * the character is set. Joining the battle shows a living, visible character. Death hides the
 * sprite and revival shows it again. At each turn start, a living character's sprite is tinted
 * green if it is the one starting its turn and is tagged Player; otherwise it is put back to its
 * colour from Awake.
 */
using UnityEngine;
using GameEvents;

public class CharacterBlip : MonoBehaviour, ICharacter
{
    [SerializeField]
    public SpriteRenderer sr;
    private Character character;
    /// <summary>
    /// Taken once in Awake, before any tint is applied, so onStartTurn can restore it later.
    /// </summary>
    private Color original;

	void Awake()
	{
	    if (sr != null)
	    {
	        original = sr.color;
	    }
	}

    void OnEnable() 
	{
		Events.instance.AddListener<DeathEvent>(onDeath);
		Events.instance.AddListener<StartTurnEvent>(onStartTurn);
		Events.instance.AddListener<ReviveEvent>(onRevive);
		Events.instance.AddListener<JoinBattleEvent>(onJoinBattleEvent);

	}	
	void OnDisable() 
	{
		Events.instance.RemoveListener<DeathEvent>(onDeath);
		Events.instance.RemoveListener<StartTurnEvent>(onStartTurn);
		Events.instance.RemoveListener<ReviveEvent>(onRevive);
		Events.instance.RemoveListener<JoinBattleEvent>(onJoinBattleEvent);
	}

    public void SetCharacter(Character c)
    {
        character = c;
	    if (character.IsTurret)
	    {
	        sr.enabled = false;
	    }
    }

    private void onJoinBattleEvent(JoinBattleEvent e)
    {
        if (e.IsCharacter(character) && character.IsVisible && !character.Dead)
        {
            sr.enabled = true;
        }
    }

    private void onDeath(DeathEvent e)
    {
        if (e.Character == character)
        {
            sr.enabled = false;
        }
    }

    private void onRevive(ReviveEvent e)
    {
        if (e.Character == character)
        {
            sr.enabled = true;
        }
    }

    private void onStartTurn(StartTurnEvent e)
    {
	    // Dead characters return here and keep whatever colour they last had.
	    if (character == null || character.Dead)
	    {
		    return;
	    }
        if (e.Character == character && character.CompareTag("Player"))
        {
            sr.color = GameColors.Green;
        }
        else
        {
            sr.color = original; 
        }
    }
}
