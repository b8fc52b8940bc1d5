/*
 * Static helpers for Unity UI work; the class holds no state. They cover getting or adding
 * components, searching and clearing transform hierarchies, and the outline that marks the
 * controller-selected button. PositionHoverBox places a hover box next to a target rect or at the
 * mouse, using the private anchor helpers to choose the box's pivot from the mouse's quadrant. The
 * IEnumerator methods are coroutines, so a MonoBehaviour must run them with StartCoroutine. The
 * rest builds tier and type dropdown options for equipment filters and raises events that change
 * the cursor.
 */
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Linq;
using TMPro;
using DarkTonic.MasterAudio;

public class UIUtils : MonoBehaviour
{
    /// <summary>
    /// Returns the existing component of type T, adding one only if none exists; a null GameObject
    /// gives null.
    /// </summary>
    public static T GetOrAddComponent<T>(GameObject gameObject) where T : Component
    {
        if (gameObject != null)
        {
            T o = gameObject.GetComponent<T>();
            if (o == null) o = gameObject.AddComponent<T>();

            return o;
        }
        return null;
    }

    /// <summary>
    /// Picks the outline in order: the passed element (activated), then a descendant named
    /// "selected", then a pooled controller prefab placed 3 units outside each edge. It returns the
    /// element argument, which stays null when the outline came from a descendant named "selected".
    /// </summary>
    public static GameObject AddSelectionOutline(GameObject button, Selectable selectable = null, GameObject element = null)
    {
        if (selectable == null) selectable = button.GetComponent<Selectable>();
        RectTransform selected = null;
        if (element) {
            element.SetActive(true);
            selected = element.GetComponent<RectTransform>();
        }
        if (!selected) selected = FindRectTransform(button.transform, "selected");
        if (!selected) {
            element = PoolManager.Instantiate(PrefabEffects.instance.GetPrefab(PrefabEffects.Type.Controller), PoolManager.Object.SelectionOutline, button.transform);
            selected = element.GetComponent<RectTransform>();
            selected.offsetMin = new Vector2(-3, -3);
            selected.offsetMax = new Vector2(3, 3);
        }
        // The tint turns the outline visible only while highlighted or pressed, with no fade.
        if (selectable) {
            selectable.transition = Selectable.Transition.ColorTint;
            selectable.targetGraphic = selected.GetComponent<Image>();
            selectable.colors = new ColorBlock {
                normalColor = GameColors.Transparent,
                disabledColor = GameColors.Transparent,
                highlightedColor = GameColors.ControllerSelected,
                pressedColor = GameColors.ControllerSelected,
                colorMultiplier = 1,
                fadeDuration = 0
            };
        }
        return element;
    }

    public static void DisableSelectionOutline(Selectable selectable, GameObject element = null)
    {
        if (element)
        {
            // The event is raised while the element is still active, before it is hidden.
            GameEvents.Events.instance.Raise(new GameEvents.HideControllerOutlineEvent()
            {
                Transform = element.transform
            });
            element.SetActive(false);
        }
        selectable.transition = Selectable.Transition.None;
    }

    /// <summary>
    /// Counts the displayed integer toward value, one step per frame, in at most about 15 frames.
    /// If the current text does not parse as an int, nothing changes.
    /// </summary>
    public static IEnumerator AnimateTextDisplay(TextMeshProUGUI display, int value, float startDelay = 0)
    {
        yield return new WaitForSeconds(startDelay);
        int start = 0;
        if(int.TryParse(display.text, out start))
        {
            int diff = Mathf.Abs(start - value);

            // Example: 0 to 100 gives diff 100, total 15 and increment round(6.67) = 7. The text
            // shows 7, 14, ..., 98, then snaps to 100. A diff under 15 steps by 1.
            float total = Mathf.Min(15, diff) * 1f;
            int increment = Mathf.RoundToInt(diff / total);
            while (start != value)
            {
                // Snaps to the target once less than one increment remains, so the loop cannot
                // step past it.
                if(Mathf.Abs(start - value) < increment)
                {
                    start = value;
                }
                else if (start < value)
                {
                    start += increment;
                } else
                {
                    start -= increment;
                }
                display.text = start.ToString();
                yield return null;
            }
        }
    }

    /// <summary>
    /// With no position given, the prefab's own position is used.
    /// </summary>
    public static GameObject InstantiatePrefab(GameObject prefab, Transform parent = null, Vector3? position = null)
    {
        if (prefab == null) return null;

        if (position == null) position = prefab.transform.position;
        var go = Instantiate(prefab, (Vector3)position, Quaternion.identity);
        if (parent != null)
        {
            // worldPositionStays is false, so the instance keeps its local values under the new
            // parent.
            go.transform.SetParent(parent, false);
        }

        // UI objects take x and y as anchoredPosition; other objects take the full vector as local
        // position.
        RectTransform rTrans = go.GetComponent<RectTransform>();
        if (rTrans != null)
        {
            rTrans.anchoredPosition = (Vector2)position;
        } else if (position.HasValue)
        {
            go.transform.localPosition = position.Value;
        }

        return go;
    }

    /// <summary>
    /// Depth-first collection over active descendants, excluding parent itself. Each match comes
    /// before the matches beneath it, and inactive branches are skipped whole.
    /// </summary>
    public static IEnumerable<T> FindAll<T>(Transform parent)
    {
        List<T> list = new List<T>();

        foreach (Transform child in parent)
        {
            if (child.gameObject.activeInHierarchy)
            {
                T comp = child.GetComponent<T>();
                if (comp != null) list.Add(comp);
                list.AddRange(FindAll<T>(child));
            }
        }

        return list;
    }

    /// <summary>
    /// Pre-order search that checks parent itself first and returns the first RectTransform whose
    /// name matches exactly, or null.
    /// </summary>
    public static RectTransform FindRectTransform(Transform parent, string name)
    {
        if ((parent as Transform).name.Equals(name)) return (parent as Transform).gameObject.GetComponent<RectTransform>();
        foreach (Transform child in parent)
        {
            Transform find = FindRectTransform(child, name);
            if (find != null) return find.gameObject.GetComponent<RectTransform>();
        }
        return null;
    }

    /// <summary>
    /// Bakes every non-realtime LightSource, yielding to the end of the frame whenever more than
    /// 500 ms have passed since the last yield. This spreads the work across frames.
    /// </summary>
    public static IEnumerator BakeLights()
    {
        var lights = GameObject.FindObjectsOfType<LightSource>();
        Stopwatch sw = Stopwatch.StartNew();
        foreach (var light in lights)
        {
            if (!light.Realtime)
                light.Bake();

            if (sw.Elapsed.TotalMilliseconds > 500)
            {
                yield return new WaitForEndOfFrame();
                sw = Stopwatch.StartNew();
            }
        }
    }

    /// <summary>
    /// Maps child names to enum values, ignoring case. With duplicates the first child wins, and
    /// names that fail to parse are logged and skipped.
    /// </summary>
    public static Dictionary<T, GameObject> ParseChildrenToEnum<T>(Transform t)
    {
        Dictionary<T, GameObject> mapping = new Dictionary<T, GameObject>();
        foreach (Transform child in t)
        {
            try
            {
                T sel = (T)Enum.Parse(typeof(T), child.gameObject.name, true);
                if (!mapping.ContainsKey(sel))
                    mapping.Add(sel, child.gameObject);
            } 
            catch (ArgumentException e)
            {
                UnityEngine.Debug.LogError(e.ToString());
            }
        }
        return mapping;
    }

    public static void ClearChildren(Transform parent)
    {
        foreach (Transform child in parent)
        {
            if (child.gameObject != null)
            {
                // Destroy is deferred to the end of the frame.
                Destroy(child.gameObject);
            }
        }
        // Detaching empties the parent at once, so the destroyed children no longer count as its
        // children this frame.
        parent.DetachChildren();
    }

    public static bool IsStretched(GameObject go)
    {
        return IsStretched(go.GetComponent<RectTransform>());
    }

    public static bool IsStretched(RectTransform rt)
    {
        // True when the anchors differ on either axis, meaning the rect stretches with its parent.
        return rt.anchorMax != rt.anchorMin;
    }

    public static void PositionHoverBox(RectTransform relativeTo, RectTransform box, RectTransform parent)
    {
        // Controller mode anchors the box above the target with its pivot at the bottom centre.
        // Example: target pivot (0.5, 0.5), size 100x40 gives diffPivot (0, 0.5) and position (0,
        // 25).
        if (InputConsolidated.IsControllerInUse)
        {
            box.transform.SetParent(relativeTo, false);
            box.pivot = new Vector2(0.5f, 0f);
            Vector2 diffPivot = relativeTo.pivot - box.pivot;

            float gap = 5;
            Vector2 newPosition = new Vector2(diffPivot.x * relativeTo.rect.size.x, diffPivot.y * relativeTo.rect.size.y + gap);
            box.anchoredPosition = newPosition;
            // Reparenting with worldPositionStays true keeps the computed screen placement.
            box.transform.SetParent(parent, true);
        } else if (relativeTo != null && !IsStretched(relativeTo))
        {
            Vector2 relativeAnchor = getRelativeAnchor(parent);
            Vector2 diffPivot = relativeAnchor - box.pivot;

            // The 5-unit gap is added when the anchor's y is 1 and subtracted otherwise.
            float gap = relativeAnchor.y == 1 ? 5 : -5;
            Vector2 newPosition = new Vector2(diffPivot.x * relativeTo.rect.size.x, diffPivot.y * relativeTo.rect.size.y + gap);

            box.transform.SetParent(relativeTo, false);
            box.pivot = getPlacementAnchor(relativeAnchor);
            box.anchoredPosition = Vector2.zero;
            // Forces a layout pass so the box reflects its new parent and pivot before the final
            // position is set.
            Canvas.ForceUpdateCanvases();

            box.anchoredPosition = newPosition;
            box.transform.SetParent(parent, true);
        }
        else
        {        
            // Used when there is no target or the target is stretched: the box is placed at the
            // mouse.
            box.transform.SetParent(parent, false);

            Vector2 mousePosition = GetMousePosition(parent);
            Vector2 relativeAnchor = getRelativeAnchor(mousePosition);
            box.pivot = getPlacementAnchor(relativeAnchor);
            box.anchoredPosition = mousePosition;
        }
    }

    public static Vector2 GetMousePosition(RectTransform rt)
    {
        Vector2 mousePosition;
        // Passing no camera matches a Screen Space - Overlay canvas.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, Input.mousePosition, null, out mousePosition);

        return mousePosition;
    }

    /// <summary>
    /// The local point is measured from the rect's pivot. Top-right gives (1,0), bottom-right
    /// (1,1), top-left (0,0) and bottom-left (0,1); zero counts as left or bottom.
    /// </summary>
    private static Vector2 getRelativeAnchor(Vector2 mousePosition)
    {
        if (mousePosition.x > 0)
        {
            if (mousePosition.y > 0)
            {
                return new Vector2(1, 0);
            } else
            {
                return new Vector2(1, 1);
            }
        } else
        {
            if (mousePosition.y > 0)
            {
                return new Vector2(0, 0);
            } else
            {
                return new Vector2(0, 1);
            }
        }
    }

    private static Vector2 getRelativeAnchor(RectTransform parent)
    {
        return getRelativeAnchor(GetMousePosition(parent));
    }

    /// <summary>
    /// Turns the quadrant into a pivot so the box grows toward the parent's centre. A mouse at
    /// top-right gives (1,0), then pivot (1,1), so the box hangs down and to the left.
    /// </summary>
    private static Vector2 getPlacementAnchor(Vector2 relativeAnchor)
    {
        if(relativeAnchor.x == 1)
        {
            if (relativeAnchor.y == 1)
            {
                return new Vector2(1f, 0f);
            } else
            {
                return new Vector2(1f, 1f);
            }
        } else
        {
            if (relativeAnchor.y == 1)
            {
                return new Vector2(0f, 0f);
            } else
            {
                return new Vector2(0f, 1f);
            }
        }
    }

    #region Filter menu helpers

    /// <summary>
    /// Grabs the unique item tiers from the provided list of items.
    /// </summary>
    public static List<int> GetItemTiers(IEnumerable<IEquipment> items)
    {
        List<int> result = new List<int>();

        // Tier 0 always comes first and stands for the "all" option.
        result.Add(0);

        if (items != null)
        {
            if (items.Count() > 0)
            {
                foreach (int i in items.Where(i => i != null).Select(i => i.Tier).Distinct().OrderBy(i => i))
                {
                    // The check stops a real tier of 0 from being listed twice. Other tiers follow
                    // in ascending order, and null items are skipped.
                    if (!result.Contains(i))
                        result.Add(i);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Returns list for displaying tiers in a drop-down menu.
    /// </summary>
    public static List<TMP_Dropdown.OptionData> GetTierDropDownData(IEnumerable<int> tiers)
    {
        // Example: tiers [0, 1, 3] give the localized "all" label, then the code_tier format
        // filled with 1 and with 3.
        return tiers.Select(t => new TMP_Dropdown.OptionData
        {
            text = t == 0 ? ScriptLocalization.code_all : string.Format(ScriptLocalization.code_tier, t)
        }).ToList();
    }

    public static List<EquipmentType> GetItemTypes()
    {
        // The order here is the order of the type dropdown entries.
        return new List<EquipmentType>()
        {
            EquipmentType.None,
            EquipmentType.Weapon,
            EquipmentType.Armor,
            EquipmentType.Usable,
            EquipmentType.Item
        };
    }

    /// <summary>
    /// Returns list for displaying types in a drop-down menu.
    /// </summary>
    public static List<TMP_Dropdown.OptionData> GetTypeDropDownData(IEnumerable<EquipmentType> types)
    {
        return types.Select(t => new TMP_Dropdown.OptionData
        {
            text = (int)t == 0 ? ScriptLocalization.code_all : t.ToString()
        }).ToList();
    }

    #endregion

    public static void SetToCursor()
    {
        SetToCursor(CustomCursorAsset.CursorType.Default);
    }

    public static void SetToCursor(CustomCursorAsset.CursorType type)
    {
        // Linear search that raises the event for the first cursor of the requested type; if none
        // matches, nothing happens.
        for (int i = 0; i < AssetFinder.AllCursors.Length; i++)
        {
            if (AssetFinder.AllCursors[i].Type == type)
            {
                GameEvents.Events.instance.Raise(new GameEvents.UpdateCursorEvent()
                {
                    Asset = AssetFinder.AllCursors[i],
                    Type = type
                });
                return;
            }
        }
    }
}
