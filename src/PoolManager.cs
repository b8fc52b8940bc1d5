/*
 * Keeps disabled, prebuilt copies of prefabs under one container Transform per pool key, so
 * callers can take and give back objects instead of creating and destroying them. SetupPools fills
 * the containers over several frames and sizes each pool by the active scene's name; PoolPopulated
 * turns true only once it finishes. Instantiate takes the first idle child of the key's container,
 * or makes a fresh prefab copy when none is idle. GiveBack re-parents an object under its
 * container until the container reaches its cap, and destroys it after that. One instance is held
 * in a static field and survives scene loads, and both static entry points still work when it is
 * absent.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using System.Linq;

public class PoolManager : MonoBehaviour
{
/// <summary>
/// Pool keys. A PoolMember's Type selects one, and callers pass the same value to Instantiate and
/// GiveBack. Because this enum is named Object, code in this class must write UnityEngine.Object to
/// reach Unity's type.
/// </summary>
public enum Object
{
    None,
    HealthDot,
    MoveDot,
    Portrait1,
    Portrait2,
    HUDDotSmall,
    HUDDotWide,
    TargetHUDIcon,
    BattleCharacterCard,
    LootCollected,
    OverlayNode,
    CoverSegment,
    Avatar4,
    Avatar8,
    HUDDotLarge,
    CharacterBattleResult,
    Avatar,
    EnemyDefeated,
    RewardDisplay,
    Avatar1,
    Avatar2,
    EquipmentLine,
    EquipmentLineWide,
    SaveSlot,
    CharacterVerySmall,
    CharacterVerySmallButton,
    SelectionOutline,
    StatDisplayWhiteVertical32,
    NewSaveSlot,
    ActionSummaryLine,
}

public static PoolManager instance;
/// <summary>
/// Reads true when there is no manager, so code waiting on it does not wait forever.
/// </summary>
public static bool PoolPopulated => instance == null || instance.poolPopulated;
/// <summary>
/// Each Type should appear once here, since setUpDisplay adds one dictionary entry per member and
/// Add throws on a repeated key.
/// </summary>
[SerializeField] private PoolMember[] pools;
/// <summary>
/// Containers for prefabs that have a RectTransform go under uiParent, and all others go under
/// goParent.
/// </summary>
[SerializeField] private Transform uiParent;
[SerializeField] private Transform goParent;

[System.Serializable]
private class PoolMember
{
    public GameObject Prefab;
    public Object Type;
    /// <summary>
    /// Count is the fill size for Arena scenes and is always the return cap. TitleCount and
    /// BaseCount replace only the fill size, and only in those scenes.
    /// </summary>
    public int Count;
    public int TitleCount;
    public int BaseCount;
    public bool NeededOnTitle;
    public bool NeededOnBase;
}

/// <summary>
/// One container per key, created on first use; its child count is the number of idle objects in
/// that pool.
/// </summary>
private Dictionary<Object, Transform> parents;
/// <summary>
/// Return cap per key, taken from member.Count the first time the key is seen and never changed
/// afterwards.
/// </summary>
private Dictionary<Object, int> counts;
private bool poolPopulated;
private bool isDestroyed;
private bool poolPopulateRunning;
 
public static GameObject Instantiate(GameObject prefab, Object type, Transform parent = null, Vector3? position = null)
{
    GameObject obj = null;
    if (instance != null)
    {
        obj = instance.getPooledItem(type);
    }
    if (obj == null)
    {
        obj = UIUtils.InstantiatePrefab(prefab, parent, position);
    }
    else
    {
        // Without a given position the prefab's own position is used, so position is non-null from
        // here on.
        if (position == null) position = prefab.transform.position;
        if (parent != null) obj.transform.SetParent(parent, false);
        var rect = obj.GetComponents<RectTransform>().FirstOrDefault();
        if (rect != null)
        {
            // UI objects take the position as anchoredPosition, which keeps only x and y.
            rect.anchoredPosition = position.Value;
        }
        else if (position != null)
        {
            obj.transform.localPosition = position.Value;
        }

    }
    return obj;
}

public static void GiveBack(GameObject obj, Object type)
{
    // Without a manager the object is destroyed rather than kept.
    if (instance != null)
        instance.returnPooledItem(obj, type);
    else
        Destroy(obj);
}
    
    /// <summary>
    /// The first instance becomes the shared one and persists across scenes; any later copy
    /// destroys its own GameObject.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != this)
        {
            Destroy(this.gameObject);
            return;
        }
    }

    private void OnDestroy()
    {
        // After this flag is set, returnPooledItem stops using containers that are being torn
        // down.
        isDestroyed = true;
    }

    public IEnumerator SetupPools()
    {
        // A second call made while one is running ends at once, so the same containers are not
        // filled twice.
        if (poolPopulateRunning) yield break;

        var watch = new Stopwatch();
        watch.Start();
        
        poolPopulateRunning = true;
        poolPopulated = false;
        Debug.Log("Pool Manager setup start");
        if (parents == null)
            parents = new Dictionary<Object, Transform>();
        if (counts == null)
            counts = new Dictionary<Object, int>();

        int num = 0;

        var watchFrame = new Stopwatch();
        watchFrame.Start();
        // Instantiation pauses for the frame once 14 ms have passed since the last yield, which
        // spreads the work over several frames.
        var timePerFrameMs = 14f;

        var used = true;
        foreach (PoolMember member in pools)
        {
            RectTransform rect = member.Prefab.GetComponent<RectTransform>();
            var scene = SceneManager.GetActiveScene().name;
            int toCreate = member.Count;
            
            // In a scene named "Title", a member with NeededOnTitle fills to TitleCount. In
            // "Base", a member with NeededOnBase fills to BaseCount. In any scene whose name
            // contains "Arena", members fill to Count. Every other member is skipped, including a
            // Title-scene member without NeededOnTitle.
            if (scene == "Title" && member.NeededOnTitle)
            {
                used = true;
                toCreate = member.TitleCount;
            }
            else if (scene == "Base" && member.NeededOnBase)
            {
                used = true;
                toCreate = member.BaseCount;
            }
            else if(scene.Contains("Arena"))
            {
                used = true;
            }
            else
            {
                used = false;
            }
            
            if (used)
            {
                if (parents.ContainsKey(member.Type) == false)
                {
                    GameObject parentObj = null;
                    parentObj = new GameObject(member.Type.ToString());
                    parentObj.transform.SetParent(rect != null ? uiParent : goParent);                    
                    parents.Add(member.Type, parentObj.transform);
                }

                if (counts.ContainsKey(member.Type) == false)
                {
                    counts.Add(member.Type, member.Count);
                }

                // Containers are made active while copies are created and turned inactive again
                // once every member is done.
                foreach (var parent in parents.Values)
                {
                    parent.gameObject.SetActive(true);
                }

                // Only tops up: a container holding 5 children with a target of 8 gets 3 more.
                // Running again in another scene adds only the shortfall.
                while (parents[member.Type].childCount < toCreate)
                {
                    if (watchFrame.ElapsedMilliseconds >= timePerFrameMs)
                    {
                        yield return null;
                        watchFrame.Restart();
                    }
                    
                    UIUtils.InstantiatePrefab(member.Prefab, parents[member.Type], Vector3.zero).SetActive(false);
                    
                    num++;
                }
            }
        }

        foreach (var parent in parents.Values)
        {
            parent.gameObject.SetActive(false);
        }

        yield return null;
        
        // A full garbage collection runs between frames after filling, before PoolPopulated turns
        // true.
        System.GC.Collect();
        
        yield return null;
        yield return null;
        poolPopulated = true;
        poolPopulateRunning = false;
        watch.Stop();

        Debug.LogFormat("LoadingBM Pool Manager setup {1} items in {0} ms", watch.ElapsedMilliseconds, num);
    }

    private void returnPooledItem(GameObject obj, Object type)
    {
        // After OnDestroy the object is left as it is, neither pooled nor destroyed.
        if (isDestroyed) return;
        if (parents != null && counts != null)
        {
            // The cap counts idle children only: with a cap of 10 and 10 already waiting, an
            // eleventh returned object is destroyed.
            if (parents.ContainsKey(type) && counts.ContainsKey(type) && parents[type].childCount < counts[type])
            {
                obj.transform.SetParent(parents[type]);
                obj.SetActive(false);
                return;
            }
        }

        UnityEngine.Object.Destroy(obj);
    }

    private GameObject getPooledItem(Object type)
    {
        if (parents != null)
        {
            if (parents.ContainsKey(type) && parents[type].childCount > 0)
            {
                // Takes the first idle child, which stays under the container until the caller
                // re-parents it. Its active state and unit scale are restored.
                GameObject obj = parents[type].GetChild(0).gameObject;
                obj.SetActive(true);
                obj.transform.localScale = new Vector3(1f, 1f, 1f);
                return obj;
            }
        }

        // A null result makes Instantiate build a fresh copy.
        return null;
    }
    
	[SerializeField] private Transform displayParent;
	[SerializeField] private GameObject displayPrefab;
	private Dictionary<Object, PoolItemDisplay> poolDisplays;

	/// <summary>
	/// Builds one display row per pool member, then updates each row every quarter second for as
	/// long as the coroutine runs. It ends at once if either display reference is unset.
	/// </summary>
	private IEnumerator showPoolStats()
	{
		if (displayParent && displayPrefab)
		{
			UIUtils.ClearChildren(displayParent);
			poolDisplays = new Dictionary<Object, PoolItemDisplay>();
			foreach (var member in pools) setUpDisplay(member);

			while (true)
			{
				foreach (var poolDisplay in poolDisplays.Keys)
					updateDisplay(poolDisplay);

				yield return new WaitForSeconds(0.25f);
			}
		}
	}

	private void setUpDisplay(PoolMember member)
	{
		if (poolDisplays != null && displayPrefab && displayParent)
		{
			var go = UIUtils.InstantiatePrefab(displayPrefab, displayParent );
			poolDisplays.Add(member.Type, go.GetComponent<PoolItemDisplay>());
			poolDisplays[member.Type].Name = member.Type.ToString();
			// Original shows member.Count, not the scene-specific fill size.
			poolDisplays[member.Type].Original = member.Count;
		}
	}

	private void updateDisplay(Object type)
	{
		// Keys that have no container yet are skipped.
		if (poolDisplays!=null && poolDisplays.ContainsKey(type) && parents.ContainsKey(type))
		{
			poolDisplays[type].Current = parents[type].childCount;
		}
	}
}
