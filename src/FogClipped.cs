/*
 * Shows or hides this object's sprite renderers under fog and tells any attached character whether
 * it is visible. Clipping starts on in Awake, is lifted in Start for the title and demo scenes,
 * and is reset by SetCharacter. After that it follows clipping events for the same character
 * instance. Start and OnDestroy both raise a toggle event carrying this component.
 */
using UnityEngine;

public class FogClipped : MonoBehaviour, FogSystem.IFogClipped, ICharacter
{
	bool clipped = false;
	[SerializeField]
	SpriteRenderer[] renderers;
	Character character;

	void Awake()
	{
		// An empty serialized list falls back to every SpriteRenderer in this object and its
		// children.
		if (renderers.Length == 0)
		{
			renderers = GetComponentsInChildren<SpriteRenderer>();
		}
		IsClipped = true;
	}

	void Start()
	{
		if (GameManager.IsTitleScene || GameManager.IsDemoScene) IsClipped = false;
		GameEvents.Events.instance.Raise(new GameEvents.FogToggleClippingEvent{ Clipped = this });
	}

	void OnEnable()
	{
		GameEvents.Events.instance.AddListener<GameEvents.FogCharacterClippingEvent>(onFogCharacterClipping);
	}

	void OnDisable()
	{
		GameEvents.Events.instance.RemoveListener<GameEvents.FogCharacterClippingEvent>(onFogCharacterClipping);
	}

	void OnDestroy()
	{
		GameEvents.Events.instance.Raise(new GameEvents.FogToggleClippingEvent{ Clipped = this });
	}

	void onFogCharacterClipping(GameEvents.FogCharacterClippingEvent e)
	{
		// Only events for this exact character object apply.
		if (ReferenceEquals(character, e.Character))
		{
			IsClipped = e.Clipped;
		}
	}

	bool shouldShowBlip
	{
		get
		{
			if (character != null)
			{
				if (character.IsTurret)
				{
					// Turrets also stay hidden when they are not in battle.
					return !clipped && !character.Dead && BattleManager.IsInBattle(character);
				}
				return !clipped && !character.Dead;
			}
			return !clipped;
		}
	}

	#region IFogClipped implementation

	public bool IsClipped
	{
		get
		{
			return clipped;
		}

		set
		{
			// The field is stored first because shouldShowBlip reads it.
			clipped = value;
			if (character != null)
				character.IsVisible = !value;
			foreach (SpriteRenderer renderer in renderers)
				renderer.enabled = shouldShowBlip;
		}
	}

	public Vector3 Center
	{
		get
		{
			return transform.position;
		}
	}

	#endregion

	#region ICharacter implementation

	public void SetCharacter(Character details)
	{
		character = details;
		// Enemy-tagged objects start hidden outside the title and demo scenes, and all other
		// objects start shown.
		IsClipped = (CompareTag("Enemy") && !GameManager.IsTitleScene && !GameManager.IsDemoScene);
	}

	#endregion
}
