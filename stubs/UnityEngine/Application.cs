// Stand-in for Unity's Application and RuntimePlatform (UnityEngine).
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXPlayer = 1,
		LinuxPlayer = 13
	}

	public static class Application
	{
		static string persistentPath;

		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		/// <summary>Raised for every Debug log line.</summary>
		public static event LogCallback logMessageReceived;
		public static event LogCallback logMessageReceivedThreaded;

		/// <summary>Raised by Quit.</summary>
		public static event Action quitting;

		internal static void RaiseLog(string message, string stackTrace, LogType type)
		{
			logMessageReceived?.Invoke(message, stackTrace, type);
			logMessageReceivedThreaded?.Invoke(message, stackTrace, type);
		}

		/// <summary>The folder of saves and PlayerPrefs; set by the host (SetPersistentDataPath), else a folder under the temp dir.</summary>
		public static string persistentDataPath
		{
			get
			{
				if (persistentPath == null) SetPersistentDataPath(Path.Combine(Path.GetTempPath(), "unity-persistent"));
				return persistentPath;
			}
		}

		/// <summary>Sets persistentDataPath (the host and tests call this); the folder is created.</summary>
		public static void SetPersistentDataPath(string path)
		{
			Directory.CreateDirectory(path);
			persistentPath = path;
			PlayerPrefs.Reload();
		}

		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
		public static bool isPlaying { get; set; } = true;
		public static bool runInBackground { get; set; }
		public static string version { get; set; } = "1.0";

		/// <summary>True once Quit has been called.</summary>
		public static bool QuitRequested { get; private set; }

		/// <summary>The URLs passed to OpenURL, in order.</summary>
		public static System.Collections.Generic.List<string> OpenedUrls { get; } = new System.Collections.Generic.List<string>();

		public static void OpenURL(string url)
		{
			OpenedUrls.Add(url);
			Debug.Log("Application.OpenURL: " + url);
		}

		public static void Quit() => Quit(0);

		public static void Quit(int exitCode)
		{
			QuitRequested = true;
			quitting?.Invoke();
		}

		/// <summary>Clears the Quit flag and the opened URLs (for tests).</summary>
		public static void ResetRequests()
		{
			QuitRequested = false;
			OpenedUrls.Clear();
		}
	}
}
