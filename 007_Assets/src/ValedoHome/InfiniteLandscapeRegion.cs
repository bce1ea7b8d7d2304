/*
 * Holds a region scene's setup for the infinite landscape: the zone that starts the chunk sequence
 * and the one used at branch points, the sky dome, player effects, camera group, music names,
 * intro and outro animation names, finish line and pickup settings. Its Start reports it to the
 * InfiniteLandscapeManager instance through RegionLoaded; this is how the manager learns that the
 * additively loaded region scene is ready. If no manager exists, nothing is reported.
 */
using UnityEngine;


namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/Gameplay/MainGame/InfiniteLandscape/InfiniteLandscapeRegion")]
	public class InfiniteLandscapeRegion : MonoBehaviour
	{
		public PickupManager.PickupInfo m_highBarrierInfo;
		public PickupManager.PickupInfo m_lowBarrierInfo;
		public PickupManager.PickupInfo m_leftBarrierInfo;
		public PickupManager.PickupInfo m_rightBarrierInfo;
		
		public Transform m_parentLeftRight;
		public Transform m_parentUpDown;
		public Transform m_parentLoop;
		
		[SerializeField]
		private InfiniteLandscapeZone m_firstZone;
		/// <summary>
		/// May be left empty, in which case the manager branches through ZoneManager instead of
		/// switching zones.
		/// </summary>
		[SerializeField]
		private InfiniteLandscapeZone m_branchZone;
		[SerializeField]
		private SkyDome m_skyDome;
		[SerializeField]
		private PlayerEffects m_playerEffects;
		[SerializeField]
		private ExerciseCameraGroup m_regionCameraGroup;
		
		/// <summary>
		/// The manager's PlayStartMusic and GameComplete_Internal pass these names to the
		/// MusicManager.
		/// </summary>
		[SerializeField]
		private string m_startMusic = string.Empty;
		[SerializeField]
		private string m_endMusic = string.Empty;

		/// <summary>
		/// These defaults are returned when a region sets no animation names of its own.
		/// </summary>
		[SerializeField]
		private string m_introAnimName = "intro_generic";
		[SerializeField]
		private string m_outroAnimName = "outro_generic";
		
		[SerializeField]
		private Transform m_finishLineObject;
		
		/// <summary>
		/// GetPickupInfo indexes this array by diff, so diff must lie within its six entries.
		/// </summary>
		[SerializeField]
		[FixedSizeArray(6)]
		private PickupManager.PickupInfo[] m_pickupInfo = new PickupManager.PickupInfo[6];
		[SerializeField]
		[FixedSizeArray(6)]
		private PickupManager.PickupInfo[] m_twistPickupInfo = new PickupManager.PickupInfo[6];
		[SerializeField]
		[FixedSizeArray(6)]
		private PickupManager.PickupInfo[] m_twistFuelHoopInfo = new PickupManager.PickupInfo[6];
		[SerializeField]
		private PickupManager.PickupInfo m_powerupPickupInfo = new PickupManager.PickupInfo();
		[SerializeField]
		private PickupManager.PickupInfo m_obstacleInfo = new PickupManager.PickupInfo();
		public PickupManager.PickupInfo m_magneticObstacleInfo = new PickupManager.PickupInfo();
		
		public InfiniteLandscapeZone FirstZone
		{
			get
			{
				return m_firstZone;
			}
		}
		
		public InfiniteLandscapeZone BranchZone
		{
			get
			{
				return m_branchZone;
			}
		}
		
		public SkyDome SkyDome
		{
			get
			{
				return m_skyDome;
			}
		}
		
		public PlayerEffects PlayerEffects
		{
			get
			{
				return m_playerEffects;
			}
		}
		
		public string StartMusic
		{
			get
			{
				return m_startMusic;
			}
		}
		
		public string EndMusic
		{
			get
			{
				return m_endMusic;
			}
		}
		
		public ExerciseCameraGroup RegionCameraGroup
		{
			get
			{
				return m_regionCameraGroup;
			}
		}
		
		public string IntroAnimName
		{
			get
			{
				return m_introAnimName;
			}
		}
			
		public string OutroAnimName
		{
			get
			{
				return m_outroAnimName;
			}
		}
			
		/// <summary>
		/// diff is used directly as an index, so values outside 0 to 5 throw.
		/// </summary>
		public PickupManager.PickupInfo GetPickupInfo(int diff)
		{
			return m_pickupInfo[diff];
		}
		
		public PickupManager.PickupInfo GetTwistPickupInfo(int diff)
		{
			return m_twistPickupInfo[diff];
		}
		
		public PickupManager.PickupInfo GetTwistFuelHoopInfo(int diff)
		{
			return m_twistFuelHoopInfo[diff];
		}
		
		/// <summary>
		/// Falls back to the second ordinary pickup entry when no powerup entry is set.
		/// </summary>
		public PickupManager.PickupInfo GetPowerupPickupInfo()
		{
			if (m_powerupPickupInfo != null)
            {
                return m_powerupPickupInfo;
            }
            return m_pickupInfo[1];
		}
		
		public PickupManager.PickupInfo GetObstacleInfo(int diff)
		{
			return m_obstacleInfo;
		}
		
		public Transform GetFinishLineObject()
		{
			return m_finishLineObject;
		}
		
		// Use this for initialization
		// automatically broadcast to the InfiniteLandscapeManager that the region is ready.
		protected void Start()
		{
			// Without a manager instance, the region is never registered.
			if (InfiniteLandscapeManager.Instance != null)
			{
				InfiniteLandscapeManager.Instance.RegionLoaded(this);
			}
		}
	}
}
