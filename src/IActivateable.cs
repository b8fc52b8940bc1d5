using UnityEngine;

/// <summary>
/// A mission node that can be switched: the goal to activate or a lock that opens doors.
/// </summary>
public interface IActivateable
{
	bool IsGoal { get; }
	bool IsLock { get; }
	bool IsActivated { get; }
	bool IsStateChanged { get; }
	bool CanActivate { get; }
	Vector3 Position { get; }
	void Activate();
}
