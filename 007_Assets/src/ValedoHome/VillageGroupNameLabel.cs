using UnityEngine;

namespace ValedoHome
{
	/// <summary>
	/// NGUI component to add support for translating the village text labels (which includes support for a change of village)
	/// </summary>
	[RequireComponent (typeof(UILabel))]
	[AddComponentMenu("ValedoHome/UI/Frontend/Exercises/VillageGroupNameLabel")]
	public class VillageGroupNameLabel : MonoBehaviour 
	{
		#region Private Member Data
		private bool m_started = false;
		private ValedoLanguage m_language = ValedoLanguage.English;
		private ExerciseManager.VillageExerciseGroup m_villageGroup;		// village association
		private UILabel m_uiLabel;
		private UIInput m_uiInput;
		#endregion
		
		#region Public MonoBehaviour hooks
		protected virtual void Start()
		{
			m_uiLabel = GetComponent<UILabel>();
			if(m_uiLabel != null)
				m_uiInput = NGUITools.FindInParents<UIInput>(gameObject);
			m_started = true;
			Initialise();
		}
		
		protected virtual void OnEnable()
		{
			// The first OnEnable runs before Start, so it is skipped here and Start performs the
			// first Initialise.
			if(m_started)
				Initialise();
		}

		protected virtual void OnDisable()
		{
			if(ExerciseManager.Instance != null)
			{
				ExerciseManager.Instance.OnExerciseModeChanged -= OnExerciseModeChanged;
			}
		}	

		#endregion

		#region Event Handlers
		private void Initialise()
		{
			// initial translation of the widget ID
			Localize();
			// bind to exercise mode change event from now on...
			if(ExerciseManager.Instance != null)
			{
				ExerciseManager.Instance.OnExerciseModeChanged += OnExerciseModeChanged;
			}			
		}

		protected virtual void OnLocalize(ValedoLanguage newLanguage)
		{	// re-localize current exercise title...
			if(m_language != newLanguage)
			{
				Localize();
			}
		}
		private void OnExerciseModeChanged (ExerciseManager.ExerciseMode exerciseMode)
		{	// re-localize current exercise title...
			// This compares against the village recorded by the last Localize.
			if(ExerciseManager.Instance.CurrentVillageGroup != m_villageGroup)
			{
				Localize();
			}
		}
		#endregion
		
		#region Label Management
		private void Localize()
		{
			// The language is recorded before the early returns, so OnLocalize ignores a repeat of
			// the same language even when nothing was shown.
			m_language = Localization.CurrentLanguage;

			if(ExerciseManager.Instance == null)
				return;
			m_villageGroup =  ExerciseManager.Instance.CurrentVillageGroup;

			if(m_uiLabel == null)
				return;
			string label = ExerciseManager.Instance.CurrentVillageGroupData().m_title;
			// A null or empty title gives empty text without a lookup.
			string text = !string.IsNullOrEmpty(label) ? Localization.Localize(label) : string.Empty;
			// Cancels any alpha fade and forces full opacity, so the new text can't stay partly
			// transparent.
			iTween.StopByTag(gameObject, "colorto_alpha", false, true);
			m_uiLabel.color = new Color(m_uiLabel.color.r, m_uiLabel.color.g, m_uiLabel.color.b, 1f);

			// assure both the input-field and the text-field show the same label...
			if(m_uiInput != null && m_uiInput.label == m_uiLabel)
			{
				m_uiInput.defaultText = text;
			}
			else
			{
				m_uiLabel.text = text;
			}
		}
		#endregion
	}
}
