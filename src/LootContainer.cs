using GameEvents;
using UnityEngine;

/// <summary>
/// Something on the board that holds loot (a crate, a dropped item). It takes its Loot through SetLoot,
/// hides under the fog until seen, and is collected once: a CollectContainerEvent naming it raises the
/// CollectLootEvent that hands its rewards out.
/// </summary>
public abstract class LootContainer : Environment, FogSystem.IFogClipped
{
	protected bool collected;
	private bool clipped = true;

	/// <summary>
	/// The rewards held; null once collected.
	/// </summary>
	public Loot Loot { get; protected set; }

	/// <summary>
	/// Whether the loot can be collected now.
	/// </summary>
	public virtual bool CanCollect
	{
		get
		{
			return !collected && Loot != null;
		}
	}

	#region IFogClipped
	public bool IsClipped
	{
		get
		{
			return clipped;
		}
		set
		{
			bool wasClipped = clipped;
			clipped = value;
			if (sr != null)
			{
				sr.enabled = !clipped;
			}
			if (wasClipped && !clipped)
			{
				onLootVisible();
			}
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

	/// <summary>
	/// Sent by SpawnManager.SpawnLoot to the spawned prefab.
	/// </summary>
	public void SetLoot(Loot loot)
	{
		Loot = loot;
		collected = false;
		switchChildLights(loot != null);
	}

	protected override void Awake()
	{
		base.Awake();
	}

	protected override void Start()
	{
		base.Start();
		// hidden under the fog until the fog of war clears its cell; always seen in test scenes
		IsClipped = !GameManager.IsTestScene;
		Events.instance.Raise(new FogToggleClippingEvent { Clipped = this });
	}

	protected virtual void OnEnable()
	{
		Events.instance.AddListener<CollectContainerEvent>(onCollectContainer);
		Events.instance.AddListener<CollectLootEvent>(onCollectLoot);
	}

	protected virtual void OnDisable()
	{
		Events.instance.RemoveListener<CollectContainerEvent>(onCollectContainer);
		Events.instance.RemoveListener<CollectLootEvent>(onCollectLoot);
	}

	protected virtual void OnDestroy()
	{
		Events.instance.Raise(new FogToggleClippingEvent { Clipped = this });
	}

	/// <summary>
	/// The loot came out of the fog: tell the mission about it.
	/// </summary>
	protected virtual void onLootVisible()
	{
		if (entity != null && Loot != null && !collected)
		{
			Events.instance.Raise(new LootVisibleEvent { Entity = entity });
		}
	}

	private void onCollectContainer(CollectContainerEvent e)
	{
		if (e.Container == this && !collected && Loot != null)
		{
			Events.instance.Raise(new CollectLootEvent { Container = this, Loot = Loot });
		}
	}

	/// <summary>
	/// The loot of this container was handed out: it is empty from now on.
	/// </summary>
	protected virtual void onCollectLoot(CollectLootEvent e)
	{
		if (e.Container == this)
		{
			collected = true;
			Loot = null;
		}
	}
}
