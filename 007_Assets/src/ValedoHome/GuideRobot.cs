/*
 * Moves a guide object ahead of the player along the player's path each frame. As the guide passes
 * scheduled fractions of that path, it asks the gameplay manager to spawn fuel hoops and pickups.
 * Start caches the manager, the player and the current exercise mode and group data, and Update
 * then picks one of two movement modes by game type. Jumping mode puts the guide a fixed fraction
 * ahead with a sine sway; the other mode looks a distance ahead along the ideal line, smooths the
 * offset and caps each step by the player's speed. LateUpdate separately scales the player's
 * branch markers.
 */
using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/Gameplay/MainGame/GuideRobot")]
	public class GuideRobot : MonoBehaviour
	{
		[SerializeField] private TrailEffect m_trailEffect = null;
		[SerializeField] private Transform m_motionBone = null;
		[SerializeField] private GameObject m_renderObject = null;
		
		/// <summary>
		/// Public so other code can set it; once true, the guide snaps to the motion bone until it
		/// has a good position, and in non-jumping mode the wobble, spin and tilt rotation runs.
		/// </summary>
		[HideInInspector] public bool m_introCutsceneFinished = false;

		/// <summary>
		/// Passed to Player.SetBranchMarkersScale; LateUpdate sets it to 0 off branches and grows
		/// it toward 1 on branches.
		/// </summary>
		public float m_branchMarkerScale = 1f;
		/// <summary>
		/// Length of one wobble cycle; at 0 the wobble timer stops advancing.
		/// </summary>
		public float m_renderObjectWobbleSeconds = 4f;
		public float m_renderObjectWobbleAngle = 20f;
		/// <summary>
		/// A spin starts every m_spinWait + m_spinLength seconds (11.5 with these defaults), and
		/// m_spinLength sets its top rate of 360/m_spinLength degrees per second.
		/// </summary>
		public float m_spinWait = 10f;
		public float m_spinLength = 1.5f;
		/// <summary>
		/// In jumping mode this is divided by 200 to give a path fraction (100 gives 0.5);
		/// otherwise it is the look-ahead distance passed to GetDistOffsetAlongIdeal.
		/// </summary>
		public float m_distAhead = 100f;
		/// <summary>
		/// Caps the smoothed per-frame step at player speed times this times deltaTime.
		/// </summary>
		public float m_playersSpeedMult = 1.8f;
		public float m_offSplineDistMulti = 0.33f;
		
		private float m_timeSpinCountDown = 10f; // first spin a little quicker like
		private float m_timeSpinAngle = 0f;
		/// <summary>
		/// Stays true until the path changes away from a non-null previous path; while true, spawns
		/// before the player's block times are suppressed.
		/// </summary>
		private bool m_isFirstPath = true;
		/// <summary>
		/// Cleared in OnEnable; until set, the guide is placed directly or snapped to the motion
		/// bone instead of being smoothed.
		/// </summary>
		private bool m_hadGoodPos = false;
		/// <summary>
		/// Runs from 0 to 1 over one wobble cycle, then wraps.
		/// </summary>
		private float m_renderObjectWobbleTimer = 0;
		/// <summary>
		/// Indices into the gameplay manager's hoop and pickup timetables, reset on every path
		/// change.
		/// </summary>
		private int m_nextFuelHoopIndex = 0;
		private int m_nextPickupIndex = 0;
		Player m_player = null;
		GameplayManager m_gameplayManager = null;
		
		public Path m_path = null;
		public float m_pathFraction = 0f;
		
		private float m_currentAngleFacingX = 0f;
		private float m_currentAngleFacingY = 0f;
		/// <summary>
		/// Grows only during the outro and lengthens the look-ahead by this time multiplied by
		/// player speed.
		/// </summary>
		private float m_timePlayingInOutro = 0f;
		private float m_trailEffectIntensity = 0f;

		/// <summary>
		/// Previous 2D offset, blended at 25% new and 75% old each frame.
		/// </summary>
		Vector2 m_lastOffset = new Vector2(0f, 0f);
		/// <summary>
		/// Z of the last hoop spawned in non-jumping mode; a new hoop spawns only at a greater z.
		/// </summary>
		float lastHoopPosition = 0f;
		ExerciseManager.ExerciseModeTableEntry m_exerciseModeData;
		ExerciseManager.ExerciseGroupTableEntry m_exerciseGroupData;
	
		// Use this for initialization
		protected virtual void Start()
		{
			m_gameplayManager = GameplayManager.Instance;
			m_player = Player.Instance;
			
			m_exerciseModeData = ExerciseManager.Instance.CurrentExerciseModeData();
			m_exerciseGroupData = ExerciseManager.Instance.CurrentExerciseGroupData();
			
			if (m_player != null)
				transform.position = m_player.transform.position;
			
			// The guide starts hidden, so other code must call SetVisible(true).
			SetVisible(false);
			
			if (m_trailEffect != null)
			{
				// The trail is used only when the exercise has no fuel hoops, and its intensity
				// starts at 0 so Update fades it in.
				m_trailEffect.gameObject.SetActive(!m_exerciseModeData.m_useFuelHoops);
				m_trailEffect.SetEffectIntensity(m_trailEffectIntensity);
			}
		}
		
		protected virtual void OnEnable()
		{
			// Re-enabling forces the guide to find its position again, which also clears the
			// trail.
			m_hadGoodPos = false;
		}
		protected virtual void OnDisable()
		{
		}
		
		/// <summary>
		/// Does nothing when there is no render object or it is already in the requested state.
		/// </summary>
		public void SetVisible(bool show)
		{
			if (m_renderObject == null)
				return;

			if (m_renderObject.activeSelf == show)
				return;

			m_renderObject.SetActive (show);
		}

		protected virtual void LateUpdate()
		{
			if (Global.IsPaused())
				return;

			// set up marker scaling
			Path playersLastPath = Player.Instance.m_animatedSnitch.m_path;

			if (playersLastPath != null)
			{
				// Two or more next paths mean the player's path ends in a branch.
				if (playersLastPath.m_nextPath.Length >= 2)
				{
					// ONLY FOR branches
					if (m_branchMarkerScale < 1)
					{
						// Scaling starts only once the player's animated path fraction is past 1.
						if (Player.Instance.m_animatedSnitch.m_pathFraction > 1)
						{
							// scale in
							m_branchMarkerScale = Mathf.Clamp01(m_branchMarkerScale + (Time.deltaTime * 2));
							Player.Instance.SetBranchMarkersScale(m_branchMarkerScale);
						}
					}
				}
				else
				{
					// Off a branch the scale drops to 0, and the player is told only once.
					if (m_branchMarkerScale != 0)
					{
						m_branchMarkerScale = 0;
						Player.Instance.SetBranchMarkersScale(0);
					}
				}
			}
		}

		// Update is called once per frame
		protected virtual void Update()
		{
			float deltaTime = Time.deltaTime;
			
			if (m_player != null && m_player.IsOutroCutscene)
				m_timePlayingInOutro += deltaTime;
			else
			{
				m_timePlayingInOutro = 0f;
			}
			
			
			if (m_trailEffect != null)
			{
				if (!m_exerciseModeData.m_useFuelHoops)
				{
					float targetIntensity = (m_player != null && m_player.IsInCutscene ? 0 : 1);
					// Lerp with t = deltaTime/0.5 eases toward the target; at 60 fps each frame
					// closes about 3% of the gap.
					m_trailEffectIntensity = Mathf.Lerp(m_trailEffectIntensity, targetIntensity, deltaTime/0.5f);
					m_trailEffect.SetEffectIntensity(m_trailEffectIntensity);
					var camToUse = (m_player == null) ? null : m_player.m_cameraGroup.GetActiveCamera();
					m_trailEffect.SetCameraOverride(camToUse);
				}
				
				if (m_gameplayManager != null)
				{
					// The width is the path width scaled by the player's line width multiplier.
					m_trailEffect.m_width = m_gameplayManager.GetPathWidth();
				}
				
				if (m_player != null)
				{
					m_trailEffect.m_width *= m_player.GetLineWidthMult();			
				}
				
				if (m_player != null)
				{
					// The trail emits only while the player is moving.
					m_trailEffect.EnableEffect(m_player.m_speed != 0);
				}
			}
		
			if (m_player != null && m_player.m_path != null)
			{
				if (m_exerciseModeData.m_gameType == ExerciseManager.GameType.Jumping)
				{
					var oldPath = m_path;
					m_path = m_player.m_path;
					var currentFraction = m_player.m_path.GetClosestPoint(m_player.transform.position);
					// The guide sits a fixed fraction ahead of the player's closest point, for
					// example 0.5 ahead with m_distAhead at 100.
					m_pathFraction = currentFraction + (m_distAhead/200);
					
					// Sways ±20 sideways over one sine cycle per unit of fraction, at a fixed
					// height of 10.
					Vector2 guideOffset = new Vector2(Mathf.Sin(m_pathFraction * Mathf.PI * 2) * 20, 10);
					
					Vector3 pos = m_path.GetPoint(m_pathFraction, guideOffset);
					
					if (m_hadGoodPos)
					{
						transform.position = pos;
					}
					else if (m_introCutsceneFinished && m_renderObject != null)
					{
						transform.position = (m_motionBone != null ? m_motionBone.position : m_renderObject.transform.position);
						m_renderObject.transform.localPosition = Vector3.zero;
					}
					else
					{
						transform.position = pos;
					}
					
					// The trail is cleared on the first frame with a position, before m_hadGoodPos
					// is set.
					if (!m_hadGoodPos)
					{
						if (m_trailEffect != null)
						{
							m_trailEffect.RemoveTrail();
						}
					}
					
					m_hadGoodPos = true;
					
					
					// allow us to have access to the next points
					if (m_path != oldPath)
					{ // changed paths
						m_nextFuelHoopIndex = 0;
						m_nextPickupIndex = 0; 
						
						if (oldPath != null) // exclude the first path, we do not allow any gameplay through it
						{
							m_isFirstPath = false;
						}
						else
						{
							m_nextFuelHoopIndex = 0;
						}
					}
					
					// At most one hoop spawns per frame, using the same sine offset as the guide
					// so it lies on the guide's track, and a pickup spawns at the same spot.
					if (m_path != null && m_exerciseModeData.m_useFuelHoops)
					{
							float nextFuelHoolTime = m_gameplayManager.GetJumpFuelHoopTime(m_nextFuelHoopIndex);
							
							if (m_pathFraction >= nextFuelHoolTime)
							{
								Vector2 pathOffset = new Vector2(Mathf.Sin(nextFuelHoolTime * Mathf.PI * 2) * 20, 10);
								Vector3 nextLocation = m_path.GetPoint(nextFuelHoolTime, pathOffset);
								Vector3 forward = m_path.GetForward(nextFuelHoolTime);
								
								m_nextFuelHoopIndex ++;
								
								m_gameplayManager.SpawnFuelHoop(m_path, nextLocation, 0 , forward);
								m_gameplayManager.SpawnPickup(m_path, nextLocation, forward);
							}
					}
					
				}
				else
				{
					var oldPath = m_path;
					var currentFraction = m_player.m_path.GetClosestPoint(m_player.transform.position);
					// Only the outro counts here; the next call writes m_path and m_pathFraction
					// through its out parameters and returns whether a point ahead was found.
					var playerIsinCutscene = (m_player != null) && m_player.IsOutroCutscene;
					// the use or the time ensures that the cutcene plays out (it thinks its stationary otherwise, could just use m_speed!=0)
					var pointAhead = m_player.m_path.GetDistOffsetAlongIdeal (currentFraction, m_distAhead + m_timePlayingInOutro * m_player.m_speed, m_offSplineDistMulti, playerIsinCutscene, out m_path, out m_pathFraction);

					// there are things to do when we select a new path from the selection
					if (m_path != oldPath)
					{ // changed paths
						m_nextFuelHoopIndex = 0;
						m_nextPickupIndex = 0; 
						
						if (oldPath != null) // exclude the first path, we do not allow any gameplay through it
						{
							m_isFirstPath = false;
						}
						else
						{
							m_nextFuelHoopIndex = 3; // giving free space on first path
						}
					}
					
					// there may be no path found
					if (m_path != null)
					{
						// Spawning runs on gameplay paths, on the first path, or when the player's
						// last path has section index -1.
						if (m_path.HasGameplayPath() || m_isFirstPath || (m_player.m_lastPath != null && m_player.m_lastPath.m_sectionIndex == -1))
						{
							int fuelSkipValue = 1;
							
							// This covers only the section -1 case: hoop indices start at least at
							// 3, pickups at least at 2, and every other hoop is skipped (3, 5, 7
							// and so on).
							if (!m_path.HasGameplayPath() && !m_isFirstPath && m_player.m_lastPath != null && m_player.m_lastPath.m_sectionIndex == -1)
							{
								m_nextFuelHoopIndex = Mathf.Max(3, m_nextFuelHoopIndex);
								m_nextPickupIndex = Mathf.Max(2, m_nextPickupIndex);
								fuelSkipValue = 2;
							}
							
							if (m_exerciseModeData.m_useFuelHoops)
							{
								// At most one hoop per frame; a large jump in fraction spreads the
								// catch-up over several frames.
								float nextFuelHoolTime = m_gameplayManager.GetFuelHoopTime(m_nextFuelHoopIndex);
							
								if (m_pathFraction >= nextFuelHoolTime)
								{
									float lateralAngle = 0;
									Vector3 nextLocation;
									if (m_exerciseGroupData.m_holeInTheWall)
									{
										var middleOfPath = m_path.Get2DPoint(nextFuelHoolTime);
										// The lateral offset maps to a roll angle, so an x of half
										// m_pathXsize gives 30 degrees; x is then zeroed so the
										// hoop sits at the path centre at that height.
										lateralAngle = middleOfPath.x / m_gameplayManager.m_pathXsize;
										lateralAngle *= 60;
										
										middleOfPath.x = 0;

										nextLocation = m_path.GetPoint(nextFuelHoolTime, middleOfPath);
									}
									else
									{
										nextLocation = m_path.GetIdealPoint(nextFuelHoolTime);
									}
									
									Vector3 forward = m_path.GetForward(nextFuelHoolTime);

									// The index advances even when the spawn below is blocked, so
									// skipped hoops are not retried.
									m_nextFuelHoopIndex += fuelSkipValue;
									// dont want main path drops on first path
									if (!m_isFirstPath || nextFuelHoolTime > m_player.m_blockFirstFuelHoolTill)
									{
										if (nextLocation.z > lastHoopPosition)
										{
											m_gameplayManager.SpawnFuelHoop(m_path, nextLocation, lateralAngle , forward);

											lastHoopPosition = nextLocation.z;

											// In gem mode, pickups come with hoops, which is why
											// the separate pickup spawn below is skipped in that
											// case.
											if (m_exerciseGroupData.m_holeInTheWallGems)
												m_gameplayManager.SpawnPickup(m_path, nextLocation, lateralAngle, forward);
										}
									}
								}
							}
							
							float nextPickupTime = m_gameplayManager.GetPickupTime(m_nextPickupIndex);
							
							if (m_pathFraction >= nextPickupTime)
							{
								Vector3 nextLocation = m_path.GetIdealPoint(nextPickupTime);;
								Vector3 forward = m_path.GetForward(nextPickupTime);			
								if (m_exerciseGroupData.m_holeInTheWall)
								{
									Vector2 pos = m_path.Get2DPoint(nextPickupTime);
									pos.x = 0;
									nextLocation = m_path.GetPoint(nextPickupTime, pos);
								}
								
								m_nextPickupIndex ++;
								
								// Separate pickups spawn unless the group is both hole-in-the-wall
								// and gem mode.
								if (!m_exerciseGroupData.m_holeInTheWall || !m_exerciseGroupData.m_holeInTheWallGems)
								{
									// dont want main path drops on first path
									if (!m_isFirstPath || nextPickupTime > m_player.m_blockFirstPickupTill)
									{
										m_gameplayManager.SpawnPickup(m_path, nextLocation, forward);
									}
								}
							}
						}
					}
					
					Vector3 newPos;
					
					if (m_exerciseGroupData.m_holeInTheWall)
					{
						// view forward
						Vector2 pos = m_path.Get2DPoint(m_pathFraction);
						pos.x = 0;
						// Exponential smoothing: with the last x at 0 and a target of 8, x goes 2,
						// then 3.5, and so on.
						pos = pos * 0.25f + m_lastOffset * 0.75f;
						newPos =  m_path.GetPoint(m_pathFraction, pos);
						m_lastOffset = pos;
					}
					else
					{
						Vector2 pos = m_path.Get2DPoint(m_pathFraction);
						pos = pos * 0.25f + m_lastOffset * 0.75f;
						newPos = m_path.GetPoint(m_pathFraction, pos);
						m_lastOffset = pos;
					}
					if (m_hadGoodPos)
					{
						// The trail faces the raw step direction, taken before the length cap.
						Vector3 newUnsmoothPos = newPos - transform.position;
						
						if (m_trailEffect)
						{
							m_trailEffect.forward = newUnsmoothPos.normalized;
						}
						float maxMoveLength = m_player.m_speed * m_playersSpeedMult;
						float timeLimitedMaxMoveLength = maxMoveLength * deltaTime;
						
						// The step is capped, for example speed 10, multiplier 1.8 and deltaTime
						// 0.02 give at most 0.36 units.
						if (newUnsmoothPos.sqrMagnitude > timeLimitedMaxMoveLength * timeLimitedMaxMoveLength)
						{
							newUnsmoothPos = newUnsmoothPos.normalized * timeLimitedMaxMoveLength;
						}

						transform.position = transform.position + newUnsmoothPos;
					}
					else if (m_introCutsceneFinished && m_renderObject != null)
					{
						transform.position = (m_motionBone != null ? m_motionBone.position : m_renderObject.transform.position);
						m_renderObject.transform.localPosition = Vector3.zero;
						
						// trackdown, the stage one where we track the player
						if (pointAhead && !m_hadGoodPos)
						{
							// Before intro completion the guide follows the motion bone; it
							// switches to path following once a point ahead exists.
							m_hadGoodPos = true;
							m_trailEffect.RemoveTrail();
						}
					}
					else
					{
						transform.position = newPos;
						
						// The guide is placed directly until a point ahead is found.
						if (pointAhead)
						{
							m_hadGoodPos = true;
							
						}
					}
				
					if (m_introCutsceneFinished)
					{
						if (m_renderObject != null)
						{
							if (m_renderObjectWobbleSeconds != 0)
							{
								// The timer wraps by subtracting 1, so the cycle stays continuous,
								// with a 4 second period by default.
								m_renderObjectWobbleTimer += (deltaTime/m_renderObjectWobbleSeconds);
								if (m_renderObjectWobbleTimer > 1)
									--m_renderObjectWobbleTimer;
							}
							
							// The wobble adds up to ±m_renderObjectWobbleAngle degrees of roll.
							float toAddAngle = Mathf.Sin(m_renderObjectWobbleTimer * Mathf.PI * 2) * m_renderObjectWobbleAngle;
							
							m_timeSpinCountDown -= deltaTime;
							if (m_timeSpinCountDown < 0)
							{
					            // Starts a full 360 degree spin and resets the countdown to the
					            // wait plus the spin length.
					            m_timeSpinAngle = 360f;
								
								m_timeSpinCountDown = m_spinWait + m_spinLength;
							}
							
							// The spin falls at 360/m_spinLength degrees per second (240 by
							// default) until the remaining angle drops below half that rate (120),
							// then eases out at 2×angle per second.
							m_timeSpinAngle -= Mathf.Min (deltaTime * (360/m_spinLength), deltaTime * m_timeSpinAngle * 2);
							
							if (m_timeSpinAngle < 0)
							{
								m_timeSpinAngle = 0;
							}

							toAddAngle += m_timeSpinAngle;

							Vector3 forward = m_path.GetForward(m_pathFraction);
							Vector3 lookupvec = ValedoUnityExtensions.GetRotatedAroundAxis(Vector3.up, 0f, forward);
							// The base rotation faces along the path; wobble and tilt are
							// multiplied on afterwards.
							m_renderObject.transform.rotation = Quaternion.LookRotation(forward, lookupvec);

							var theRight = m_renderObject.transform.right;
							var theUp = m_renderObject.transform.up;
							var theMiddleOfTF = transform.position - m_path.GetPoint(m_pathFraction);
							// The guide's offset from the path centre, projected onto the render
							// object's right and up axes.
							var theRightAmount = Vector3.Dot(theMiddleOfTF, theRight);
							var theUpAmount = Vector3.Dot(theMiddleOfTF, theUp);

							Path distOffsetCheckPath; float distOffsetCheckPathFraction;
							m_path.GetDistOffsetAlongIdeal (m_pathFraction, (m_distAhead*0.1f) + m_timePlayingInOutro * m_player.m_speed, m_offSplineDistMulti, playerIsinCutscene, out distOffsetCheckPath, out distOffsetCheckPathFraction);
							// Offset of the ideal line from the centre a tenth of the look-ahead
							// further on; subtracting it makes the tilt follow the guide's
							// deviation from the upcoming ideal line.
							Vector3 tailOffset = distOffsetCheckPath.GetIdealPoint(distOffsetCheckPathFraction) - distOffsetCheckPath.GetPoint(distOffsetCheckPathFraction);
							var theRightAmount2 = Vector3.Dot(tailOffset, theRight);
							var theUpAmount2 = Vector3.Dot(tailOffset, theUp);

							// Lerp(new, old, 0.75) keeps 75% of the previous value.
							m_currentAngleFacingX = Mathf.Lerp(theRightAmount - theRightAmount2, m_currentAngleFacingX, 0.75f);
							m_currentAngleFacingY = Mathf.Lerp(theUpAmount - theUpAmount2, m_currentAngleFacingY, 0.75f);

							Quaternion wigleAdjust;
							
							// Hole-in-the-wall only rolls, and with the side camera it uses just
							// wobble and spin; other modes also pitch, with the offsets scaled by
							// 8 to give degrees.
							if (m_exerciseGroupData.m_holeInTheWall)
							{
								if (m_exerciseGroupData.m_cameraMode == ExerciseManager.CameraModeType.Side)
								{
									wigleAdjust = Quaternion.Euler(0, 0, toAddAngle);
								}
								else
								{
									wigleAdjust = Quaternion.Euler(0, 0, m_currentAngleFacingX * 8 + toAddAngle);
								}
							}
							else
							{
								wigleAdjust = Quaternion.Euler(m_currentAngleFacingY * 8, 0, m_currentAngleFacingX * 8 + toAddAngle);
							}
							
							m_renderObject.transform.rotation = m_renderObject.transform.rotation * wigleAdjust;
						}
					}
				}
			}
		}
	}
}
