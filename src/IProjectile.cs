using System.Collections;
using UnityEngine;

/// <summary>
/// A fired shot, beam or mask that travels to its target.
/// </summary>
public interface IProjectile
{
	IEnumerator Fire(Vector3 target, float duration);
	void SetEntity(IEntity entity);
	void SetEquipment(IEquipment equipment);
}
