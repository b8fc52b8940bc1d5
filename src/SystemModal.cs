/*
 * Lists one grid cell per save slot: a load and delete cell for each filled slot, and a new game
 * and save cell for each empty one. Startup rebuilds the whole grid from
 * GameState.instance.SaveSlots. It runs again after any action that changes the slots, and one
 * frame after a CancelNewGameEvent. Slot actions are raised as events. A confirm dialog comes
 * first when loading outside the title scene, when starting over a filled slot, when deleting, and
 * when the prologue can be skipped.
 */
using System.Collections;
using GameEvents;
using I2.Loc;
using UnityEngine;

public class SystemModal : ItemGrid
{
	[SerializeField]
	private GameObject newSlotPrefab;
	[SerializeField]
	private PoolManager.Object newSlotPoolType;

	protected override void Awake()
	{
		base.Awake();
	}

	private void OnEnable()
	{
		Events.instance.AddListener<CancelNewGameEvent>(onCancelNewGame);
	}

	private void OnDisable()
	{
		Events.instance.RemoveListener<CancelNewGameEvent>(onCancelNewGame);
	}

	private void onCancelNewGame(CancelNewGameEvent e)
	{
		StartCoroutine(reset());
	}

	private IEnumerator reset()
	{
		yield return null;
		Startup();
	}

	public void Startup()
	{
		// Each child gets a Reset message before it is destroyed. Destroy takes effect only at
		// frame end, so DetachChildren takes the children off parent right away.
		foreach (Transform child in parent)
		{
			if (child.gameObject != null)
			{
				child.gameObject.SendMessage("Reset");
				Object.Destroy(child.gameObject);
			}
		}
		parent.DetachChildren();
		// A null entry marks an empty slot, which gets a new-game cell.
		foreach (SaveData save in GameState.instance.SaveSlots)
		{
			if (save != null)
			{
				addSaveSlot(save);
			}
			else
			{
				addNewSlot();
			}
		}
	}

	private void addSaveSlot(SaveData save)
	{
		SlotSaveData component = addToGrid().GetComponent<SlotSaveData>();
		component.OnLoadClicked = (System.Action<int>)System.Delegate.Combine(component.OnLoadClicked, new System.Action<int>(onLoadClicked));
		component.OnDeleteClicked = (System.Action<int>)System.Delegate.Combine(component.OnDeleteClicked, new System.Action<int>(onDeleteClicked));
		component.SetSaveData(save);
	}

	private void addNewSlot()
	{
		SlotNewGame component = addToGrid(newSlotPrefab, newSlotPoolType).GetComponent<SlotNewGame>();
		component.OnNewClicked = (System.Action<int>)System.Delegate.Combine(component.OnNewClicked, new System.Action<int>(onNewClicked));
		component.OnSaveClicked = (System.Action<int>)System.Delegate.Combine(component.OnSaveClicked, new System.Action<int>(onSaveClicked));
	}

	private void startGame(int slot)
	{
		if (GameState.instance.CanSkipTutorial)
		{
			Events.instance.Raise(new OpenConfirmEvent
			{
				Message = ScriptLocalization.code_prologue_confirm,
				OKButton = ScriptLocalization.code_skip,
				CancelButton = ScriptLocalization.code_prologue,
				Action = delegate (bool skip)
				{
					startGame(slot, !skip);
				},
				ShowClose = true
			});
		}
		else
		{
			startGame(slot, true);
		}
	}

	private void startGame(int slot, bool tutorial)
	{
		Debug.LogFormat("startGame in slot {0} tutorial {1}", slot, tutorial);
		Events.instance.Raise(new StartGameEvent
		{
			Type = GameManager.GameType.New,
			Tutorial = tutorial,
			SaveSlot = slot
		});
		Startup();
	}

	private void onSaveClicked(int slot)
	{
		// Saves only into a slot that cannot be loaded; a loadable slot gets an alert instead of
		// being written over.
		if (!GameState.CanLoad(slot))
		{
			Events.instance.Raise(new CreateSaveEvent
			{
				SaveSlot = slot
			});
			Startup();
		}
		else
		{
			Events.instance.Raise(new OpenAlertEvent
			{
				Message = ScriptLocalization.code_save_unable
			});
		}
	}

	private void onNewClicked(int slot)
	{
		if (GameState.CanLoad(slot))
		{
			Events.instance.Raise(new OpenConfirmEvent
			{
				Message = ScriptLocalization.code_save_overwrite_confirm,
				OKButton = ScriptLocalization.code_new_game,
				Action = delegate (bool obj)
				{
					if (obj)
					{
						startGame(slot);
					}
				}
			});
		}
		else
		{
			startGame(slot);
		}
	}

	private void onLoadClicked(int slot)
	{
		// In the title scene, or for a slot that cannot be loaded, loading starts without any
		// confirmation.
		if (GameState.CanLoad(slot) && !GameManager.IsTitleScene)
		{
			Events.instance.Raise(new OpenConfirmEvent
			{
				Message = ScriptLocalization.code_save_load_confirm,
				OKButton = ScriptLocalization.code_load_game,
				Action = delegate (bool obj)
				{
					if (obj)
					{
						Events.instance.Raise(new StartGameEvent
						{
							Type = GameManager.GameType.Continue,
							SaveSlot = slot
						});
					}
				}
			});
		}
		else
		{
			Events.instance.Raise(new StartGameEvent
			{
				Type = GameManager.GameType.Continue,
				SaveSlot = slot
			});
		}
	}

	private void onDeleteClicked(int slot)
	{
		// Outside the title scene, the save currently in play (a reference comparison) cannot be
		// deleted. Any other slot can be deleted after confirmation.
		if (GameManager.IsTitleScene || GameState.instance.SaveData != GameState.instance.SaveSlots[slot])
		{
			Events.instance.Raise(new OpenConfirmEvent
			{
				Message = ScriptLocalization.code_save_delete_confirm,
				OKButton = string.Format("<color=#FF4949>{0}</color>", ScriptLocalization.code_delete_game),
				Action = delegate (bool obj)
				{
					if (obj)
					{
						Events.instance.Raise(new DeleteSaveEvent
						{
							SaveSlot = slot
						});
						Startup();
					}
				}
			});
		}
		else
		{
			Events.instance.Raise(new OpenAlertEvent
			{
				Message = ScriptLocalization.code_cant_delete
			});
		}
	}
}
