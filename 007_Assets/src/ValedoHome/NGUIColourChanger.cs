/*
 * Tints a target GameObject, and optionally its children, toward one of four colours chosen by
 * pointer state: normal, hover, pressed or disabled. Awake turns the m_channels bit mask into four
 * channel flags and builds one reusable iTween argument set, tagged per channel. ApplyColour stops
 * running tweens with those tags, then either sets the colour at once through HelperFunctions or
 * starts iTween.ColorTo with the shared arguments, touching only the enabled channels. Awake must
 * run before any colour is applied, since it creates m_iTweenArgs.
 */
using System.Collections.Generic;
using UnityEngine;


namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/UI/Generic/NGUIColourChanger")]
	public class NGUIColourChanger : MonoBehaviour
	{
		public GameObject m_gameObject;

		public float    m_duration  = 0.2f;
		public iTween.EaseType m_easeType = iTween.EaseType.linear;
		public iTween.LoopType m_loopType = iTween.LoopType.none;
		public int      m_loopCount = -1;
		public float    m_iTweenDelay = 0.0f;
		public bool     m_realTime  = true;
		public bool     m_recursive = true;

		
		[BitMask(typeof(ColourChannels))]
		public ColourChannels m_channels = ColourChannels.All;

		// Components    
		public Color    m_colourNormal   = Color.white;
		public Color    m_colourHover    = Color.white;
		public Color    m_colourPressed  = Color.white;
		public Color    m_colourDisabled = Color.grey;
		
		// Private Data
		private iTween.ArgumentData  m_iTweenArgs;
		/// <summary>
		/// These defaults are overwritten from m_channels in Awake.
		/// </summary>
		private bool m_hasRed = true;
		private bool m_hasGreen = true;
		private bool m_hasBlue = true;
		private bool m_hasAlpha = true;
		
		
		protected virtual void Awake()
		{
			m_hasRed = ( ( m_channels & ColourChannels.Red ) != 0 );
			m_hasGreen = ( ( m_channels & ColourChannels.Green ) != 0 );
			m_hasBlue = ( ( m_channels & ColourChannels.Blue ) != 0 );
			m_hasAlpha = ( ( m_channels & ColourChannels.Alpha ) != 0 );

			m_iTweenArgs = new iTween.ArgumentData();
			m_iTweenArgs.Set( "duration", m_duration );
			m_iTweenArgs.Set( "easetype", m_easeType );
			m_iTweenArgs.Set( "looptype", m_loopType );
			m_iTweenArgs.Set( "loopcount", m_loopCount );
			m_iTweenArgs.Set( "delay", m_iTweenDelay );
			m_iTweenArgs.Set( "ignoretimescale", m_realTime );
			m_iTweenArgs.Set( "includechildren", m_recursive );

			System.Collections.Generic.List<string> tags = new System.Collections.Generic.List<string>();

			if ( m_hasRed )
			{
				tags.Add( "colorto_red" );
			}
			if ( m_hasGreen )
			{
				tags.Add( "colorto_green" );
			}
			if ( m_hasBlue )
			{
				tags.Add( "colorto_blue" );
			}
			if ( m_hasAlpha )
			{
				tags.Add( "colorto_alpha" );
			}

			// The per-channel tags let ApplyColour stop only the tweens on channels this component
			// controls.
			m_iTweenArgs.Set( "tags", tags );
		}//End Awake


		protected virtual void Start()
		{
			// Unity also calls OnEnable before Start, so the first colour is applied twice.
			OnEnable();
		}//End Start


		protected virtual void OnEnable()
		{
			if ( UICamera.IsHighlighted( gameObject ) )
			{
				OnHover( true );
			}
			else
			{
				ApplyColour( m_colourNormal, false );
			}
		}//End OnEnable


		protected virtual void OnDisable()
		{
			// When the whole GameObject is being deactivated, the disabled colour is set
			// instantly; when only this component is disabled, it tweens.
			ApplyColour( m_colourDisabled, !gameObject.activeInHierarchy );
		}//End OnDisable


		public virtual void OnPress( bool isPressed )
		{
			if ( enabled )
			{
				// Pressed takes priority, and on release the colour returns to hover if the
				// pointer is still over the object, otherwise to normal.
				ApplyColour( ( isPressed ) ? m_colourPressed : ( ( UICamera.IsHighlighted( gameObject ) ) ? m_colourHover : m_colourNormal ), false );
			}
		}//End OnPress

		public virtual void OnHover( bool isOver )
		{
			if ( enabled )
			{
				ApplyColour( ( isOver ) ? m_colourHover : m_colourNormal, false );
			}
		}//End OnHover

		// Functions
		private Color ModifyColourChannels( Color colour, Color applicationColour )
		{
			// Only the channels enabled in m_channels are taken from applicationColour; the others
			// keep the values from colour.
			if ( m_hasRed )
			{
				colour.r = applicationColour.r;
			}

			if ( m_hasGreen )
			{
				colour.g = applicationColour.g;
			}

			if ( m_hasBlue )
			{
				colour.b = applicationColour.b;
			}

			if ( m_hasAlpha )
			{
				colour.a = applicationColour.a;
			}

			return colour;
		}


		private void ApplyColour( Color colour, bool forceInstant )
		{
			if ( m_gameObject == null )
			{
				return;
			}

			// Stop and iTweens
			if ( m_hasRed )
			{
				// Running tweens on each controlled channel are stopped first, so earlier state
				// changes cannot keep fighting the new colour.
				iTween.StopByTag( m_gameObject, "colorto_red", m_recursive, true );
			}
			if ( m_hasGreen )
			{
				iTween.StopByTag( m_gameObject, "colorto_green", m_recursive, true );
			}
			if ( m_hasBlue )
			{
				iTween.StopByTag( m_gameObject, "colorto_blue", m_recursive, true );
			}
			if ( m_hasAlpha )
			{
				iTween.StopByTag( m_gameObject, "colorto_alpha", m_recursive, true );
			}

			if ( ( m_duration <= 0.0f ) || forceInstant )
			{
				// With no time - just apply
				if ( m_recursive )
				{
					HelperFunctions.RecursiveApplyColour( m_gameObject.transform, colour, m_hasRed, m_hasGreen, m_hasBlue, m_hasAlpha );
				}
				else
				{
					HelperFunctions.ApplyColour( m_gameObject.transform, colour, m_hasRed, m_hasGreen, m_hasBlue, m_hasAlpha );
				}
			}
			else
			{
				if ( m_hasRed )
				{
					// Only the enabled channels are written, and these are rewritten on every
					// call, so the values left in the shared arguments are never stale for a used
					// channel.
					m_iTweenArgs.Set( "r", colour.r );
				}
				
				if ( m_hasGreen )
				{
					m_iTweenArgs.Set( "g", colour.g );
				}

				if ( m_hasBlue )
				{
					m_iTweenArgs.Set( "b", colour.b );
				}

				if ( m_hasAlpha )
				{
					m_iTweenArgs.Set( "a", colour.a );
				}

				iTween.ColorTo( m_gameObject, m_iTweenArgs );
			}
		}
	}// End of class : NGUIColourChanger
    
}// End of namespace : ValedoHome
