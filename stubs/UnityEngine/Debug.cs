// Stand-in for Unity's Debug and LogType (UnityEngine): writes to the console and raises a hook.
using System;

namespace UnityEngine
{
	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public static class Debug
	{
		/// <summary>Every log line, with its level, for the host and tests (Application.logMessageReceived is raised as well).</summary>
		public static event Action<string, LogType> LogHook;

		/// <summary>When false, nothing is written to the console (the hooks still run).</summary>
		public static bool WriteToConsole { get; set; } = true;

		static void Write(LogType type, string message, string stackTrace = "")
		{
			if (WriteToConsole)
			{
				string prefix = type == LogType.Log ? "[Log] " : type == LogType.Warning ? "[Warning] " : type == LogType.Exception ? "[Exception] " : type == LogType.Assert ? "[Assert] " : "[Error] ";
				Console.Out.WriteLine(prefix + message + (type == LogType.Exception && stackTrace != "" ? "\n" + stackTrace : ""));
			}
			LogHook?.Invoke(message, type);
			Application.RaiseLog(message, stackTrace, type);
		}

		static string Str(object o) => o == null ? "Null" : o.ToString();

		public static void Log(object message) => Write(LogType.Log, Str(message));
		public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
		public static void LogFormat(Object context, string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
		public static void LogWarning(object message) => Write(LogType.Warning, Str(message));
		public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
		public static void LogError(object message) => Write(LogType.Error, Str(message));
		public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
		public static void LogException(Exception exception) => Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
		public static void LogException(Exception exception, Object context) => LogException(exception);

		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
	}
}
