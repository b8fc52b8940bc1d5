/*
 * Declares payload classes for starting a game, managing save slots and save data, changing
 * scenes, music and web settings. All are plain field holders; only SaveStateEvent computes a
 * value.
 */
namespace GameEvents {
    public class StartGameEvent : GameEvent {
        public GameManager.GameType Type;
        public int SaveSlot;
        public string SaveFile;
        public bool Tutorial;
    }
    public class CancelNewGameEvent : GameEvent {
    }
    public class CreateSaveEvent : GameEvent {
        public int SaveSlot;
    }
    public class DeleteSaveEvent : GameEvent {
        public int SaveSlot;
    }
    public class ClearLastSlotEvent : GameEvent {
    }
    public class LoadTempSaveEvent : GameEvent { }
    public class SaveDataLoadedEvent : GameEvent { }
    public class CreateSaveDataEvent : GameEvent { }
    public class FindSaveDataEvent : GameEvent { }

    public class SceneTransitionEvent : GameEvent {
        public string SavePointId;
        public SceneState Destination;
    }
    public class LoadSceneEvent : GameEvent {
        public string Name;
    }
    public class SceneWasLoadedEvent : GameEvent {
        public string Name;
    }
    public class UpdateMusicEvent : GameEvent {
        public string SceneName;
    }
    public class PlayMusicEvent : GameEvent {
        public MusicAsset Music;
    }
    public class WebSettingsLoaded : GameEvent {
        public bool Success;
    }

    public class SaveStateEvent : GameEvent {
        /// <summary>
        /// Read live from the active scene on each access, so it reports the scene that is current
        /// when a receiver reads it, not when the event was created.
        /// </summary>
        public string SceneName => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        public string SaveFile;
        public string SavePointId;
    }
}
