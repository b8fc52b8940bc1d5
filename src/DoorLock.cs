using GameEvents;
using UnityEngine;

/// <summary>
/// The lock of a door: registers with the mission's unlock nodes and opens when an UnlockableUnlockedEvent names it.
/// </summary>
public class DoorLock : MonoBehaviour, IUnlockable
{
	[SerializeField]
	private bool unlocked;

	public bool IsUnlocked
	{
		get
		{
			return unlocked;
		}
	}

	private void OnEnable()
	{
		Events.instance.AddListener<UnlockableUnlockedEvent>(onUnlocked);
	}

	private void OnDisable()
	{
		Events.instance.RemoveListener<UnlockableUnlockedEvent>(onUnlocked);
	}

	private void Start()
	{
		if (!unlocked)
		{
			Events.instance.Raise(new UnlockableRegisterEvent { Unlockable = this });
		}
	}

	private void onUnlocked(UnlockableUnlockedEvent e)
	{
		if (ReferenceEquals(e.Unlockable, this))
		{
			unlocked = true;
		}
	}
}
