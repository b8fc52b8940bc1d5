#pragma warning disable 0618
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class CanvasScalarController : MonoBehaviour
{
    private CanvasScaler cs;
    private Vector2 resolution;
    private RectTransform rt;

    void Awake()
    {
        cs = GetComponent<CanvasScaler>();
        rt = GetComponent<RectTransform>();
        // Baseline for change detection; Start rescales once regardless of it.
        resolution = getCanvasResolution();
    }

    private void Start()
    {
        scaleAspect();
        StartCoroutine(WatchForAspectChange());
    }

    IEnumerator WatchForAspectChange()
    {
        WaitForSeconds delay = new WaitForSeconds(0.1f);
        while (true)
        {
            yield return delay;
            if (checkForAspectChange())
            {
                scaleAspect();
            }
        }
    }

    bool checkForAspectChange()
    {
        Vector2 screenResolution = getCanvasResolution();
        return !Utils.Approximately(resolution.x, screenResolution.x) || !Utils.Approximately(resolution.y, screenResolution.y);
    }

    void scaleAspect()
    {
        Vector2 screenResolution = getCanvasResolution();
        Debug.LogFormat("scaleAspect from {0} to {1}", resolution, screenResolution);
        resolution = screenResolution;
        float dpi = 1f;
        //Scale based on the aspect ratio.
        float ratio = (resolution.x / (resolution.y * 1.0f));
        // Exact float equality: only ratios matching these literals change the factor, such as
        // 1280×800 giving 1.6 and a factor of 0.9. 1920×1080 (about 1.78), or any near miss, falls
        // back to 1.
        if (ratio == 1.6f)
        {
            dpi = 0.9f;
        }
        else if (ratio == 1.5f)
        {
            dpi = 0.85f;
        }
        else if (ratio == 1.25f)
        {
            dpi = 0.7f;
        }
        else if (ratio == (4f / 3f))
        {
            dpi = 0.75f;
        }

        cs.scaleFactor = dpi;
    }

    Vector2 getCanvasResolution()
    {
        // Rect size times local scale, so the measurement follows the scale applied to the canvas
        // as well as its rect.
        return new Vector2(rt.rect.width * rt.localScale.x, rt.rect.height * rt.localScale.y);
    }
}
#pragma warning restore 0618
