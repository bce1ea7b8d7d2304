/*
 * Spawns collectible pickups along paths, tests the player against them, and animates and removes
 * the ones that are collected. Live pickups are packed into slots 0 to m_noof-1 of a
 * fixed-capacity array. Removal moves the last live entry into the freed slot, so every loop that
 * removes by index steps back one to recheck that slot. All AddPickup overloads lead to the
 * seven-argument AddPickupWithParentOverride. PlayerPickupTest scores hits, triggers or removes
 * collected pickups, and fades the twist gems of the nearest pickup ahead. Update then flies
 * triggered pickups to the player or to the top of the screen, and pushes pickups the player has
 * passed away from the camera line.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ValedoHome {
	[AddComponentMenu("ValedoHome/Gameplay/MainGame/PickupManager")]
	public class PickupManager : MonoBehaviour
	{
		/// <summary>
		/// Inspector-set description of one kind of pickup. Instances are dictionary keys by
		/// reference, so each entry keeps its own spawn count.
		/// </summary>
		[System.Serializable]
		public class PickupInfo
		{
			/// <summary>
			/// Optional outer prefab; when null, the pickup prefab itself becomes the root object.
			/// </summary>
			public Transform	m_pickupParent;
			public Transform	m_pickup;
			public Material		m_material;
			public GameObject	m_effectOnDestroy;
			public bool			m_drawTwist;
			/// <summary>
			/// Instantiated twice on the pickup, at local x +3.5 and -3.5 and half scale, when
			/// m_drawTwist is set and a parent prefab exists.
			/// </summary>
			public Transform	m_pickupTwistMarkers;
			/// <summary>
			/// When true, a collected pickup flies to the player and plays its effects on arrival,
			/// instead of shrinking toward the top of the screen.
			/// </summary>
			public bool			m_toPlayerOnPickup;
			public bool			m_isPowerup;
			
			/// <summary>
			/// Base twist tolerance; CalculateTwistDifficultyRange multiplies it by
			/// m_maxPickupAnglePercent for the current difficulty.
			/// </summary>
			public float		m_twistAnglePickupRange = 360;
			/// <summary>
			/// Hit radius before it is multiplied by m_pickupScale for the current difficulty; for
			/// example 3 × 1.5 gives 4.5.
			/// </summary>
			public float		m_pickupRange = 3;
			public string		m_soundOnDestroy = "valedo_collect";
			public bool			m_facePath = true;
			public bool			m_usePlayerRotation = true;
		}

		/// <summary>
		/// Runtime record for one spawned pickup and its instantiated objects.
		/// </summary>
		private class Pickup
		{
			public GameObject			m_root;
			public GameObject			m_pickup;
			public PickupInfo			m_info;
			public BarrierCollisionType m_barrierCollisionType;
			public Path					m_path;
			public Transform			m_rootTransform;
			public Transform			m_pickupTransform;
			/// <summary>
			/// Per-renderer material instances for the first three renderers, whose alpha is
			/// animated; all three are null unless m_drawTwist is set.
			/// </summary>
			public Material				m_firstMaterial;
			public Material				m_secondMaterial;
			public Material				m_thirdMaterial;
			public Vector3				m_pickupPos;
			/// <summary>
			/// -1 while the pickup waits to be collected; once triggered, it holds the seconds
			/// elapsed, which Update compares against m_toScoreOnTime.
			/// </summary>
			public float				m_pickupTime;
			/// <summary>
			/// Twist passed at spawn, compared with Player.GetTwist in the twist checks.
			/// </summary>
			public float				m_twistAngle;
			/// <summary>
			/// Set by PlayerPickupMissedTest so that each pickup reports a miss at most once.
			/// </summary>
			public bool					m_missRegistered;
			/// <summary>
			/// Number of earlier spawns of the same PickupInfo, compared with the caller's expected
			/// pickup index.
			/// </summary>
			public int					m_spawnIndex;
		}

		/// <summary>
		/// Side of a barrier the player must be on in barrier mode. High rejects a rotated offset
		/// with y below 0, Low y above 0, Right x below 0 and Left x above 0.
		/// </summary>
		public enum BarrierCollisionType 
		{
			High,
			Low,
			Right,
			Left,
		}

		/// <summary>
		/// Read in Awake to size the array; once m_noof reaches it, adds return false.
		/// </summary>
		public int				m_maxPickups = 200;
		/// <summary>
		/// Five entries indexed by difficulty minus 1. Used as the spawn scale and as a multiplier
		/// on pickup range.
		/// </summary>
		[FixedSizeArray(5)]
		public float[]			m_pickupScale = new float[5];
		/// <summary>
		/// Per-difficulty floor that ClampTwistAccuracy applies to twist accuracy.
		/// </summary>
		[FixedSizeArray(5)]
		public float[]			m_minPickupAnglePercent = new float[5];
		/// <summary>
		/// Per-difficulty multiplier on twist range, and the accuracy at or above which a twist hit
		/// counts as 1.
		/// </summary>
		[FixedSizeArray(5)]
		public float[]			m_maxPickupAnglePercent = new float[5];
		/// <summary>
		/// Seconds a triggered pickup animates before Update removes it.
		/// </summary>
		public float			m_toScoreOnTime = 2;
		public bool				m_useBarrierShapeCollision;
		/// <summary>
		/// When true, collected pickups that do not fly to the player are animated by Update
		/// instead of being destroyed at once.
		/// </summary>
		public bool				m_toScoreOnPickup;

		/// <summary>
		/// Tutorial popup that is moved onto the first spawned pickup.
		/// </summary>
		[SerializeField]
		private InGameTutorialPopupTrigger	m_firstPickupPopupTrigger;

		/// <summary>
		/// Replaced with a full-capacity array in Awake; entries at m_noof and above are null.
		/// </summary>
		private Pickup[]		m_pickups = new Pickup[0];
		private bool			m_first = true;
		private int				m_noof;
		/// <summary>
		/// ClearAllPaths and ClearPath do not reset these counts, so spawn indices keep rising
		/// across paths.
		/// </summary>
		private Dictionary<PickupInfo, int>		m_pickupSpawnCounts = new Dictionary<PickupInfo, int>();	//doubles as a handy list of pickups to be smashing. 

		/// <summary>
		/// Allocates every slot up front and starts with no live pickups.
		/// </summary>
		protected virtual void Awake()
		{
			m_noof = 0;
			m_pickups = new Pickup[m_maxPickups];
		}

		/// <summary>
		/// No barrier type is given; the call goes through the overload that logs an error when
		/// barrier collision is enabled.
		/// </summary>
		public bool AddPickup(Path path, Vector3 pos, float twist, Vector3 pathForward, PickupInfo pickupInfo)
		{
			return AddPickupWithParentOverride(path, pos, twist, pathForward, pickupInfo, null);
		}
		
		public bool AddPickup(Path path, Vector3 pos, float twist, Vector3 pathForward, PickupInfo pickupInfo, BarrierCollisionType barrierType)
		{
			return AddPickupWithParentOverride(path, pos, twist, pathForward, pickupInfo, barrierType, null);
		}

		/// <summary>
		/// Spawns at startPos with twist 0. Because adds always append, the new entry sits at
		/// m_noof-1, and its MoveToPoint component, if any, gets pos as its target.
		/// </summary>
		public bool AddPickup(Path path, Vector3 pos, Vector3 startPos, Vector3 pathForward, PickupInfo pickupInfo)
		{
			if(!AddPickup(path, startPos, 0, pathForward, pickupInfo))
				return false;

			MoveToPoint move_to_point = m_pickups[m_noof-1].m_root.GetComponent<MoveToPoint>();
			if(move_to_point != null)
				move_to_point.m_targetPos = pos;

			return true;	
		}

		/// <summary>
		/// Defaults the barrier type to High after logging the barrier-mode error.
		/// </summary>
		public bool AddPickupWithParentOverride(Path path, Vector3 pos, float twist, Vector3 pathForward, PickupInfo pickupInfo, Transform overrideParent)
		{
			if(m_useBarrierShapeCollision)
				DebugHelpers.LogErrorContext("AddPickup called on barrier type pickup without barrier info", this);

			return AddPickupWithParentOverride(path, pos, twist, pathForward, pickupInfo, BarrierCollisionType.High, overrideParent);
		}

		/// <summary>
		/// Returns false when full, when the info has no pickup prefab, or when the next slot is
		/// still occupied. Otherwise it instantiates, configures and appends the pickup.
		/// </summary>
		public bool AddPickupWithParentOverride(Path path, Vector3 pos, float twist, Vector3 pathForward, PickupInfo pickupInfo, BarrierCollisionType barrierType, Transform overrideParent)
		{
			if(m_noof == m_maxPickups)
				return false;

			if(pickupInfo.m_pickup == null)
				return false;

			if(m_pickups[m_noof] != null)
				return false;
				
			// With m_drawTwist set, the up vector is rotated by twist around the path direction,
			// so the pickup appears rolled by that twist.
			Vector3 twistUp = Vector3.up;
			if(pickupInfo.m_drawTwist)
				twistUp = twistUp.GetRotatedAroundAxis(twist, pathForward);

			Quaternion rotation = pickupInfo.m_facePath ? Quaternion.LookRotation(pathForward, twistUp) : Quaternion.identity;		
			// Exercise modes flagged for a 90-degree offset add an extra rotation of 90 degrees
			// around x.
			if(pickupInfo.m_usePlayerRotation && ExerciseManager.Instance.CurrentExerciseModeData().m_90DegOffsetToPlayer)
			{
				Quaternion rot2 = Quaternion.Euler(90, 0, 0);
				rotation *= rot2; 
			}

			m_pickups[m_noof] = new Pickup();
			// Counts earlier spawns of this info; for example, the third spawn gets index 2. The
			// counter is stored only after a successful add.
			int spawn_index = m_pickupSpawnCounts.ContainsKey(pickupInfo) ? m_pickupSpawnCounts[pickupInfo] : 0;
			m_pickups[m_noof].m_spawnIndex = spawn_index;
			
			// An explicit override parent takes precedence over the info's parent prefab.
			Transform pickup_parent = overrideParent;
			if(overrideParent == null)
				pickup_parent = pickupInfo.m_pickupParent;

			if(pickup_parent != null)
			{
 				// The root is placed at pos and parented under this manager, so pickups move with
 				// it.
 				m_pickups[m_noof].m_root = ((Transform)Instantiate(pickup_parent, pos, rotation)).gameObject;
				m_pickups[m_noof].m_rootTransform = m_pickups[m_noof].m_root.transform;
				m_pickups[m_noof].m_rootTransform.parent = transform;

				// The pickup is created at the origin, then attached to a PickupAttachPoint (found
				// even when inactive) or to the root, and its local position is zeroed onto that
				// point.
				Transform pickup = (Transform)Instantiate(pickupInfo.m_pickup, Vector3.zero, rotation);

				Transform attach = m_pickups[m_noof].m_rootTransform;
				PickupAttachPoint attachPoint = attach.GetComponentInChildren<PickupAttachPoint>(true);
				if(attachPoint != null)
					attach = attachPoint.transform;
				
				pickup.parent = attach;
				pickup.transform.localPosition = Vector3.zero;
				
				m_pickups[m_noof].m_pickup = pickup.gameObject;
				m_pickups[m_noof].m_pickupTransform = m_pickups[m_noof].m_pickup.transform;
				
				if(pickupInfo.m_drawTwist && pickupInfo.m_pickupTwistMarkers != null)
				{
					Vector3 scale2 = new Vector3(0.5f, 0.5f, 0.5f);
					
					Transform markers = null;
					markers = (Transform)Instantiate(pickupInfo.m_pickupTwistMarkers, Vector3.zero, rotation);
					markers.parent = pickup;
					markers.transform.localPosition = Vector3.right*3.5f;
					markers.localScale = scale2;

					Transform markers_new = null;
					markers_new = (Transform)Instantiate(pickupInfo.m_pickupTwistMarkers, Vector3.zero, rotation);
					markers_new.parent = pickup;
					markers_new.transform.localPosition = Vector3.right*-3.5f;
					markers_new.localScale = scale2;

				}
			}
			else
			{
  				// Without a parent prefab, the root and the pickup are the same object.
  				m_pickups[m_noof].m_root = ((Transform)Instantiate(pickupInfo.m_pickup, pos, rotation)).gameObject;
				m_pickups[m_noof].m_rootTransform = m_pickups[m_noof].m_root.transform;
				m_pickups[m_noof].m_rootTransform.parent = transform;
				m_pickups[m_noof].m_pickup = m_pickups[m_noof].m_root;
				m_pickups[m_noof].m_pickupTransform = m_pickups[m_noof].m_pickup.transform;
			}

			m_pickups[m_noof].m_twistAngle = twist;
			m_pickups[m_noof].m_info = pickupInfo;
			m_pickups[m_noof].m_path = path;
			m_pickups[m_noof].m_barrierCollisionType = barrierType;
			m_pickups[m_noof].m_pickupTime = -1;
			m_pickups[m_noof].m_missRegistered = false;
			
			// The profile stores difficulty from 1, so subtracting 1 indexes the five-entry
			// arrays; values outside 1 to 5 would go out of range.
			int difficultyIndex = SaveGameManager.Instance.ActiveSaveProfile.m_exercises.GetExerciseDifficulty(ExerciseManager.Instance.CurrentExerciseMode) - 1;
			
			// Only the pickup transform is scaled, so an outer root from a parent prefab keeps its
			// own scale.
			float scale = m_pickupScale[difficultyIndex];
			m_pickups[m_noof].m_pickupTransform.localScale = new Vector3(scale, scale, scale);
			Renderer[] renderers = m_pickups[m_noof].m_pickup.GetComponentsInChildren<Renderer>(true);
			if(pickupInfo.m_material != null)
			{
				foreach(Renderer r in renderers)
					r.sharedMaterial = pickupInfo.m_material;
			}
			
			
			//because it can affect the texture when sharing a material, there isn't any point in caching them for performance reasons 
			if(m_pickups[m_noof].m_info.m_drawTwist)
			{
				// Accessing .material gives each pickup its own instances, so its alpha fade does
				// not change other pickups. The first three renderers are taken in
				// GetComponentsInChildren order.
				m_pickups[m_noof].m_firstMaterial = renderers.Length > 0 ? renderers[0].material : null;
				m_pickups[m_noof].m_secondMaterial = renderers.Length > 1 ? renderers[1].material : null;
				m_pickups[m_noof].m_thirdMaterial = renderers.Length > 2 ? renderers[2].material : null;
				
				// Alpha starts at 0, which hides the gems until PlayerPickupTest fades in those of
				// the nearest pickup ahead.
				if(m_pickups[m_noof].m_firstMaterial != null && m_pickups[m_noof].m_firstMaterial.HasProperty("_Color"))
				{
					Color colour = m_pickups[m_noof].m_firstMaterial.color;
					colour.a = 0;
					m_pickups[m_noof].m_firstMaterial.color = colour;
				}	
				if(m_pickups[m_noof].m_secondMaterial != null && m_pickups[m_noof].m_secondMaterial.HasProperty("_Color"))
				{
					Color colour = m_pickups[m_noof].m_secondMaterial.color;
					colour.a = 0;
					m_pickups[m_noof].m_secondMaterial.color = colour;
				}
				if(m_pickups[m_noof].m_thirdMaterial != null && m_pickups[m_noof].m_thirdMaterial.HasProperty("_Color"))
				{
					Color colour = m_pickups[m_noof].m_thirdMaterial.color;
					colour.a = 0;
					m_pickups[m_noof].m_thirdMaterial.color = colour;
				}
			}
			else
			{
				m_pickups[m_noof].m_firstMaterial = null;
				m_pickups[m_noof].m_secondMaterial = null;
				m_pickups[m_noof].m_thirdMaterial = null;
			}
			
			// Only the first successful spawn moves the tutorial popup onto its root and activates
			// it.
			if(m_first)
			{
				if(m_firstPickupPopupTrigger != null)
				{
					m_firstPickupPopupTrigger.transform.parent = m_pickups[m_noof].m_rootTransform;
					m_firstPickupPopupTrigger.transform.localPosition = Vector3.zero;
					m_firstPickupPopupTrigger.transform.localRotation = rotation;
					m_firstPickupPopupTrigger.gameObject.SetActive(true);
				}
				m_first = false;
			}

			// The count is incremented only after setup, so m_noof indexes the new entry
			// throughout the method.
			m_noof++;
			
			//remember info is reference type and thus it's a good list. 
			m_pickupSpawnCounts[pickupInfo] = spawn_index + 1;   

			return true;
		}

		/// <summary>
		/// Removes every untriggered pickup within range of pos, with effects. Squared distances
		/// are compared; for example, range 3 matches below 9.
		/// </summary>
		public void RemovePickups(Vector3 pos, float range)
		{
			for(int ii=0; ii<m_noof; ii++)
			{
				Pickup pu = m_pickups[ii];
				if(pu == null)
					continue;

				if(pu.m_pickupTime < 0)
				{
					Transform pu_trans = pu.m_pickupTransform;
					Vector3 d = pos - pu_trans.position;


					if(Vector3.SqrMagnitude(d) < range*range)
					{
						PlayPickupEffects(ii);
						RemovePickup(ii);
						// The removal moved the last entry into slot ii, so ii is checked again.
						ii--;
					}
				}
			}
		}

		/// <summary>
		/// Returns the accuracy of the first pickup hit in this call, or 0 when none is hit. After
		/// a hit, later pickups skip hit testing but can still be chosen as the nearest pickup
		/// ahead for the gem fade. expectedPickupIndex is advanced as pickups are passed.
		/// </summary>
		public float PlayerPickupTest(Player player, ref int expectedPickupIndex, out bool wasExpected, out bool isPowerup) 
		{
			wasExpected = false;
			isPowerup = false;
			Transform trans = player.transform;
			Vector3 pos = trans.position;
			Vector3 forward = trans.forward;
	
			// Radius, in units, within which barrier-mode pickups are tested.
			const float pickup_player_range = 10;
			float pickup_player_range_sq = pickup_player_range * pickup_player_range;
	
			float player_twist = player.GetTwist();
			
			float accuracy = 0.0f;
			int closest_pickup = -1;
			float closest_dot = 0.0f;
            int difficultyIndex = SaveGameManager.Instance.ActiveSaveProfile.m_exercises.GetExerciseDifficulty(ExerciseManager.Instance.CurrentExerciseMode) - 1;
			for(int ii=0; ii<m_noof; ii++)
			{
				Pickup pu = m_pickups[ii];
				if(pu == null)
					continue;

				if(pu.m_pickupTime < 0)
				{
					Transform pu_trans = pu.m_pickupTransform;
					Vector3 pickup_diff = pos - pu_trans.position;

					float pickup_accuracy = 0.0f;
					
					float pickup_range = pu.m_info.m_pickupRange * m_pickupScale[difficultyIndex];
					if(accuracy == 0)
					{
						if(m_useBarrierShapeCollision) 
						{
							// The offset is rotated by the pickup's rotation before the distance,
							// forward and side tests.
							pickup_diff = pu_trans.rotation * pickup_diff;
						
							if(pickup_diff.sqrMagnitude < (pickup_player_range_sq)) 
							{
								// In barrier mode the expected index advances only on an exact
								// match.
								if(pu.m_spawnIndex == expectedPickupIndex) 
								{
									wasExpected = true;
									expectedPickupIndex = pu.m_spawnIndex+1;
								}



								// The distance along the pickup's forward axis must be under the
								// scaled pickup range for a barrier hit, which scores accuracy 1.
								float pickup_forward_diff = Mathf.Abs(Vector3.Dot(pu_trans.forward, pickup_diff));
								
								if(pickup_forward_diff < pickup_range) 
								{
									if(pu.m_barrierCollisionType == (BarrierCollisionType.High) && 
									   pickup_diff.y < 0.0f)
										continue;
									
									if(pu.m_barrierCollisionType == BarrierCollisionType.Low && pickup_diff.y > 0.0f)
										continue;
									
									if(pu.m_barrierCollisionType == BarrierCollisionType.Right && pickup_diff.x < 0.0f)
										continue;
									
									if(pu.m_barrierCollisionType == BarrierCollisionType.Left && pickup_diff.x > 0.0f)
										continue;
									
									pickup_accuracy = 1.0f;
								}
									
							}
						}
						else
						{
							float mag = pickup_diff.sqrMagnitude;
							float range = pickup_range*pickup_range;
							
							// A pickup is judged only within 0.5 units of it on world z, which is
							// roughly the moment the player passes it.
							if(Mathf.Abs(pickup_diff.z) < 0.5f) 
							{
								if(pu.m_spawnIndex == expectedPickupIndex) 
								{
									wasExpected = true;
									expectedPickupIndex = pu.m_spawnIndex+1;
								}
								
								// A later pickup makes the expected index jump past it, so pickups
								// already skipped are no longer expected.
								if(pu.m_spawnIndex > expectedPickupIndex)
								{
									expectedPickupIndex = pu.m_spawnIndex+1;
								}
								
								//! Exercise lead group checks
								bool requiresTwistCheck = false;
								switch(ExerciseManager.Instance.CurrentExerciseModeData().m_exerciseGroup)
								{
								case ExerciseManager.ExerciseGroup.TwistTorso:
								case ExerciseManager.ExerciseGroup.TwistCombined:
									requiresTwistCheck = true;
									break;
								case ExerciseManager.ExerciseGroup.SittingTwist:
								case ExerciseManager.ExerciseGroup.SittingCombined:
									requiresTwistCheck = true;
									break;
								}
								
								if(mag < range)
								{
									if(requiresTwistCheck)
									{
										//now taking angle into pickup range testing
										float playerTwistRange = CalculateTwistDifficultyRange(pu.m_info.m_twistAnglePickupRange);
										
										if(Mathf.Abs(pu.m_twistAngle - player_twist) < playerTwistRange)
										{
											float angleDiff = Mathf.Abs(pu.m_twistAngle -player_twist);
											float diffAngleRange = angleDiff/playerTwistRange;
											pickup_accuracy = 1 - diffAngleRange;
											pickup_accuracy = ClampTwistAccuracy(pickup_accuracy);
											
										}
									}
									else
									{
										// Here mag is a squared distance; for example, a squared
										// distance of 3 gives 1 - 3/7.5 = 0.6, or 0.8 for mini
										// squats with 15.
										float pickup_distance = 7.5f;
										if(ExerciseManager.Instance.CurrentExerciseModeData().m_exerciseGroup == ExerciseManager.ExerciseGroup.SpecialMiniSquat)
										{
											//! - If you're doing miniSquats DoubleD. - it's hard to hit them all.
											pickup_distance = pickup_distance * 2;
										}
										pickup_accuracy = Mathf.Clamp01(1 - mag / pickup_distance);
										pickup_accuracy = ClampAccuracy(pickup_accuracy);
									}
								}
							}
						}
					}
					
					// Pickups that fly to the player play their effects on arrival in Update.
					// Other pickups play effects now, then are either animated or removed at once.
					if(pickup_accuracy > 0.0f)
					{
						accuracy = pickup_accuracy;
						isPowerup = pu.m_info.m_isPowerup;
	
						if(pu.m_info.m_toPlayerOnPickup)
						{
							TriggerPickup(ii);
						}
						else
						{
							PlayPickupEffects(ii);
							
							if(m_toScoreOnPickup)
							{
								TriggerPickup(ii);
							}
							else
							{
								RemovePickup(ii);
								// Only removal shifts entries; triggered pickups stay in place, so
								// no step back is needed for them.
								ii--;
							}
						}
	
					}
					else
					{
						// A positive dot means the pickup is ahead along the player's forward. The
						// smallest positive value picks the nearest pickup ahead among those not
						// hit.
						float dot = -Vector3.Dot(forward, pickup_diff);
						if(dot > 0.0f) 
						{
							if(closest_pickup < 0 || dot < closest_dot)
							{
								closest_pickup = ii;
								closest_dot = dot;
							}
							
						}
					}
				}
			}

			if(closest_pickup >= 0)
			{
				Pickup pu = m_pickups[closest_pickup];
				
				// Only twist-drawn pickups have materials to fade; futureAlpha rises from 0 toward
				// 1 as the player lines up.
				if(pu.m_firstMaterial != null && pu.m_info.m_drawTwist)
				{

					float futureAlpha = 0.0f;
					bool requiresTwistCheck = false;
					bool requiresFullCheck = false;
					
					ExerciseManager.ExerciseGroup exerciseGroup = ExerciseManager.Instance.CurrentExerciseModeData().m_exerciseGroup;
					switch(exerciseGroup)
					{
					case ExerciseManager.ExerciseGroup.TwistTorso:
						requiresTwistCheck = true;
						break;
					case ExerciseManager.ExerciseGroup.TwistCombined:
						requiresTwistCheck = true;
						break;
					case ExerciseManager.ExerciseGroup.SittingTwist:
						requiresTwistCheck = true;
						break;
					case ExerciseManager.ExerciseGroup.SittingCombined:
						requiresTwistCheck = true;
						break;
					}
					
					// Combined groups also shape the alpha by depth.
					switch(exerciseGroup)
					{
						case ExerciseManager.ExerciseGroup.TwistCombined:
						case ExerciseManager.ExerciseGroup.SittingCombined:
							requiresTwistCheck = true;
							requiresFullCheck = true;	
							break;
					}
	
					Transform pu_trans = pu.m_pickupTransform;
					Vector3 pickup_diff = pos - pu_trans.position;
				

					if(requiresTwistCheck)
					{
						//extended this to real time twisting check - for rings twist test
						float playerTwistRange = CalculateTwistDifficultyRange(pu.m_info.m_twistAnglePickupRange);
						if(Mathf.Abs(pu.m_twistAngle - player_twist) < playerTwistRange)
						{
							pickup_diff = pu_trans.rotation * pickup_diff;
							float angleDiff = Mathf.Abs(pu.m_twistAngle -player_twist);
							float diffAngleRange = angleDiff/playerTwistRange;
							// Alpha follows the same linear twist ratio used for accuracy.
							futureAlpha = 1 - diffAngleRange;
							
							//extra-ring shaping is required - for z axis
							if(requiresFullCheck)
							{
								// Depth caps the alpha; for example, |z| of 2 gives 1 - 2/5 = 0.6
								// as the cap.
								float ringScale = 5;
								float pickupDiff = Mathf.Abs(pickup_diff.z);
								float pickupFrac = pickupDiff/ringScale;
								float flatScroll = 1 - pickupFrac;
								
								if(flatScroll < futureAlpha)
									futureAlpha = flatScroll;	
									
							}
							// Player twist effects receive the inverse of the alignment alpha.
							player.SetTwistEffects(1-futureAlpha);
						}
					}
					else if(ExerciseManager.Instance.CurrentExerciseModeData().m_exerciseGroup != ExerciseManager.ExerciseGroup.SpecialMiniSquat)
					{
						float ringScale = 5;
						
						Vector3 horizontalPickupDiff = pickup_diff;
						
						// Each axis is shifted by the pickup's forward component times the depth,
						// which shears the test along the pickup's direction.
						horizontalPickupDiff.x += (pu_trans.forward.x * Mathf.Abs(horizontalPickupDiff.z));	//shear motion
						horizontalPickupDiff.y += (pu_trans.forward.y * Mathf.Abs(horizontalPickupDiff.z));	//shear motion
						
						
						// Bow groups ignore horizontal offset, so only height counts.
						if(ExerciseManager.Instance.CurrentExerciseModeData().m_exerciseGroup ==
							ExerciseManager.ExerciseGroup.TwistBow ||
							ExerciseManager.Instance.CurrentExerciseModeData().m_exerciseGroup ==
							ExerciseManager.ExerciseGroup.SittingBow)
							horizontalPickupDiff.x = 0;
						
						horizontalPickupDiff.z = 0;	//ignore depth - ignore dimension at this point
						float horizontalMag = horizontalPickupDiff.sqrMagnitude;
	
						// For example, a horizontal and vertical offset of 1 each gives a squared
						// magnitude of 2 and alpha 1 - 2/5 = 0.6.
						futureAlpha = 1 - horizontalMag/ringScale;
						
						player.SetTwistEffects(1-futureAlpha);
					}
					
					// Clamped to 0 to 1, then snapped to 1 above 0.95 and raised to at least 0.05,
					// the same limits as ClampAccuracy.
					futureAlpha = Mathf.Clamp01(futureAlpha);
					
					if(futureAlpha > 0.95f)
						futureAlpha = 1;
					
					if(futureAlpha <= 0.05f)
						futureAlpha = 0.05f;
					
					//colour transitions for first twist gem
					if(pu.m_firstMaterial.HasProperty("_Color"))
					{
						Color colour = pu.m_firstMaterial.color;
						// The first gem stays at least 70 percent opaque and becomes fully opaque
						// when aligned.
						colour.a = Mathf.Lerp(0.7f, 1, futureAlpha);
						pu.m_firstMaterial.color = colour;
					}	
	
					//colour transitions for second twist gem
					if(pu.m_secondMaterial != null && pu.m_secondMaterial.HasProperty("_Color"))
					{
						Color colour = pu.m_secondMaterial.color;
						colour.a = Mathf.Lerp(0.0f, 1, futureAlpha);

						// Outside twist groups, alpha is remapped from 0.5–1 to 0–1; for example,
						// 0.75 becomes 0.5, and anything below 0.5 ends at 0.
						if(!requiresTwistCheck)
						{
							colour.a -= 0.5f;
							colour.a /= 0.5f;
						}
						
						if(colour.a < 0)
							colour.a = 0;
						
						pu.m_secondMaterial.color = colour;
					}
					
					//leave third gem twist under full rotation (dark)
					if(pu.m_thirdMaterial != null && pu.m_thirdMaterial.HasProperty("_Color"))
					{
						Color colour = pu.m_thirdMaterial.color;
						colour.a = 0.75f;
						pu.m_thirdMaterial.color = colour;
					}
				}
			}
			
			return accuracy;		
		}
		
		/// <summary>
		/// Starts from expected index 0 and discards the advanced index and the wasExpected result.
		/// </summary>
		public float PlayerPickupTest(Player player, out bool isPowerup) 
		{
			int expectedIndex = 0;
			bool wasExpected;
			return PlayerPickupTest(player, ref expectedIndex, out wasExpected, out isPowerup);
		}
		
		/// <summary>
		/// Reads Player.Instance rather than the player argument. It returns true for the first
		/// unflagged pickup lying 2 to 10 units behind along forward, at most one per call,
		/// triggered pickups included.
		/// </summary>
		public bool PlayerPickupMissedTest(Player player)
		{
			Transform trans = Player.Instance.transform;
			Vector3 pos = trans.position;
			Vector3 forward = trans.forward;
			
			for(int ii=0; ii<m_noof; ii++)
			{
				Pickup pu = m_pickups[ii];
				if(pu == null)
					continue;

				Transform pu_trans = pu.m_pickupTransform;
				Vector3 pickup_diff = pos - pu_trans.position;
				
				float dot = -Vector3.Dot(forward, pickup_diff);
				
				if(dot < -2.0f && dot > -10.0f)
				{
					if(!pu.m_missRegistered)
					{
						pu.m_missRegistered = true;
						return true;
					}
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Counts untriggered pickups whose position projects ahead of the player along its
		/// forward.
		/// </summary>
		public int NumberOfPickupsAhead()
		{
			Transform trans = Player.Instance.transform;
			Vector3 pos = trans.position;
			Vector3 forward = trans.forward;
			
			int count = 0;
			for(int ii=0; ii<m_noof; ii++)
			{
				Pickup pu = m_pickups[ii];
				if(pu == null)
					continue;
					
				if(pu.m_pickupTime >= 0)
					continue;
				
				Transform pu_trans = pu.m_pickupTransform;
				Vector3 pickup_diff = pos - pu_trans.position;
				
				float dot = -Vector3.Dot(forward, pickup_diff);
				
				if(dot > 0.0f)
					count++;
			}
			
			return count;
		}

		/// <summary>
		/// Destroys each root and empties the array; the spawn counts and the first-spawn flag are
		/// left as they are.
		/// </summary>
		public void ClearAllPaths()
		{
			for(int ii=0; ii<m_noof; ii++)
			{
				if(m_pickups[ii] == null)
					continue;
				
                Destroy(m_pickups[ii].m_root);

				m_pickups[ii] = null;
			}
			
			m_noof = 0;
		}

		/// <summary>
		/// Removes untriggered pickups on the given path; triggered ones finish their animation in
		/// Update.
		/// </summary>
		public void ClearPath(Path path)
		{
			for(int ii=0; ii<m_noof; ii++)
			{
				Pickup pu = m_pickups[ii];
				if(pu == null)
					continue;

				if(pu.m_pickupTime >= 0)
					continue;

				if(pu.m_path != path)
					continue;
				
				RemovePickup(ii);
				ii--;
			}
		}

		/// <summary>
		/// Plays the info's sound at the root and spawns its effect under this manager, then resets
		/// the pickup's scale to the difficulty scale. Returns false for an index past the live
		/// count or an empty slot.
		/// </summary>
		bool PlayPickupEffects(int pickupIndex)
		{
			if(m_noof <= pickupIndex)
				return false;
				
			Pickup pu = m_pickups[pickupIndex];
			if(pu == null)
				return false;

			if(!string.IsNullOrEmpty(pu.m_info.m_soundOnDestroy))
				AudioController.Play(pu.m_info.m_soundOnDestroy, pu.m_rootTransform.position);

			if(pu.m_info.m_effectOnDestroy != null)
			{
                GameObject eff = (GameObject)Instantiate(pu.m_info.m_effectOnDestroy, pu.m_rootTransform.position, pu.m_rootTransform.rotation);
				if(eff != null)
				{
					eff.transform.parent = transform;

					int difficultyIndex = SaveGameManager.Instance.ActiveSaveProfile.m_exercises.GetExerciseDifficulty(ExerciseManager.Instance.CurrentExerciseMode) - 1;
			
					float scale = m_pickupScale[difficultyIndex];
					pu.m_pickupTransform.localScale = new Vector3(scale, scale, scale);
				}
			}
			
			return true;
		}

		/// <summary>
		/// Swap removal: with 5 live entries, removing slot 1 moves entry 4 into slot 1, nulls slot
		/// 4 and leaves 4 live. Removing the last live entry only nulls it.
		/// </summary>
		bool RemovePickup(int pickupIndex)
		{
			if(pickupIndex >= m_noof)
				return false;
				
			if(m_pickups[pickupIndex] == null)
				return false;

            Destroy(m_pickups[pickupIndex].m_root);

			m_pickups[pickupIndex] = null;

			m_noof--;

			if(pickupIndex < m_noof)
			{
				m_pickups[pickupIndex] = m_pickups[m_noof];
				m_pickups[m_noof] = null;
			}

			return true;
		}

		private void TriggerPickup(int index)
		{
			m_pickups[index].m_pickupPos = m_pickups[index].m_rootTransform.position;
			// Starting at the frame delta rather than 0 makes the time non-negative, which marks
			// the pickup as triggered.
			m_pickups[index].m_pickupTime = Time.deltaTime;
		}

		/// <summary>
		/// Advances triggered pickups and nudges pickups the player has passed; it returns at once
		/// when no pickups are live.
		/// </summary>
		protected virtual void Update()
		{
			if(m_noof == 0)
				return;


			Transform player_trans = Player.Instance.transform;
			Vector3 pos = player_trans.position;
			Vector3 forward = player_trans.forward;
			Camera main_cam = Player.Instance != null ? Player.Instance.m_cameraGroup.GetActiveCamera() : null;
			Vector3 cam_pos = main_cam != null ? main_cam.transform.position : Vector3.zero;
			Vector3 main_cam_diff = pos - cam_pos;

            // World point at the horizontal centre and 98 percent of the screen height, 10 units
            // in front of the main camera; non-flying pickups travel there.
            Vector3 ss_pos = Camera.main.ScreenToWorldPoint(new Vector3(Camera.main.pixelWidth * 0.5f, Camera.main.pixelHeight * 0.98f, 10));

			for(int ii=0; ii<m_noof; ii++)
			{
				Pickup pu = m_pickups[ii];

				if(pu != null && pu.m_pickupTime >= 0)
				{
					// Progress from 0 to 1; for example, with m_toScoreOnTime 2, half a second
					// gives 0.25 and a shrink scale of 0.75.
					float op = pu.m_pickupTime/m_toScoreOnTime;
					if(m_pickups[ii].m_info.m_toPlayerOnPickup)
					{
						pu.m_rootTransform.position = Vector3.Lerp(pu.m_pickupPos, Player.Instance.transform.position, op);
						const float dist_thresh = 1.5f;
						if((pu.m_rootTransform.position - Player.Instance.transform.position).magnitude < dist_thresh)
						{
							// Arriving within 1.5 units ends the flight at once by setting the
							// time to the end.
							pu.m_pickupTime = m_toScoreOnTime;
						}
					}
					else
					{
						float sz = Mathf.Clamp01(1.0f-op);
						pu.m_rootTransform.localScale = new Vector3(sz,sz,sz);
						pu.m_rootTransform.position = Vector3.Lerp(pu.m_pickupPos, ss_pos, op);
					}

					// Finished pickups are removed; flying ones play their effects here on
					// arrival.
					if(pu.m_pickupTime >= m_toScoreOnTime)
					{
						if(m_pickups[ii].m_info.m_toPlayerOnPickup)
						{
							PlayPickupEffects(ii);
						}
						
						RemovePickup(ii);
						ii--;
					
					}
					else
					{
						pu.m_pickupTime += Time.deltaTime;
					}
				}
				else
				{
					const float pickup_player_range = 10;
					Transform pu_trans = pu.m_pickupTransform;
					Vector3 pickup_diff = pos - pu_trans.position;
					
					float dot = -Vector3.Dot(forward, pickup_diff);
					
					// Pickups 2 to 10 units behind the player are pushed away from the line
					// between camera and player at 10 units per second.
					if(dot < -2.0f && dot > -10.0f)
					{
						Vector3 pickup_cam_diff = pu_trans.position - cam_pos;
						float m_cam_diff_sqr = main_cam_diff.sqrMagnitude;
						// Skips the push when camera and player nearly coincide, since the
						// projection below divides by this squared length.
						if(m_cam_diff_sqr < 0.001f)
							continue;
					
						// Projects the pickup onto the camera-to-player line; direction points
						// from that closest point out to the pickup.
						float distance_fac = Vector3.Dot(main_cam_diff, pickup_cam_diff)/m_cam_diff_sqr;
						
						Vector3 cam_point = cam_pos + main_cam_diff*distance_fac;

						Vector3 direction = pu_trans.position - cam_point;
						direction.Normalize();
						
						pu.m_rootTransform.position += direction*Time.deltaTime*pickup_player_range; 
					}
				}
			}
		}
		
		/// <summary>
		/// Any hit scores at least 0.05, and anything above 0.95 counts as perfect.
		/// </summary>
		float ClampAccuracy(float accuracy)
		{
			//epsilon fix for height gems perfection.
			if(accuracy > 0.95f)
				accuracy = 1;
					
			if(accuracy <= 0.05f)
				accuracy = 0.05f;
	
			return accuracy;
		}
		
		/// <summary>
		/// Raises accuracy to the difficulty's minimum and snaps it to 1 at or above the
		/// difficulty's maximum; for example, with 0.2 and 0.8, 0.1 becomes 0.2 and 0.85 becomes 1.
		/// </summary>
		float ClampTwistAccuracy(float accuracy)
		{
			// Easy/Normal/Difficult - multipliers for in/extent of twist 
            int difficultyIndex = SaveGameManager.Instance.ActiveSaveProfile.m_exercises.GetExerciseDifficulty(ExerciseManager.Instance.CurrentExerciseMode) - 1;
			//minimum accuracy for the current difficulty
			float minTwistClamp = m_minPickupAnglePercent[difficultyIndex];
			
			if(accuracy <= minTwistClamp)
				accuracy = minTwistClamp;
		
			//at or above this threshold the accuracy counts as full
			float maxTwistClamp = (m_maxPickupAnglePercent[difficultyIndex]);
			
			if(accuracy >= maxTwistClamp)
				accuracy = 1;
	
			return accuracy;
		}
		
		/// <summary>
		/// Scales the base twist tolerance by difficulty; for example, 360 × 0.5 gives 180.
		/// </summary>
		float CalculateTwistDifficultyRange(float regularRange)
		{
			int difficultyIndex = SaveGameManager.Instance.ActiveSaveProfile.m_exercises.GetExerciseDifficulty(ExerciseManager.Instance.CurrentExerciseMode) - 1;
			
			regularRange = regularRange * m_maxPickupAnglePercent[difficultyIndex];
			
			return regularRange;
			
		}
	}
}
