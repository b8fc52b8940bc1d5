/*
 * Builds a character's layered animation from its equipment parts. Each part type with a sprite
 * gets its own animator under an "animators" child that carries a SortingGroup, and non-weapon
 * parts with a prefab also get an attachment. ICharacterAnimation set calls fan out to every layer
 * so they play in step, while reads come from the first layer. The group's sorting order is
 * recomputed from vertical position at Start, on each frame of movement, and after moves, death
 * and revival. Its sorting layer changes for turrets and when this object is the cover that was
 * destroyed.
 */
using System.Collections.Generic;
using System.Linq;
using GameEvents;
using UnityEngine;
using UnityEngine.Rendering;

public class CharacterLayers : MonoBehaviour, ICharacterAnimation, ICharacter
{
	[SerializeField]
	private GameObject animatorPrefab;

	[SerializeField]
	private Transform blobShadow;
    
	private GameObject parent;
	private Dictionary<EquipmentType, Animator> animators;
	private Character character;
    private SortingGroup sortingGroup;
    private Transform sortTransform;

	private void Awake()
	{
        animators = new Dictionary<EquipmentType, Animator>();
        parent = new GameObject("animators");
        parent.transform.SetParent(transform);
        parent.transform.localPosition = Vector3.zero;
        
        sortingGroup = UIUtils.GetOrAddComponent<SortingGroup>(parent);
        sortingGroup.sortingLayerName = "Characters";
        sortTransform = transform;
    }

	void OnEnable() 
	{
		Events.instance.AddListener<DeathEvent>(onDeath);
		Events.instance.AddListener<ReviveEvent>(onRevive);
		Events.instance.AddListener<CoverDestroyedEvent>(onCoverDestroyed);
		Events.instance.AddListener<MoveCompletedEvent>(onMoveCompleted);
		Events.instance.AddListener<TurretActivatedEvent>(onTurretActivated);
            }
	void OnDisable() 
	{
		Events.instance.RemoveListener<DeathEvent>(onDeath);
		Events.instance.RemoveListener<ReviveEvent>(onRevive);
		Events.instance.RemoveListener<CoverDestroyedEvent>(onCoverDestroyed);
		Events.instance.RemoveListener<MoveCompletedEvent>(onMoveCompleted);
		Events.instance.RemoveListener<TurretActivatedEvent>(onTurretActivated);
    }

	/// <summary>
	/// SetCharacter must have run first, since updateSortOrder reads character.Dead.
	/// </summary>
	void Start()
	{
	    updateSortOrder();
	}

    void LateUpdate()
    {
        if (character != null && character.IsMoving)
        {
            updateSortOrder();
        }
    }

    private void updateSortOrder()
    {
        // Lower positions draw in front, and a dead character sits two steps below a living one.
        // At y = 2.34 the base is -23, giving -22 alive and -24 dead.
        sortingGroup.sortingOrder = Mathf.RoundToInt(sortTransform.position.y * -10) - (character.Dead ? 1 : -1);
    }

    private void onMoveCompleted(MoveCompletedEvent e)
    {
        if (e.Character == character)
        {
            updateSortOrder();
        }
    }

    private void onCoverDestroyed(CoverDestroyedEvent e)
    {
        if (e.Cover == gameObject)
        {
            sortingGroup.sortingLayerName = "Environment Below";
        }
    }

	private void onDeath(DeathEvent e)
	{
        if (e.Character == character)
        {
            updateSortOrder();
        }
	}

    private void onRevive(ReviveEvent e)
    {
        if (e.Character == character)
        {
            updateSortOrder();
        }
    }

    private void onTurretActivated(TurretActivatedEvent e)
    {
        if (e.Character == character && character.CompareTag("Turret"))
        {
            sortingGroup.sortingLayerName = "Characters";
        }
    }

	private void setUpLayers()
	{
		foreach(var equip in character.Parts)
		{
			// Only the first part of each type that builds an animator is used. A part with no
			// SpriteID adds no key, so a later part of the same type is still processed.
			if (!animators.ContainsKey(equip.Type)) 
			{
				if (!string.IsNullOrEmpty(equip.SpriteID))
				{
					var layer = Instantiate(animatorPrefab);
					layer.transform.localScale = character.SpriteScale;
                    layer.SendMessage("SetCharacter", character);
                    layer.SendMessage("SetType", equip.Type);

                    layer.transform.SetParent(parent.transform);
					layer.transform.localPosition = Vector3.zero;

					animators.Add(equip.Type, layer.GetComponent<Animator>());
					
					// Sent after the animator is stored and without DontRequireReceiver, so the
					// layer prefab must handle SetCharacter, SetType and SetItem.
					layer.SendMessage("SetItem", equip);
                }
                if (equip.Type != EquipmentType.Weapon && equip.Prefab != null)
                {
                    // instantiate the attachments
                    var go = Instantiate(equip.Prefab);
                    go.transform.SetParent(transform);
                    go.transform.localPosition = Vector3.zero;
                    go.SendMessage("SetCharacter", character, SendMessageOptions.DontRequireReceiver);
                }
			}
		}
	}

	private void setLayerOrder()
	{
		foreach(var type in CharacterUtils.GetCharacterLayerOrder())
		{
			if (animators.ContainsKey(type))
			{
				// Each matching layer is moved to the front of the child list in turn, so for an
				// order of A, B, C the children end up as C, B, A.
				animators[type].gameObject.transform.SetAsFirstSibling();
			}
		}
	}

	public void SetCharacter(Character details)
	{
	    character = details;
	    if (details.CompareTag("Turret"))
	    {
	        // Turrets start in the lower layer; onTurretActivated moves them back to "Characters".
	        sortingGroup.sortingLayerName = "Environment Below";
	    }

		setUpLayers();
		setLayerOrder();
	    if (blobShadow)
	    {
	        if (details.Class == Character.ClassType.AnnihilatorMech)
	        {
	            blobShadow.localScale = new Vector3(2.0f, 2.0f, 0.0f);
	        }
	        else
	        {
	            blobShadow.localScale = character.SpriteScale;
	        }
	    }
	}
	
	public void SetAnimationSpeed(float speed)
	{
		foreach(var animator in animators.Values)
		{
			animator.speed = speed;
		}
	}

	public void SetBool(string name, bool value)
	{
		foreach(var animator in animators.Values)
		{
			animator.SetBool(name, value);
		}
	}
	
	public void SetFloat(string name, float value)
	{
		foreach(var animator in animators.Values)
		{
			animator.SetFloat(name, value);
		}
	}

	public void SetInteger(string name, int value)
	{
		foreach(var animator in animators.Values)
		{
			animator.SetInteger(name, value);
		}
	}

	public bool GetBool(string name)
	{
		if (animators.Count == 0) 
		{
			return false;
		}
		// Every layer receives the same set calls, so one layer's value stands for all. With no
		// layers, the defaults false or 0 are returned.
		return animators.Values.FirstOrDefault().GetBool(name);
	}
	
	public float GetFloat(string name)
	{
		if (animators.Count == 0) 
		{
			return 0;
		}
		return animators.Values.FirstOrDefault().GetFloat(name);
	}

	public int GetInteger(string name)
	{
		if (animators.Count == 0) 
		{
			return 0;
		}
		return animators.Values.FirstOrDefault().GetInteger(name);
	}
}
