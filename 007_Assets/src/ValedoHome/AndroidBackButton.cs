using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/Singletons/AndroidBackButton")]
	public class AndroidBackButton : MonoBehaviour 
	{	
		//The list executed on a back press
		private GameObject m_ActionList;

		//The AndroidBackButton singleton instance
		static AndroidBackButton ms_instance;
		
		public static AndroidBackButton Instance { get { return ms_instance; } }

		private void Awake()
		{
			// No guard here, so the most recently awakened instance replaces any earlier one.
			ms_instance = this;
		}
				
		/// <summary>
		/// Back presses do nothing until SetActionList has supplied a non-null list.
		/// </summary>
		private void Update()
		{
			//On Android, the back button key is the same as escape key
			if (Input.GetKeyDown(KeyCode.Escape) && m_ActionList != null)
			{
				ActionListManager.Execute(m_ActionList,false,true);
			}
		}

 		public void SetActionList( GameObject actionList )
		{
			m_ActionList = actionList;
		}
	}
}
