/*
 * Assigns a Texture2D to an NGUI UITexture's mainTexture and completes instantly.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ValedoHome.Actions
{
    [AddComponentMenu("ValedoHome/Actions/UI/NGUITextureSetImage")]
    public class NGUITextureSetImage : BaseAction
    {
        public UITexture m_texture;
        public Texture2D m_image;

        protected override float PerformAction( bool immediate, bool realTime, ref List<ulong> dependantActionHandles )
        {
            if ( m_texture != null )
            {
                // A null image is written as it is, clearing the texture; only a missing UITexture
                // is reported.
                m_texture.mainTexture = m_image;
            }
            else
            {
                DebugHelpers.LogWarningContext( "NGUITextureSetImage action on \"{0}\" has no UITexture specified", this, base.gameObject.GetNameWithPath() );
            }
            
            return 0f;
        }
    }
}
