using UnityEngine;

namespace ValedoHome
{
	/// <summary>
	/// Tooltip text that changes depending on what the current calibrate stage is
	/// </summary>
	[RequireComponent(typeof(UILocalize))]
	[AddComponentMenu("ValedoHome/UI/Global/Calibrate/CalibrateLabel")]
	public class CalibrateLabel : MonoBehaviour 
	{
	    /// <summary>
	    /// Stages 1 to 3 index entries 0 to 2 of the village group's m_calibrateText.
	    /// </summary>
	    [SerializeField][Range(1, 3)] private int m_calibrateStage = 1;
	    
	    private UILocalize m_localize;
	    private bool m_started;
	
		protected virtual void OnEnable()
	    {
			// On the first enable, OnEnable runs before Start has fetched m_localize. Start sets
			// the text that time instead.
			if(m_started)
	        	SetText();
	    }
	
	    protected virtual void Start()
	    {
			m_localize = GetComponent<UILocalize>();
	        m_started = true;
	        SetText();
	    }
		
		/// <summary>
		/// Sets label text to the relevant UIString
		/// </summary>
		private void SetText()
		{
			if(m_localize == null)
				return;
			
			var villageGroupData = ExerciseManager.Instance.CurrentVillageGroupData();
			
			//These map to 1-3 so just use m_calibrateStage -1
			m_localize.key = villageGroupData.m_calibrateText[m_calibrateStage - 1];
			m_localize.Localize();
		}
	}
}
