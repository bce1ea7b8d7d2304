// Stand-in for the game's Android plugin class com.belletro.valedohome.EmailPlugin: the mail composer, which records each mail instead of opening.
using System.Collections.Generic;
using UnityEngine;

namespace com.belletro.valedohome
{
    public static class EmailPlugin
    {
        public const string JavaClassName = "com.belletro.valedohome.EmailPlugin";

        public sealed class Mail
        {
            public string To, Subject, Body, AttachmentPath;
        }

        /// <summary>Whether the device has a mail app.</summary>
        public static volatile bool HasMailApp = true;
        public static readonly List<Mail> Sent = new List<Mail>();

        public static void Register()
        {
            AndroidJavaObject.Register(JavaClassName, typeof(EmailPlugin));
        }

        public static bool canSendEmail()
        {
            return HasMailApp;
        }

        public static bool sendEmail(string to, string subject, string body, string attachmentPath)
        {
            if (!HasMailApp)
                return false;
            lock (Sent)
                Sent.Add(new Mail { To = to, Subject = subject, Body = body, AttachmentPath = attachmentPath });
            return true;
        }
    }
}
