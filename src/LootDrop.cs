using GameEvents;
using UnityEngine;

/// <summary>
/// Loot dropped on the floor (by a dead enemy): a player character that ends its move on it picks it up.
/// </summary>
public class LootDrop : LootContainer
{
	[SerializeField]
	private float pickUpDistance = 0.5f;

	protected override void OnEnable()
	{
		base.OnEnable();
		Events.instance.AddListener<MoveCompletedEvent>(onMoveCompleted);
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		Events.instance.RemoveListener<MoveCompletedEvent>(onMoveCompleted);
	}

	private void onMoveCompleted(MoveCompletedEvent e)
	{
		if (CanCollect && e.Character.CompareTag("Player") && Vector3.Distance(e.Character.Position, transform.position) <= pickUpDistance)
		{
			Events.instance.Raise(new PlayerCanCollectLootEvent { Character = e.Character, Container = this });
			Events.instance.Raise(new CollectContainerEvent { Container = this });
		}
	}

	protected override void onCollectLoot(CollectLootEvent e)
	{
		base.onCollectLoot(e);
		if (e.Container == this)
		{
			gameObject.SetActive(false);
		}
	}
}
