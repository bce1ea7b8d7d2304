/*
 * Tints the required UIWidget from a fixed colour table indexed by the ColourCategory enum,
 * keeping the widget's alpha. The table is static and filled once by the first Awake, and Start
 * then applies the colour.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValedoHome
{
	[RequireComponent(typeof(UIWidget))]
	[ExecuteInEditMode()]
	[AddComponentMenu("ValedoHome/UI/Frontend/Exercises/ColouredWidget")]
	public class ColouredWidget : MonoBehaviour
	{
		public enum ColourCategory
		{
			TornedexText,
			TornedexTitle
		}
		// list of Colours
		private static List<Color> m_Colours;

		public ColourCategory m_ColourCategory;
		ColourCategory m_LastColourCategory;

		private UIWidget m_uiWidget;
		private bool m_IsRunning;
	
		// Use this for initialization
		void Awake()
		{
			if (m_Colours == null)
			{
				m_Colours = new List<Color>();
				// Order must match the ColourCategory values, because SetColour indexes by the
				// enum's integer value, so a new category needs an entry here.
				m_Colours.Add(new Color(0.5f, 0.5f, 0.5f, 1f));		// TornedexText = 0,
				m_Colours.Add(new Color(0.4f, 0.4f, 0.4f, 1f));		// TornedexTitle = 1,
			}
		}

		// Use this for initialization
		void Start()
		{
			m_uiWidget = GetComponent<UIWidget>();
			SetColour();
		}
	
		// Update is called once per frame
		void Update()
		{
		}

		void SetColour()
		{
			if( m_uiWidget == null )
			{
				return;
			}

			Color Colour = m_uiWidget.color;
			// Only RGB is copied, so alpha set elsewhere is kept.
			Colour.r = m_Colours[((int)m_ColourCategory)].r;
			Colour.g = m_Colours[((int)m_ColourCategory)].g;
			Colour.b = m_Colours[((int)m_ColourCategory)].b;
			m_uiWidget.color = Colour;
			m_LastColourCategory = m_ColourCategory;
			
		}

	}
}
