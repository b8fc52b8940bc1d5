/*
 * Static helpers and extension methods used across the game. They cover random picks and list
 * popping on UnityEngine.Random, index lookups, float, vector and color comparisons within fixed
 * tolerances, and building equipment and entity objects from their assets. They also load YAML,
 * search transforms and check text and command-line arguments. The methods keep no state besides
 * the two tolerance constants, and several object helpers only forward to UIUtils.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

public static class Utils
{
	/// <summary>
	/// Strict tolerance used by every Approximately overload: 0.5 and 0.505 count as equal, 0.5 and
	/// 0.52 do not.
	/// </summary>
	const float epsilon = 0.01f;
	/// <summary>
	/// Used only by LessApproximately.
	/// </summary>
	const float looseEpsilon = 0.25f;

	#region random

	public static T GetRandom<T>(this IEnumerable<T> collection)
	{
		// Lists and arrays are indexed directly, and any other sequence is copied to a list first,
		// so a lazy query runs once per call.
		var list = collection as IList<T> ?? collection.ToList();
		if (list.Count == 0)
		{
			// An empty collection gives default(T), such as null or 0, rather than throwing.
			return default(T);
		}
		// The integer Range excludes its upper bound, so the index runs from 0 to Count-1.
		return list[UnityEngine.Random.Range(0, list.Count)];
	}

	public static T PopRandom<T>(this List<T> list)
	{
		if (list.Count == 0)
		{
			return default(T);
		}
		// The picked item is removed, so repeated calls draw without replacement.
		return list.PopAt(UnityEngine.Random.Range(0, list.Count));
	}

	// removes and returns the last item
	public static T Pop<T>(this List<T> list)
	{
		// On an empty list this throws, unlike PopRandom, which returns default.
		return list.PopAt(list.Count - 1);
	}

	// removes and returns the given item
	public static T Pop<T>(this List<T> list, T item)
	{
		// The item is returned whether or not it was in the list; only its first occurrence is
		// removed.
		list.Remove(item);
		return item;
	}

	public static T PopAt<T>(this List<T> list, int index)
	{
		var item = list[index];
		list.RemoveAt(index);
		return item;
	}

	// removes and returns the first item
	public static T Shift<T>(this List<T> list)
	{
		return list.PopAt(0);
	}

	// removes and returns up to size items from the front
	public static List<T> PopChunk<T>(this List<T> list, int size)
	{
		// A size larger than the list takes everything: with 5 items and size 3, items 0 to 2 are
		// returned and 2 are left.
		var count = Mathf.Min(size, list.Count);
		var chunk = list.GetRange(0, count);
		list.RemoveRange(0, count);
		return chunk;
	}

	public static bool PercentChance(int percent)
	{
		// Range(0, 100) yields 0 to 99, so percent 25 succeeds on 25 of the 100 values; 0 never
		// succeeds and 100 or more always does.
		return UnityEngine.Random.Range(0, 100) < percent;
	}

	public static Vector3 GetRandomEdgePoint(Bounds bounds)
	{
		var min = bounds.min;
		var max = bounds.max;
		// Each of the four sides (left, right, bottom, top) has equal odds, then a random point is
		// chosen along it; z is always 0.
		switch (UnityEngine.Random.Range(0, 4))
		{
			case 0:
				return new Vector3(min.x, UnityEngine.Random.Range(min.y, max.y), 0);
			case 1:
				return new Vector3(max.x, UnityEngine.Random.Range(min.y, max.y), 0);
			case 2:
				return new Vector3(UnityEngine.Random.Range(min.x, max.x), min.y, 0);
			default:
				return new Vector3(UnityEngine.Random.Range(min.x, max.x), max.y, 0);
		}
	}

	// below the parent, each object named "Random..." holds variations (of a tile layer, a wall, a prop): one of them shows
	public static void EnableRandomLayers(Transform parent)
	{
		foreach (Transform child in parent)
		{
			// A "Random" object shows exactly one of its children, and nothing below it is
			// searched further. A "Random" object with no children is searched like any other.
			if (child.name.StartsWith("Random", StringComparison.OrdinalIgnoreCase) && child.childCount > 0)
			{
				var pick = UnityEngine.Random.Range(0, child.childCount);
				for (int i = 0; i < child.childCount; i++)
				{
					child.GetChild(i).gameObject.SetActive(i == pick);
				}
			}
			else
			{
				EnableRandomLayers(child);
			}
		}
	}

	#endregion

	#region collections

	public static void SetInitialCapacity<T>(this HashSet<T> set, int capacity)
	{
		set.EnsureCapacity(capacity);
	}

	public static int IndexOf<T>(IList<T> list, Func<T, bool> predicate)
	{
		for (int i = 0; i < list.Count; i++)
		{
			if (predicate(list[i]))
			{
				return i;
			}
		}
		// Returns -1 when nothing matches, the same as List.IndexOf.
		return -1;
	}

	public static T[] Repeat<T>(T value, int count)
	{
		// For a reference type every slot holds the same object.
		return Enumerable.Repeat(value, count).ToArray();
	}

	#endregion

	#region math

	public static bool Approximately(this float a, float b)
	{
		return Mathf.Abs(a - b) < epsilon;
	}

	public static bool Approximately(this Vector2 a, Vector2 b)
	{
		return Approximately(a.x, b.x) && Approximately(a.y, b.y);
	}

	public static bool Approximately(this Vector3 a, Vector3 b)
	{
		return Approximately(a.x, b.x) && Approximately(a.y, b.y) && Approximately(a.z, b.z);
	}

	// equal within a looser tolerance (same board tile)
	public static bool LessApproximately(this Vector3 a, Vector3 b)
	{
		// Each axis must differ by less than 0.25: (1, 1, 0) and (1.2, 0.9, 0) match.
		return Mathf.Abs(a.x - b.x) < looseEpsilon && Mathf.Abs(a.y - b.y) < looseEpsilon && Mathf.Abs(a.z - b.z) < looseEpsilon;
	}

	// the dominant of the four directions
	public static Vector3 GetNormalizedDirection(Vector2 direction)
	{
		if (direction == Vector2.zero)
		{
			return Vector3.zero;
		}

		// Ties go to x: (1, 1) gives (1, 0, 0), and (-0.2, 0.5) gives (0, 1, 0).
		if (Mathf.Abs(direction.x) >= Mathf.Abs(direction.y))
		{
			return new Vector3(Mathf.Sign(direction.x), 0, 0);
		}
		return new Vector3(0, Mathf.Sign(direction.y), 0);
	}

	// the nearest of the eight directions
	public static Vector3 GetNormalized8WayDirection(Vector2 direction)
	{
		if (direction == Vector2.zero)
		{
			return Vector3.zero;
		}

		var angle = Mathf.Atan2(direction.y, direction.x);
		// The angle is rounded to the nearest multiple of 45 degrees: (2, 1) is about 26.6 degrees
		// and rounds to 45, which gives (1, 1, 0). Diagonals are therefore not unit length.
		var step = Mathf.Round(angle / (Mathf.PI / 4f)) * (Mathf.PI / 4f);
		return new Vector3(Mathf.Round(Mathf.Cos(step)), Mathf.Round(Mathf.Sin(step)), 0);
	}

	// the point on the board plane (z dropped)
	public static Vector3 XY(this Vector3 v)
	{
		return new Vector3(v.x, v.y, 0f);
	}

	public static Vector3 Average(this IEnumerable<Vector3> vectors)
	{
		var sum = Vector3.zero;
		var count = 0;
		foreach (var v in vectors)
		{
			sum += v;
			count++;
		}
		// An empty sequence gives the zero vector instead of dividing by zero.
		return count > 0 ? sum / count : Vector3.zero;
	}

	#endregion

	#region color

	public static Color GetColorTransparent(Color color, float alpha = 0f)
	{
		// By default alpha is 0, fully transparent.
		return new Color(color.r, color.g, color.b, alpha);
	}

	public static bool Approximately(this Color a, Color b)
	{
		return ApproximatelyNoAlpha(a, b) && Approximately(a.a, b.a);
	}

	public static bool ApproximatelyNoAlpha(Color a, Color b)
	{
		return Approximately(a.r, b.r) && Approximately(a.g, b.g) && Approximately(a.b, b.b);
	}

	// "RRGGBB" or "RRGGBBAA", with or without '#'
	public static Color GetHexColor(string hex)
	{
		hex = hex.TrimStart('#');
		// Each channel is two hex digits: "#FF8000" gives r 1, g 128/255 (about 0.502), b 0, and
		// alpha 1 because the length 6 is under 8.
		float channel(int i) => Convert.ToInt32(hex.Substring(i * 2, 2), 16) / 255f;
		return new Color(channel(0), channel(1), channel(2), hex.Length >= 8 ? channel(3) : 1f);
	}

	#endregion

	#region objects

	public static IEquipment CreateEquipmentInstance(EquipmentAsset asset, CharacterBody.GenderType gender = CharacterBody.GenderType.None)
	{
		if (asset == null)
		{
			return null;
		}

		Equipment equipment;
		// Weapon and Usable get their own subclasses; every other type gets a plain Equipment.
		switch (asset.Type)
		{
			case EquipmentType.Weapon:
				equipment = new Weapon();
				break;
			case EquipmentType.Usable:
				equipment = new UsableItem();
				break;
			default:
				equipment = new Equipment();
				break;
		}

		equipment.Asset = asset;
		equipment.Gender = gender;
		return equipment;
	}

	// the entity that a scene object stands for, from its asset
	public static IEntity CreateEntityInstance(ScriptableObject asset, GameObject obj)
	{
		if (asset is NPCAsset)
		{
			// An NPC asset becomes its character through NPCAssembly; an environment piece gets
			// its health reset before it is returned.
			return new NPCAssembly { Asset = (NPCAsset)asset, Object = obj }.GetNPCCharacter();
		}
		if (asset is EnvironmentAsset)
		{
			var env = new EnvironmentDetails { Asset = (EnvironmentAsset)asset, Object = obj };
			env.ResetHealth();
			return env;
		}

		// Any other asset type is logged and gives null.
		Debug.LogWarningFormat("no entity for asset {0}", asset.name);
		return null;
	}

	public static T DeserializeResource<T>(TextAsset asset)
	{
		// Properties are matched by camel-case names, and YAML keys with no matching property are
		// skipped instead of failing the load.
		var deserializer = new Deserializer(namingConvention: new CamelCaseNamingConvention(), ignoreUnmatched: true);
		return deserializer.Deserialize<T>(asset.text);
	}

	public static T GetOrAddComponent<T>(this GameObject obj) where T : Component
	{
		return UIUtils.GetOrAddComponent<T>(obj);
	}

	public static void ClearChildren(this Transform parent)
	{
		UIUtils.ClearChildren(parent);
	}

	public static RectTransform FindRectTransform(this Transform parent, string name)
	{
		return UIUtils.FindRectTransform(parent, name);
	}

	public static bool IsStretched(this RectTransform rt)
	{
		return UIUtils.IsStretched(rt);
	}

	// the first transform of that name, the parent or any below it
	public static Transform FindTransform(this Transform parent, string name)
	{
		// Depth-first search with the parent checked before its children, so the first match in
		// child order wins.
		if (parent.name == name)
		{
			return parent;
		}

		foreach (Transform child in parent)
		{
			var found = FindTransform(child, name);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	// the parent's descendants (and itself) with the tag
	public static GameObject[] FindWithTag(this GameObject parent, string tag)
	{
		var found = new List<GameObject>();
		// Passing true includes inactive objects, and the parent itself is among the transforms
		// checked.
		foreach (Transform t in parent.GetComponentsInChildren<Transform>(true))
		{
			if (t.CompareTag(tag))
			{
				found.Add(t.gameObject);
			}
		}
		return found.ToArray();
	}

	public static GameObject FindOrCreate(Transform parent, string name)
	{
		// Find looks at direct children or a slash-separated path. The new object keeps its zero
		// local position, so it sits at the parent's origin.
		var child = parent.Find(name);
		if (child != null)
		{
			return child.gameObject;
		}

		var go = new GameObject(name);
		go.transform.SetParent(parent, false);
		return go;
	}

	public static float GetAnimationTime(Animator animator, string clipName)
	{
		if (animator != null && animator.runtimeAnimatorController != null)
		{
			// Matches the clip's own name, not a state name, and returns 0 when the animator, its
			// controller or the clip is missing.
			var clip = animator.runtimeAnimatorController.animationClips.FirstOrDefault(c => c.name == clipName);
			if (clip != null)
			{
				return clip.length;
			}
		}
		return 0f;
	}

	#endregion

	#region text and platform

	public static string FirstCharToUpper(this string input)
	{
		if (string.IsNullOrEmpty(input))
		{
			return input;
		}
		// Only the first character is upper-cased; the rest is unchanged: "hello World" becomes
		// "Hello World".
		return input.Substring(0, 1).ToUpper() + input.Substring(1);
	}

	public static bool EmailIsValid(string email)
	{
		return !string.IsNullOrEmpty(email) && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
	}

	public static bool HasCommandLineArg(string arg)
	{
		// Only a whole argument matches, case-sensitively.
		return System.Environment.GetCommandLineArgs().Contains(arg);
	}

	// the store build this is ("--store <name>" on the command line), for crash and bug reports
	public static string GetStoreType()
	{
		var args = System.Environment.GetCommandLineArgs();
		var i = Array.IndexOf(args, "--store");
		// Gives "standalone" when the flag is absent or is the last argument with no value after
		// it.
		return i >= 0 && i + 1 < args.Length ? args[i + 1] : "standalone";
	}

	#endregion
}
