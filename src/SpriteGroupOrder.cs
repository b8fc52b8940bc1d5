/*
 * Keeps a SortingGroup on the object so that objects lower on screen draw in front, using an order
 * of y × -10 rounded. The order is computed at Start and again every LateUpdate while the assigned
 * character moves. Death or destroyed cover moves the group to the "Environment Below" layer, and
 * revive restores "Characters".
 */
using UnityEngine;
using UnityEngine.Rendering;

public class SpriteGroupOrder : MonoBehaviour, ICharacter
{
	private Transform sortTransform;
	private Character character;
	private SortingGroup sortingGroup;

    void Awake ()
	{
		sortingGroup = UIUtils.GetOrAddComponent<SortingGroup> (gameObject);
		sortingGroup.sortingLayerName = "Characters";

		sortTransform = transform;
    }

    void OnEnable ()
    {
		GameEvents.Events.instance.AddListener<GameEvents.DeathEvent>(onDeath);
		GameEvents.Events.instance.AddListener<GameEvents.ReviveEvent>(onRevive);
        GameEvents.Events.instance.AddListener<GameEvents.CoverDestroyedEvent>(onCoverDestroyed);
    }
    void OnDisable ()
    {
		GameEvents.Events.instance.RemoveListener<GameEvents.DeathEvent>(onDeath);
		GameEvents.Events.instance.RemoveListener<GameEvents.ReviveEvent>(onRevive);
        GameEvents.Events.instance.RemoveListener<GameEvents.CoverDestroyedEvent>(onCoverDestroyed);
    }

    void Start ()
	{
		updateSortOrder ();
    }

	void LateUpdate ()
	{
		// The character is null until SetCharacter is called, so static objects are sorted only
		// once.
		if (character != null && character.IsMoving)
		{
			updateSortOrder ();
		}
	}

	void updateSortOrder ()
	{
		// For example, y = 2.34 gives -23 and y = -1.5 gives 15, so the lower object gets the
		// higher order and draws on top.
		sortingGroup.sortingOrder = Mathf.RoundToInt (sortTransform.position.y * -10);
	}

    void onCoverDestroyed(GameEvents.CoverDestroyedEvent e)
    {
        // Compares the cover object itself, not a character, because cover has no Character.
        if (e.Cover == gameObject)
        {
            sortingGroup.sortingLayerName = "Environment Below";
        }
    }
    void onDeath (GameEvents.DeathEvent e)
	{
		if (e.Character == character)
		{
			sortingGroup.sortingLayerName = "Environment Below";
		}
	}

	void onRevive (GameEvents.ReviveEvent e)
	{
		if (e.Character == character)
		{
			sortingGroup.sortingLayerName = "Characters";
		}
	}

	public void SetCharacter (Character details)
	{
		character = details;
	}
}
