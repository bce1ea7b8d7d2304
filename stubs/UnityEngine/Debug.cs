// Part of the stand-in for the Unity engine: UnityEngine.Debug, whose lines reach the host through LogMessage.
using System;

namespace UnityEngine
{
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static class Debug
	{
		public static event Action<string, string, LogType> LogMessage;
		public static bool isDebugBuild { get; set; } = true;

		internal static void Write(object message, LogType type, string stackTrace = null)
		{
			string text = message == null ? "Null" : message.ToString();
			var handler = LogMessage;
			if (handler != null) handler(text, stackTrace ?? "", type);
			Application.NotifyLog(text, stackTrace ?? "", type);
		}

		public static void Log(object message) { Write(message, LogType.Log); }
		public static void Log(object message, Object context) { Write(message, LogType.Log); }
		public static void LogFormat(string format, params object[] args) { Write(string.Format(format, args), LogType.Log); }
		public static void LogWarning(object message) { Write(message, LogType.Warning); }
		public static void LogWarning(object message, Object context) { Write(message, LogType.Warning); }
		public static void LogWarningFormat(string format, params object[] args) { Write(string.Format(format, args), LogType.Warning); }
		public static void LogError(object message) { Write(message, LogType.Error); }
		public static void LogError(object message, Object context) { Write(message, LogType.Error); }
		public static void LogErrorFormat(string format, params object[] args) { Write(string.Format(format, args), LogType.Error); }
		public static void LogException(Exception exception) { Write(exception.GetType().Name + ": " + exception.Message, LogType.Exception, exception.StackTrace); }
		public static void LogException(Exception exception, Object context) { LogException(exception); }
		/// <summary>
		/// The DrawLine and DrawRay overloads do nothing here, whereas Unity draws them in the
		/// editor's Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
		/// <summary>
		/// Only logs here, whereas Unity pauses play mode in the editor.
		/// </summary>
		public static void Break() { Write("Debug.Break", LogType.Log); }
	}
}
