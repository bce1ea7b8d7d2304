/*
 * Wraps a Java mail plugin class behind a lazily created singleton and calls its static methods
 * through Unity's Android bridge. Both send methods go through Send, which checks CanSendEmail
 * first. On any platform other than Android, or when the plugin reports false, Send logs a warning
 * and returns false without calling sendEmail.
 */
using UnityEngine;

namespace Email
{
	/// <summary>
	/// Sends e-mail through the device's mail composer (the game's Android plugin), optionally with a file attached.
	/// </summary>
	public class EmailManager
	{
		private const string JavaClassName = "com.belletro.valedohome.EmailPlugin";

		public static EmailManager Instance
		{
			get
			{
				if(ms_instance == null)
					ms_instance = new EmailManager();
				return ms_instance;
			}
		}

		private static EmailManager ms_instance;

		public bool CanSendEmail()
		{
			if(Application.platform != RuntimePlatform.Android)
				return false;

			// A new AndroidJavaClass is created on each call and released when the using block
			// ends.
			using(AndroidJavaClass plugin = new AndroidJavaClass(JavaClassName))
			{
				return plugin.CallStatic<bool>("canSendEmail");
			}
		}

		public void SendNoData(string recipient, string subject, string body)
		{
			// Passes an empty attachment path, which Send forwards to the plugin unchanged; the
			// success flag is discarded.
			Send(recipient, subject, body, string.Empty);
		}

		public bool SendWithAttachedData(string recipient, string subject, string body, string attachmentPath)
		{
			return Send(recipient, subject, body, attachmentPath);
		}

		private bool Send(string recipient, string subject, string body, string attachmentPath)
		{
			if(!CanSendEmail())
			{
				Debug.LogWarning("E-mail to " + recipient + " not sent: this device cannot send e-mail.");
				return false;
			}

			using(AndroidJavaClass plugin = new AndroidJavaClass(JavaClassName))
			{
				return plugin.CallStatic<bool>("sendEmail", recipient, subject, body, attachmentPath);
			}
		}
	}
}
