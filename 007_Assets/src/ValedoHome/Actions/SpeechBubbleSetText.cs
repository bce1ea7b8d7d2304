/*
 * Hands a localization key to a SpeechBubble, passing the caller's immediate flag through to
 * SetText.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ValedoHome.Actions
{
	[AddComponentMenu("ValedoHome/Actions/UI/SpeechBubbleSetText")]
	public class SpeechBubbleSetText : BaseAction
	{
        public SpeechBubble m_speechBubble;
        [LocalizationKey]
		public string m_key = string.Empty;

        protected override float PerformAction( bool immediate, bool realTime, ref List<ulong> dependantActionHandles )
		{
            if (m_speechBubble != null)
            {
                // The key is passed unchanged; an empty key is not filtered out here, and only a
                // missing bubble is logged.
                m_speechBubble.SetText( m_key, immediate );
            }
            else
            {
                DebugHelpers.LogWarningContext( "SpeechBubbleSetText action on \"{0}\" has no SpeechBubble specified", this, base.gameObject.GetNameWithPath() );
            }

			return 0f;
		}
	}
}
