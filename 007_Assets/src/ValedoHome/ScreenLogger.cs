/*
 * Keeps the most recent Unity log messages, capped at amountOfLogs, by registering a log callback,
 * and draws them as one label with a 15-pixel margin.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/Singletons/ScreenLogger")]
	public class ScreenLogger : MonoBehaviour
	{
		private static ScreenLogger ms_instance;

		private List<string> logStack = new List<string>();

		[SerializeField]
		private int amountOfLogs;

		protected virtual void Awake()
		{
			if (ScreenLogger.ms_instance != null)
			{
				DebugHelpers.LogError("ScreenFade class is a singleton, and only one can exist in a scene", new object[0]);
				return;
			}
			ScreenLogger.ms_instance = this;
			Application.RegisterLogCallback(new Application.LogCallback(this.Logger));
		}

		public void Logger(string text, string stackTrace, LogType type)
		{
			this.logStack.Add(text);
			// Removing from the front keeps the newest entries. With amountOfLogs at 0, each
			// message is dropped as soon as it arrives.
			if (this.logStack.Count > this.amountOfLogs)
			{
				this.logStack.RemoveAt(0);
			}
		}

		private void OnGUI()
		{
			string text = string.Empty;
			foreach (string current in this.logStack)
			{
				text = text + current + "\n";
			}
			GUI.Label(new Rect(15f, 15f, (float)(Screen.width - 30), (float)(Screen.height - 30)), text);
		}
	}
}
