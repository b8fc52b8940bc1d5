// Stand-in for Unity's SceneManager, Scene, LoadSceneMode (UnityEngine.SceneManagement) and AsyncOperation (UnityEngine).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>An operation that completes over frames (scene loads); yield it in a coroutine to wait for it.</summary>
	public class AsyncOperation : YieldInstruction
	{
		float progressValue;
		bool done;

		public bool isDone => done;
		public bool allowSceneActivation { get; set; } = true;

		public event Action<AsyncOperation> completed;

		internal void SetProgress(float p) { progressValue = p; }

		internal void Complete()
		{
			progressValue = 1f;
			done = true;
			completed?.Invoke(this);
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single = 0,
		Additive = 1
	}

	public struct Scene : IEquatable<Scene>
	{
		readonly int handleValue;
		readonly string sceneName;
		readonly bool loadedFlag;

		internal Scene(int handle, string name, bool loaded)
		{
			handleValue = handle;
			sceneName = name;
			loadedFlag = loaded;
		}

		public string name => sceneName;
		public string path => sceneName == null ? "" : sceneName == "DontDestroyOnLoad" ? "" : SceneManager.Paths.TryGetValue(sceneName, out string p) ? p : "Assets/Scenes/" + sceneName + ".unity";
		public bool IsValid() => handleValue != 0;

		public GameObject[] GetRootGameObjects()
		{
			Scene me = this;
			return EngineLoop.AllGameObjects().Where(g => g.transformComponent.parent == null && g.scene == me).ToArray();
		}

		public static bool operator ==(Scene a, Scene b) => a.handleValue == b.handleValue;
		public static bool operator !=(Scene a, Scene b) => a.handleValue != b.handleValue;
		public bool Equals(Scene other) => handleValue == other.handleValue;
		public override bool Equals(object o) => o is Scene s && Equals(s);
		public override int GetHashCode() => handleValue;
	}

	/// <summary>
	/// Scenes are not files here: a load destroys the root objects of the scenes it unloads (those kept by DontDestroyOnLoad
	/// stay), makes the named scene active, calls <see cref="SceneContents"/> so the host can create what that scene holds,
	/// then raises sceneLoaded. As in Unity a load never happens at once: asked for during a frame it happens at the end of that
	/// frame, asked for between frames at the start of the next step.
	/// </summary>
	public static class SceneManager
	{
		static int nextHandle = 1;
		static readonly List<Scene> loaded = new List<Scene>();
		static Scene active;
		static Scene dontDestroy;

		/// <summary>Creates what a scene holds (set by the host); called when the scene has become active.</summary>
		public static Action<Scene> SceneContents;

		/// <summary>Scene paths by name (set by the host, as the build settings list them); a scene not listed lies in Assets/Scenes/.</summary>
		public static Dictionary<string, string> Paths { get; } = new Dictionary<string, string>();

		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static event Action<Scene> sceneUnloaded;
		public static event Action<Scene, Scene> activeSceneChanged;

		static SceneManager() { ResetState(); }

		static int resetCount;

		internal static void ResetState()
		{
			resetCount++;
			SceneContents = null;
			loaded.Clear();
			dontDestroy = new Scene(-1, "DontDestroyOnLoad", true);
			active = NewScene("Untitled");
			loaded.Add(active);
		}

		static Scene NewScene(string name) => new Scene(nextHandle++, name, true);

		internal static Scene DontDestroyOnLoadScene => dontDestroy;

		// New objects go to the scene being built, else to the active scene.
		static Scene? building;
		internal static Scene SceneForNewObjects() => building ?? active;

		public static Scene GetActiveScene() => active;
		public static Scene GetSceneByName(string name) => loaded.FirstOrDefault(s => s.name == name);

		public static bool SetActiveScene(Scene scene)
		{
			if (!loaded.Contains(scene)) return false;
			Scene old = active;
			active = scene;
			activeSceneChanged?.Invoke(old, scene);
			return true;
		}

		/// <summary>Makes a scene active at once, without a load or SceneContents (for the host's first scene and tests).</summary>
		public static Scene SetActiveSceneByName(string name)
		{
			Scene s = GetSceneByName(name);
			if (!s.IsValid())
			{
				s = NewScene(name);
				loaded.Add(s);
			}
			SetActiveScene(s);
			return s;
		}

		public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

		/// <summary>Progress goes up over a few frames to 0.9; then, once allowSceneActivation is true, the scene loads and the operation is done.</summary>
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			AsyncOperation op = new AsyncOperation();
			int frames = 0;
			int generation = resetCount;
			Action tick = null;
			tick = () =>
			{
				if (generation != resetCount) { EngineLoop.OnLateFrame -= tick; return; }
				frames++;
				if (frames < 3) { op.SetProgress(0.3f * frames); return; }
				op.SetProgress(0.9f);
				if (!op.allowSceneActivation) return;
				EngineLoop.OnLateFrame -= tick;
				EngineLoop.AtEndOfFrame(() =>
				{
					DoLoad(sceneName, mode);
					op.Complete();
				});
			};
			EngineLoop.OnLateFrame += tick;
			return op;
		}

		static void Unload(Scene s)
		{
			foreach (GameObject go in s.GetRootGameObjects())
				EngineLoop.DestroyNow(go);
			loaded.Remove(s);
			sceneUnloaded?.Invoke(s);
		}

		static void DoLoad(string sceneName, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single)
				foreach (Scene s in loaded.ToArray())
					Unload(s);
			Scene scene = NewScene(sceneName);
			loaded.Add(scene);
			if (mode == LoadSceneMode.Single || !active.IsValid()) SetActiveScene(scene);
			Time.MarkLevelLoad();
			if (SceneContents != null)
			{
				building = scene;
				try { SceneContents(scene); }
				catch (Exception ex) { Debug.LogException(ex); }
				finally { building = null; }
			}
			if (sceneLoaded != null)
				foreach (Action<Scene, LoadSceneMode> h in sceneLoaded.GetInvocationList())
				{
					try { h(scene, mode); }
					catch (Exception ex) { Debug.LogException(ex); }
				}
		}
	}
}
