/*
 * Sets the text on an NGUI label. It prefers a UILocalize component, where the text is treated as
 * a localization key, and otherwise falls back to writing raw text into a UILabel.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ValedoHome.Actions
{
	[AddComponentMenu("ValedoHome/Actions/UI/NGUILabelSetText")]
	public class NGUILabelSetText : BaseAction
	{
        [LocalizationKey]
        public string m_text = string.Empty;
        public UILocalize m_localizer;
        public UILabel m_label;

        protected override float PerformAction( bool immediate, bool realTime, ref List<ulong> dependantActionHandles )
		{
            if (m_localizer != null)
            {
                // Re-localizes only when the key actually changes. When both references are set,
                // the UILabel field is ignored.
                if ( m_localizer.key != m_text )
                {
                    m_localizer.key = m_text;
                    m_localizer.Localize();
                }
            }
            else if (m_label != null)
            {
                // The comparison skips a redundant assignment when the label already shows this
                // text.
                if ( m_label.text != m_text )
                {
                    m_label.text = m_text;
                }
            }
            else
            {
                DebugHelpers.LogWarningContext( "NGUILabelSetText action on \"{0}\" has no UILocalize or UILabel specified", this, base.gameObject.GetNameWithPath() );
            }

			return 0f;
		}
	}
}
