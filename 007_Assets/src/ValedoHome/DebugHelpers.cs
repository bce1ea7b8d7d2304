/*
 * Thin wrappers over Unity's Debug logging. They format a message only when arguments are given,
 * and two of them pass a context object.
 */
using System;
using UnityEngine;

namespace ValedoHome
{
	/// <summary>
	/// Logging with format arguments, to Unity's console.
	/// </summary>
	public static class DebugHelpers
	{
		public static void Log(string format, params object[] args)
		{
			Debug.Log(Format(format, args));
		}

		public static void LogWarning(string format, params object[] args)
		{
			Debug.LogWarning(Format(format, args));
		}

		public static void LogError(string format, params object[] args)
		{
			Debug.LogError(Format(format, args));
		}

		public static void LogWarningContext(string format, UnityEngine.Object context, params object[] args)
		{
			// Unity's console uses the context object to point to the object that logged the
			// message.
			Debug.LogWarning(Format(format, args), context);
		}

		public static void LogErrorContext(string format, UnityEngine.Object context, params object[] args)
		{
			Debug.LogError(Format(format, args), context);
		}

		public static void LogException(Exception exception)
		{
			Debug.LogException(exception);
		}

		private static string Format(string format, object[] args)
		{
			// Without arguments the text is logged as it is, so a message with braces does not go
			// through string.Format and cannot raise a FormatException.
			return (args == null || args.Length == 0) ? format : string.Format(format, args);
		}
	}
}
