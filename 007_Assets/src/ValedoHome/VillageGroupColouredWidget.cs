/*
 * Tints a UIWidget's RGB to one of three colours of a village group while keeping its alpha. Start
 * caches the widget, sets the colour instantly and subscribes to exercise mode changes; OnEnable
 * repeats this only once Start has run, and OnDisable unsubscribes. On a mode change it recolours
 * if dynamic change is on and the current village group differs from the remembered one. The group
 * comes either from the played session game's exercise group or from the current village.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ValedoHome
{
	/// <summary>
	/// NGUI component to add basic support for widgets that change their color to match the currently active village's color
	/// </summary>
	[RequireComponent (typeof(UIWidget))]
	[AddComponentMenu("ValedoHome/UI/Frontend/Exercises/VillageGroupColouredWidget")]
	public class VillageGroupColouredWidget : MonoBehaviour
	{
		#region Public Enum
		public enum VillageColorID
		{
			primary,
			secondary,
			teriary
		}
		#endregion

		#region Public Inspector Fields
		/// <summary>
		/// Tween duration in seconds; zero or less makes dynamic changes instant.
		/// </summary>
		[SerializeField] protected float m_changeTime = 0.5f;
		[SerializeField] private bool m_dynamicChange = true;	// watch for dynamic intra-village exercise changes?  If not, just update at startup
		[SerializeField] private VillageColorID m_villageColorID;
		[SerializeField] private bool m_ColorFromPlayedExercise;
		#endregion

		#region Protected Member Data
		protected bool m_started = false; 
		#endregion

		#region Private Member Data
		private ExerciseManager.VillageExerciseGroup m_villageGroup;		// village association
		private iTween.ArgumentData m_iTweenArgs;
		protected UIWidget m_uiWidget = null;
		#endregion

		#region Public MonoBehaviour hooks
		protected virtual void Awake()
		{
			m_iTweenArgs = new iTween.ArgumentData();
			m_iTweenArgs.Set("easetype", iTween.EaseType.linear);
			m_iTweenArgs.Set("ignoretimescale", true);
			// These tags let an instant set stop any running colour tween on this object before
			// writing the colour.
			m_iTweenArgs.Set("tags", new List<string>(new string[] {"colorto_red", "colorto_green", "colorto_blue"}));
		}

		protected virtual void Start()
		{
			m_uiWidget = GetComponent<UIWidget>();
			m_started = true;
			Initialise();
		}
		
		/// <summary>
		/// On first enable Unity calls OnEnable before Start, so m_started keeps Initialise from
		/// running before m_uiWidget is fetched.
		/// </summary>
		protected virtual void OnEnable()
		{
			if(m_started)
				Initialise();
		}
		
		protected virtual void OnDisable()
		{
			// Pairs with the subscription in Initialise so each enable cycle holds one handler.
			if(ExerciseManager.Instance != null)
			{
				ExerciseManager.Instance.OnExerciseModeChanged -= OnExerciseModeChanged;
			}
		}
		#endregion

		#region Event Handlers
		protected virtual void Initialise()
		{	// on startup ==> just set (not anim)
			SetColour(true);
			if(ExerciseManager.Instance != null)
			{
				ExerciseManager.Instance.OnExerciseModeChanged += OnExerciseModeChanged;
			}			
		}
		
		private void OnExerciseModeChanged (ExerciseManager.ExerciseMode exerciseMode)
		{	// dynamic change only when changing village && exercise (i.e. village group) changed
			// m_villageGroup is the group stored by the last SetColour, so repeated events for an
			// unchanged village do nothing.
			if(m_dynamicChange && ExerciseManager.Instance.CurrentVillageGroup != m_villageGroup)
			{
				bool instant = m_changeTime <= 0f;
				SetColour(instant);
			}
		}
		#endregion

		#region Widget Content Management
		protected virtual void SetColour(bool instant)
		{
			if(ExerciseManager.Instance == null)
				return;
			
			if(m_ColorFromPlayedExercise)
			{
				ExerciseManager.ExerciseGroup exerciseGroup;
				ExerciseManager.Instance.GetExerciseGroupFromName(SaveGameManager.Instance.CurrentSessionGame.m_exerciseGroupName, out exerciseGroup);
				m_villageGroup = ExerciseManager.Instance.GetVillageGroupFromExerciseGroup(exerciseGroup);
			}
			else
			{
				m_villageGroup = ExerciseManager.Instance.CurrentVillageGroup;
			}
			
			// The group is stored before this check, so the comparison above stays current even
			// without a widget.
			if(m_uiWidget == null)
				return;
			ExerciseManager.VillageExerciseGroupTableEntry villageData = ExerciseManager.Instance.VillageGroupData(m_villageGroup);
			// Black is kept only if m_villageColorID matches no case.
			Color newColour = Color.black;
			switch(m_villageColorID)
			{
			case VillageColorID.primary:
				newColour = villageData.m_colour;
				break;
			case VillageColorID.secondary:
				newColour = villageData.m_secondaryColour;
				break;
			case VillageColorID.teriary:
				newColour = villageData.m_tertiaryColour;
				break;	
			}
			// change visible colour...
			if(instant)
			{
				iTween.StopByTag(gameObject, "colorto_red", false, true);
				iTween.StopByTag(gameObject, "colorto_green", false, true);
				iTween.StopByTag(gameObject, "colorto_blue", false, true);
				// Only r, g and b are copied, so a widget at alpha 0.4 stays at 0.4.
				Color col = m_uiWidget.color;
				col.r = newColour.r;
				col.g = newColour.g;
				col.b = newColour.b;
				m_uiWidget.color = col;
			}
			else
			{
				// The shared argument object keeps the tags and ease set in Awake; only colour and
				// duration change per call.
				m_iTweenArgs.Set("r", newColour.r);
				m_iTweenArgs.Set("g", newColour.g);
				m_iTweenArgs.Set("b", newColour.b);
				m_iTweenArgs.Set("duration", m_changeTime);
				iTween.ColorTo(gameObject, m_iTweenArgs);
			}

		}
		#endregion
	}
}
