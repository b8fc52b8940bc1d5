/*
 * Keeps player settings in PlayerPrefs, with each setting exposed as a static property that reads
 * the stored value, or a default, on every get and writes it on every set. Booleans are stored as
 * the ints 1 or 0. Getters that test == 1 with no default read a missing key as false, while those
 * that use a default of 1 read it as true. Some setters also apply the value to the engine or
 * raise an event. Initialize copies the stored background flag into Application.
 */
using UnityEngine;
using GameEvents;

public static class Settings {

    public static void Initialize() {
        Application.runInBackground = RunInBackground;
    }

    /// <summary>
    /// Writes defaults back for only part of the settings. SoundFXUIVolume, DoRumble, ShowHelp and
    /// the gameplay values keep whatever is stored. Setting ColorBlind here also raises its changed
    /// event.
    /// </summary>
    public static void Reset() {
        MusicVolume = 0.2f;
        SoundFXVolume = 0.2f;
        VoiceVolume = 0.5f;

        ManualPanCamera = false;
        ReverseDrag = false;
        ColorBlind = false;

        DoScreenshake = true;

        FullscreenWidth = 0;
        FullscreenHeight = 0;
        WindowedWidth = 0;
        WindowedHeight = 0;
    }

    #region Audio
    public static float MusicVolume {
        get { return getPrefFloat("MusicVolume", 0.2f); }
        set { setPref("MusicVolume", value); }
    }
    public static float SoundFXVolume {
        get { return getPrefFloat("SoundFXVolume", 0.2f); }
        set { setPref("SoundFXVolume", value); }
    }
    public static float SoundFXUIVolume {
        get { return getPrefFloat("SoundFXUIVolume", 0.2f); }
        set { setPref("SoundFXUIVolume", value); }
    }
    public static float VoiceVolume {
        get { return getPrefFloat("VoiceVolume", 0.5f); }
        set { setPref("VoiceVolume", value); }
    }
    #endregion
    #region Mute
    /// <summary>
    /// Mute state is derived from the volume rather than stored, so unmuting means setting a
    /// nonzero volume.
    /// </summary>
    public static bool MuteMusic {
        get { return Utils.Approximately(MusicVolume, 0.0f); }
    }
    public static bool MuteSoundFX {
        get { return Utils.Approximately(SoundFXVolume, 0.0f); }
    }
    public static bool MuteSoundFXUI {
        get { return Utils.Approximately(SoundFXUIVolume, 0.0f); }
    }
    public static bool MuteVoice {
        get { return Utils.Approximately(VoiceVolume, 0.0f); }
    }
    #endregion
    #region Controls
    public static bool ManualPanCamera {
        get { return false; }
        set {
        }
    }

    public static bool ReverseDrag {
        get { return getPrefInt("ReverseDrag") == 1; }
        set { setPref("ReverseDrag", value ? 1 : 0); }
    }
    #endregion
    #region General
    // Loading in Background
    public static bool RunInBackground {
        // A missing key defaults to 1, so a fresh install runs in the background. Any stored value
        // other than 1 reads as false.
        get { return getPrefInt("RunInBackground", 1) == 1; } // true on Start
        set {
            setPref("RunInBackground", value ? 1 : 0);
            // Applied at once as well as stored. A value stored in an earlier session only reaches
            // Application through Initialize.
            Application.runInBackground = value;
        }
    }
    public static bool ShowOnlyEquippable {
        get { return getPrefInt("ShowOnlyEquippable") == 1; }
        set { setPref("ShowOnlyEquippable", value ? 1 : 0); }
    }
    public static bool ShowDebugLog {
        get { return getPrefInt("ShowDebugLog") == 1; }
        set {
            setPref("ShowDebugLog", value ? 1 : 0);
            // Raised after the value is stored, so handlers that read ShowDebugLog see the new
            // value.
            Events.instance.Raise(new ShowDebugLogChangedEvent());
        }
    }
    #endregion
    #region Visual
    //screen shake during weapon / impacts
    public static bool DoScreenshake {
        // Uses != 0, so any nonzero stored int counts as on, and a missing key counts as on.
        get { return getPrefInt("DoScreenshake", 1) != 0; }
        set { setPref("DoScreenshake", value ? 1 : 0); }
    }
    public static bool DoRumble {
        get { return getPrefInt("DoRumble", 1) != 0; }
        set { setPref("DoRumble", value ? 1 : 0); }
    }

    public static bool DoReticleSnap {
        get { return getPrefInt("DoReticleSnap", 1) != 0; }
        set { setPref("DoReticleSnap", value ? 1 : 0); }
    }
    #endregion
    #region UI
    public static bool ShowHelp {
        get { return getPrefInt("ShowHelp", 1) != 0; }
        set { setPref("ShowHelp", value ? 1 : 0); }
    }
    public static int FullscreenWidth {
        // Returns 0 when nothing is stored, the same value Reset writes.
        get { return getPrefInt("FullscreenWidth"); }
        set { setPref("FullscreenWidth", value); }
    }
    public static int FullscreenHeight {
        get { return getPrefInt("FullscreenHeight"); }
        set { setPref("FullscreenHeight", value); }
    }
    public static int WindowedWidth {
        get { return getPrefInt("WindowedWidth"); }
        set { setPref("WindowedWidth", value); }
    }
    public static int WindowedHeight {
        get { return getPrefInt("WindowedHeight"); }
        set { setPref("WindowedHeight", value); }
    }
    #endregion
    #region Gameplay
    public static float MovementSpeed {
        // The clamp applies only on read, and the stored value is kept as given. Setting 12 stores
        // 12 but reads 10, and a missing key reads 7.
        get { return Mathf.Clamp(getPrefFloat("MovementSpeed", 7f), 5f, 10); }
        set { setPref("MovementSpeed", value); }
    }

    public static float ReticleSpeed {
        // Setting 0.01 reads back as 0.05, and a missing key reads the in-range default 0.2.
        get { return Mathf.Clamp(getPrefFloat("ReticleSpeed", 0.2f), 0.05f, 0.55f); }
        set { setPref("ReticleSpeed", value); }
    }

    public static float DeadZone {
        // A stored 0.8 reads as 0.5, and negative values read as 0.
        get { return Mathf.Clamp(getPrefFloat("DeadZone", 0.2f), 0f, 0.5f); }
        set { setPref("DeadZone", value); }
    }

    public static float CinematicTime {
        get { return getPrefFloat("CinematicTime", 0.6f); }
        set { setPref("CinematicTime", value); }
    }

    public static bool ColorBlind {
        get { return getPrefInt("ColorBlind") == 1; }
        set {
            setPref("ColorBlind", value ? 1 : 0);
            // Raised after storing, so listeners see the updated flag.
            Events.instance.Raise(new ColorBlindChangedEvent());
        }
    }


    #endregion

    #region Localization
    public static string Language {
        // Reads an empty string when no language has been stored.
        get { return getPrefString("I2 Language", ""); }
        set { setPref("I2 Language", value); }
    }
    #endregion
    #region PlayerPref range functions
    /// <summary>
    /// The overload picked by the argument's type decides which PlayerPrefs type a key is stored
    /// as, so each property's getter and setter must use the same type.
    /// </summary>
    static void setPref(string name, string value) {
        PlayerPrefs.SetString(name, value);
    }
    static string getPrefString(string name, string defaultValue = "") {
        return PlayerPrefs.GetString(name, defaultValue);
    }
    static void setPref(string name, float value) {
        PlayerPrefs.SetFloat(name, value);
    }
    static float getPrefFloat(string name, float defaultValue = 0) {
        return PlayerPrefs.GetFloat(name, defaultValue);
    }
    static void setPref(string name, int value) {
        PlayerPrefs.SetInt(name, value);
    }
    static int getPrefInt(string name, int defaultValue = 0) {
        return PlayerPrefs.GetInt(name, defaultValue);
    }
    #endregion
    #region Save
    /// <summary>
    /// Plain field, not persisted, starting as true.
    /// </summary>
    public static bool IsReady = true;
    #endregion
}
