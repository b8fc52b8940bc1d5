/*
 * Grid that drains GameState.DisplayQueue into new cells, one item every 0.25 seconds. It runs
 * only while the object is active and the game is in the base scene or in battle; otherwise items
 * wait in the queue.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NotificationGrid : ItemGrid
{
	bool isRunning;

	protected override void Awake()
	{
		base.Awake();
	}

	void OnEnable()
	{
		if (!isRunning)
		{
			StartCoroutine("showItemQueue");
		}
	}

	void OnDisable()
	{
		if (isRunning)
		{
			isRunning = false;
			StopCoroutine("showItemQueue");
		}
	}

	IEnumerator showItemQueue()
	{
		isRunning = true;
		while (true)
		{
			if (this.gameObject.activeInHierarchy)
			{
				while (canShow() && GameState.DisplayQueue.Count > 0)
				{
					showItem(GameState.DisplayQueue.Dequeue());
					yield return new WaitForSeconds(0.25f);
				}
			}
			yield return null;
		}
	}

	bool canShow()
	{
		return GameManager.IsBaseScene || BattleManager.InBattle;
	}

	void showItem(IDisplay item)
	{
		if (item != null && canShow())
		{
			addToGrid().SendMessage("SetDisplayItem", item);
		}
	}
}
