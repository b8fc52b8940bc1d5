/*
 * Maps a facing vector to one of up to eight serialized origin transforms where a weapon spawns.
 * Each public getter stores the facing in a lazily created WeaponPosition, which clears its cached
 * values. The angle comes from snapping the facing to four or eight directions, measuring its
 * unsigned angle from +x and mirroring it below the axis, and it picks the matching Transform.
 * Unassigned or unmatched directions give a null transform and zero positions.
 */
using System;
using UnityEngine;

public class WeaponSpawnPoint : MonoBehaviour
{
	WeaponPosition _weaponPosition;
	[SerializeField]
	WeaponOrigins origins;

	WeaponPosition weaponPosition
	{
		get
		{
			if (_weaponPosition == null)
			{
				_weaponPosition = new WeaponPosition()
				{
					Origins = origins
				};
			}
			return _weaponPosition;
		}
	}

	[Serializable]
	class WeaponOrigins
	{
		public Transform
			North,
			NorthEast,
			East,
			SouthEast,
			South,
			SouthWest,
			West,
			NorthWest;

		public bool IsEightWay
		{
			get
			{
				// Eight-way mode depends only on NorthEast being assigned; the other diagonals may
				// still be null.
				return NorthEast != null; 
			}
		}
	}

	public Vector3 GetSpawnWorldLocation(Vector3 facing)
	{
		Transform spawnPoint = GetSpawnPoint (facing);
		return spawnPoint == null ? Vector3.zero : spawnPoint.position;
	}

	public Vector3 GetSpawnLocation(Vector3 facing)
	{
		Transform spawnPoint = GetSpawnPoint(facing);
		return spawnPoint == null ? Vector3.zero : spawnPoint.localPosition;
	}

	public Transform GetSpawnPoint(Vector3 facing)
	{
		weaponPosition.Facing = facing;
		return weaponPosition.Origin;
	}

	public float GetSpawnPointAngle(Vector3 facing)
	{
		weaponPosition.Facing = facing;
		return weaponPosition.Angle;
	}

	public Quaternion GetSpawnPointRotation(Vector3 facing)
	{
		float angle = GetSpawnPointAngle(facing);
		return Quaternion.AngleAxis(angle, Vector3.forward);
	}

	class WeaponPosition
	{
		public WeaponOrigins Origins;
		int? angle = null;
		Vector3? mecanimLocation = null;
		Vector3? facing = null;

		public Transform Origin
		{
			get
			{
				switch (Angle)
				{
				case 0:
					return Origins.East;
				case 45:
					return Origins.NorthEast;
				case 90:
					return Origins.North;
				case 135:
					return Origins.NorthWest;
				case 180:
					return Origins.West;
				case 225:
					return Origins.SouthWest;
				case 270:
					return Origins.South;
				case 315:
					return Origins.SouthEast;
				}
				return null;
			}
		}

		public int Angle
		{
			get
			{
				if (!angle.HasValue && facing.HasValue)
				{
					// Vector3.Angle is unsigned, from 0 to 180, so downward directions need the
					// corrections below.
					angle = (int)Vector3.Angle(Vector3.right, MecanimLocation);
					// For example, a downward facing snaps to (0, -1): the angle is 90, and the
					// negative y turns it into 270, which selects South.
					if (MecanimLocation.y < 0f && angle == 45f) angle = 315;
					if (MecanimLocation.y < 0f && angle == 90f) angle = 270;
					if (MecanimLocation.y < 0f && angle == 135f) angle = 225;
				}
				// Throws when there is neither a cached angle nor a facing; every public getter
				// sets Facing first.
				return angle.Value;
			}
		}

		public Vector3 MecanimLocation
		{
			get
			{
				if (!mecanimLocation.HasValue)
				{
					if (Origins.IsEightWay)
						mecanimLocation = Utils.GetNormalized8WayDirection(facing.Value);
					else
						mecanimLocation = Utils.GetNormalizedDirection(facing.Value);
				}
				return mecanimLocation.Value;
			}
		}

		public Vector3 Facing
		{
			set
			{
				facing = value;
				mecanimLocation = null;
				angle = null;
			}
		}
	}
}
