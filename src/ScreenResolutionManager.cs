/*
 * Works out which window and fullscreen sizes the game offers and applies the player's choice. On
 * Start it reads the monitor's desktop size and builds two lists: fullscreen sizes scaled to the
 * monitor's aspect, and fixed 16:9 windowed sizes smaller than the monitor. It then fills any
 * missing saved sizes in Settings and raises NewScreenResolutionsEvent. After that it reacts to
 * UpdateScreenResolutionEvent and UpdateFullscreenEvent. A requested size is applied through
 * Screen.SetResolution only when it appears in the list for the target mode, and the applied size
 * is saved per mode in Settings. AvailableResolutions picks its list from Screen.fullScreen at the
 * moment it is read.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameEvents;
using Pixelplacement;
using UnityEngine;
using UnityEngine.Rendering;
using Debug = UnityEngine.Debug;

public class ScreenResolutionManager : MonoBehaviour
{
    /// <summary>
    /// Size class derived from the screen height in CurrentScreen.
    /// </summary>
    public enum ScreenSize
    {
        r1080p, r720p, r4K
    }
    private static ScreenResolutionManager instance;
    private Resolution displayResolution;

    #region constants
    /// <summary>
    /// Windowed candidates, all 16:9 and in ascending order. InitResolutions keeps only those
    /// strictly smaller than the monitor, so Last() is always the largest allowed size.
    /// </summary>
    private Resolution[] windowedResolutions = new Resolution[] {
        new Resolution(){width = 1024, height = 576},
        new Resolution(){width = 1152, height = 648},
        new Resolution(){width = 1280, height = 720},
        new Resolution(){width = 1366, height = 768},
        new Resolution(){width = 1600, height = 900},
        new Resolution(){width = 1920, height = 1080},
        new Resolution(){width = 2560, height = 1440},
        new Resolution(){width = 3840, height = 2160},
    };
    /// <summary>
    /// Candidate widths for the fullscreen list; InitResolutions computes a height for each one
    /// from the monitor's aspect ratio.
    /// </summary>
    private int[] resolutions = new int[]
    {
        1024,
        1280,
        1400,
        1600,
        1920,
        2560,
        3840
    };
    private Resolution[] fullscreenResolutions;
    private float targetAspectRatio = 16f / 9f;
    #endregion

    #region properties
    public static bool IsFullscreen => Screen.fullScreen;
    public static float CurrentAspect => (CurrentResolution.height > 0) ? (float)CurrentResolution.width / (float)CurrentResolution.height : 0.0f;
    public static Resolution CurrentResolution => new Resolution()
    {
        width = Screen.width,
        height = Screen.height,
    };

    /// <summary>
    /// Returns -1 when the current size is not in the list for the current mode.
    /// </summary>
    public static int CurrentResolutionIndex => System.Array.FindIndex(AvailableResolutions,
        x => x.height == CurrentResolution.height && x.width == CurrentResolution.width);
    public static Resolution[] AvailableResolutions
    {
        get
        {
            if (instance != null)
            {
                return IsFullscreen ? instance.fullscreenResolutions : instance.windowedResolutions;
            }
            Debug.LogWarning("[res] Fell back to 0x0 because we tried to access AvailableResolutions without a ScreenResolutionManager.");
            return new Resolution[0];
        }
    }

    public static ScreenSize CurrentScreen
    {
        get
        {
            // A height below 1080 gives r720p, 1080 to 1399 gives r1080p, and 1400 or more gives
            // r4K. For example, 1440 gives r4K and 900 gives r720p.
            if (CurrentResolution.height < 1080)
            {
                return ScreenSize.r720p;
            }
            if (CurrentResolution.height < 1400)
            {
                return ScreenSize.r1080p;
            }
            return ScreenSize.r4K;
        }
    }

    #endregion

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
        else if (instance != this)
        {
            Destroy(this.gameObject);
            return;
        }

    }

    void Start()
    {
        // Runs as a coroutine because reading the desktop size may require leaving fullscreen for
        // a few frames.
        StartCoroutine(startUp());
    }

    private void OnEnable()
    {
        // Handlers are registered only while enabled, and OnDisable removes the same ones.
        Events.instance.AddListener<UpdateScreenResolutionEvent>(onResolutionChanged);
        Events.instance.AddListener<UpdateFullscreenEvent>(onFullscreenChanged);
    }

    private void OnDisable()
    {
        Events.instance.RemoveListener<UpdateScreenResolutionEvent>(onResolutionChanged);
        Events.instance.RemoveListener<UpdateFullscreenEvent>(onFullscreenChanged);
    }

    private void onResolutionChanged(UpdateScreenResolutionEvent e)
    {
        // Changes only the size and keeps the current fullscreen mode.
        setResolution(e.Resolution, IsFullscreen);
    }


    private void onFullscreenChanged(UpdateFullscreenEvent e)
    {
        IEnumerable<Resolution> resolutions;
        int width;
        int height;

        // Uses the size saved for the mode being entered, so toggling modes restores each mode's
        // last size.
        if (e.Fullscreen)
        {
            resolutions = this.fullscreenResolutions;
            width = Settings.FullscreenWidth;
            height = Settings.FullscreenHeight;
        }

        else
        {
            resolutions = this.windowedResolutions;
            width = Settings.WindowedWidth;
            height = Settings.WindowedHeight;
        }
        
        Debug.Log($"Reading fullscreen settings in onFullscreenChanged: {Settings.FullscreenWidth} x {Settings.FullscreenHeight}");
        Debug.Log($"Reading windowed settings in onFullscreenChanged: {Settings.WindowedWidth} x {Settings.WindowedHeight}");
        
        // When a saved width or height is zero, the last and largest entry of that mode's list is
        // used instead.
        var defaultResolution = resolutions.Last();

        if (width > 0 && height > 0)
        {
            defaultResolution = new Resolution()
            {
                width = width,
                height = height
            };
        }

        StartCoroutine(setResolutionNewFormat(defaultResolution, e.Fullscreen));
    }

    private void setResolution(Resolution resolution, bool fullScreen)
    {
        Debug.LogFormat("request update to {0}x{1}", resolution.width, resolution.height);
        var data = fullScreen ? fullscreenResolutions : windowedResolutions;
        // Nothing is applied when size and mode already match, or when the size is missing from
        // the target mode's list. Both cases fall through to setupDefaults, which rewrites all
        // four saved sizes. For example, windowed 1920x1080 on a 1920x1080 monitor is rejected,
        // because windowed entries must be smaller than the monitor.
        if (CurrentResolution.width != resolution.width || CurrentResolution.height != resolution.height || IsFullscreen != fullScreen)
        {
            if (data.Where(r => r.width == resolution.width && r.height == resolution.height).Any())
            {
                Debug.LogFormat("Set resolution {0}x{1} and fs {2}", resolution.width, resolution.height, fullScreen);
                
                Screen.SetResolution(resolution.width, resolution.height, fullScreen);

                if (fullScreen)
                {
                    Settings.FullscreenWidth = resolution.width;
                    Settings.FullscreenHeight = resolution.height;
                }

                else
                {
                    Settings.WindowedWidth = resolution.width;
                    Settings.WindowedHeight = resolution.height;
                }
                return;
            }
        }
        
        setupDefaults();
    }

    private IEnumerator setResolutionNewFormat(Resolution resolution, bool fullScreen)
    {
        setResolution(resolution, fullScreen);
        
        // Waits two frames so the mode change has taken effect before AvailableResolutions chooses
        // which list to send.
        yield return 0;
        yield return 0;

        Events.instance.Raise(new NewScreenResolutionsEvent()
        {
            Resolutions = AvailableResolutions
        });
    }

    private IEnumerator startUp()
    {
        // The desktop size must be known before InitResolutions builds both lists from it.
        yield return StartCoroutine(setDisplayResolution());
        InitResolutions();
        
        yield return 0;

        if (AvailableResolutions.Length != 0)
        {
            Events.instance.Raise(new NewScreenResolutionsEvent()
            {
                Resolutions = AvailableResolutions
            });
        }

		else
		{
			Debug.LogWarning("no resolutions available");
		}
    }

	private IEnumerator setDisplayResolution()
    {
        if (Application.platform == RuntimePlatform.OSXPlayer)
		{
            displayResolution = Screen.currentResolution;
		}

        else if (Screen.fullScreen)
        {
            // On other platforms, in fullscreen, Screen.currentResolution reports the fullscreen
            // mode rather than the desktop. The game therefore drops to windowed for two frames to
            // read the desktop size, then returns to fullscreen.
            var windowedResolution = Screen.currentResolution;
            Screen.fullScreen = false;
            yield return 0;
            yield return 0;
            displayResolution = Screen.currentResolution;
            yield return 0;
            Screen.fullScreen = true;
        }
        else
        {
            displayResolution = Screen.currentResolution;
        }
        Debug.Log($"Read displayResolution as {displayResolution.width} x {displayResolution.height}");
    }

    private void InitResolutions()
    {
        if(!Utils.HasCommandLineArg("--use-monitor-resolutions"))
        {
            // Heights follow the monitor's own aspect, so a 16:10 monitor gets 16:10 fullscreen
            // sizes.
            var monitorAspect = displayResolution.width * 1f / displayResolution.height;

            var dynamicResolutions = new List<Vector2>();
            foreach (var width in resolutions)
            {
                var height = Mathf.Round(width / monitorAspect);
                // Widths at or above 80% of the monitor width are dropped, which also covers
                // widths at or above the full width, and so are heights reaching the monitor
                // height. On 1920x1080 the cutoff is 1536, so 1024, 1280 and 1400 stay while 1600
                // and up are dropped.
                if (width >= displayResolution.width
                    || height >= displayResolution.height
                    || width >= displayResolution.width * 0.8f)
                {
                    continue;
                }
                    
                dynamicResolutions.Add(new Vector2(width, height));
            }

            // The monitor's own size is always offered in fullscreen.
            dynamicResolutions.Add(new Vector2(displayResolution.width,displayResolution.height));

            var halfResolution = new Vector2(displayResolution.width * 0.5f, displayResolution.height * 0.5f);
            // Half the monitor size is added only when its width exceeds the smallest candidate
            // (1024) and it is not already present. On 2880x1800 this adds 1440x900; on 1920x1080
            // half is 960 wide, so nothing is added.
            if (halfResolution.x > resolutions[0] && dynamicResolutions.IndexOf(halfResolution) == -1)
            {         
                dynamicResolutions.Add(halfResolution);
            }
	        
            fullscreenResolutions = dynamicResolutions.OrderBy(resolution => resolution.x).Select(x => new Resolution()
            {
                width = Mathf.RoundToInt(x.x),
                height = Mathf.RoundToInt(x.y)
            }).ToArray();
	        
        }
        else
        {
            // With --use-monitor-resolutions, the list holds the modes the monitor reports plus
            // the desktop size, with duplicates removed and nothing larger than the desktop,
            // sorted by width then height.
            fullscreenResolutions =
                Screen.resolutions.Concat(new[]
                    {
                        displayResolution
                    })
                    .Distinct()
                    .Where(r => r.width <= displayResolution.width && r.height <= displayResolution.height)
                    .OrderBy(r => r.width)
                    .ThenBy(r => r.height)
                    .ToArray();
        }
        
        // Windowed sizes must be strictly smaller than the monitor in both dimensions. On
        // 1920x1080 the list ends at 1600x900, and on a monitor no larger than 1024x576 it becomes
        // the single desktop size.
        windowedResolutions = windowedResolutions.Where(r => r.width < displayResolution.width && r.height < displayResolution.height)
            .DefaultIfEmpty(new Resolution() { width = displayResolution.width, height = displayResolution.height })
            .ToArray();
        
        // A zero in any saved dimension means the sizes were never stored, so all four are reset
        // together.
        if (Settings.FullscreenWidth == 0 || Settings.FullscreenHeight == 0 || Settings.WindowedWidth == 0 ||
            Settings.WindowedHeight == 0)
        {
            setupDefaults();
        }
    }
    
    private void setupDefaults()
    {
        // Defaults are the desktop size for fullscreen and the largest remaining windowed entry
        // for windowed.
        Settings.FullscreenWidth = this.displayResolution.width;
        Settings.FullscreenHeight = this.displayResolution.height;

        Settings.WindowedWidth = this.windowedResolutions.Last().width;
        Settings.WindowedHeight = this.windowedResolutions.Last().height;
    }
}
