/*
 * Switches an NGUI sprite to a named image from a given atlas. It then resizes the sprite's width
 * so the image keeps its aspect ratio at the current height.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ValedoHome.Actions
{
    [AddComponentMenu("ValedoHome/Actions/UI/NGUISpriteSetImage")]
    public class NGUISpriteSetImage : BaseAction
    {
        public UISprite m_sprite;
        public UIAtlas m_atlas;
        public string m_image = string.Empty;

        protected override float PerformAction( bool immediate, bool realTime, ref List<ulong> dependantActionHandles )
        {
            // All three inputs are required. An empty image name counts as missing, and the sprite
            // is then left untouched.
            if ( m_sprite != null &&
                 m_atlas != null &&
                 !string.IsNullOrEmpty( m_image ) )
            {
                m_sprite.atlas = m_atlas;
                m_sprite.spriteName = m_image;
                UISpriteData spriteData = m_sprite.GetAtlasSprite();
                if ( spriteData != null )
                {
                    // Padding is included so the ratio covers the full padded frame rather than
                    // only the trimmed pixels.
                    float width = spriteData.width + spriteData.paddingLeft + spriteData.paddingRight;
                    float height = spriteData.height + spriteData.paddingTop + spriteData.paddingBottom;
                    // For example, a padded frame of 100x50 at a sprite height of 40 gives a width
                    // of round(40*2)=80. When no sprite data comes back, the width is left as it
                    // was.
                    m_sprite.width = Mathf.RoundToInt( m_sprite.height * ( width / height ) );
                }
            }
            else
            {
                DebugHelpers.LogWarningContext( "NGUISpriteSetImage action on \"{0}\" has no UISprite, UIAtlas or sprite specified", this, base.gameObject.GetNameWithPath() );
            }
            
            return 0f;
        }
    }
}
