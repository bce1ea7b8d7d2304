using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using ValedoHome;

[AddComponentMenu("ValedoHome/UI/Frontend/Exercises/VillageHouse")]
public class VillageHouse : MonoBehaviour
{
	private readonly bool ShowEvenWhenLocked = false;
	
	public float m_boundWidth = 1.45f;
	public float m_boundHeightLevel = 1.0f;
	public float m_boundHeightRoof = 0.9f;

	public ExerciseManager.ExerciseGroup m_exerciseGroup;

	public VillageRotationSystem m_villageSystem;

	public GameObject m_lockedFence;
	public GameObject m_finishedFlag;
	[Range(-4, 4)] public int m_heightOffset = 0;

	public GameObject m_ClickAction;

	private List<string> m_queuedAnimationClips = new List<string>();
	private Animation m_houseStack;
	private SkinnedMeshRenderer m_houseStackRenderer;
	private BoxCollider m_houseStackCollider;
	private BoxCollider m_fenceCollider;
	private bool m_cachedCheatLockState = false;
	private int m_cachedCheatHeightOffset = -1;
	private int m_houseHeight = 1;
	private bool m_locked = true;
	private float m_updateHouseStateTimeRemainingSeconds = 0f;

	public int HouseHeight
	{
		get { return m_houseHeight; }
		set { m_houseHeight = value; }
	}

	public bool IsLocked
	{
		get { return m_locked; }
	}

	/// <summary>
	/// The colliders and click handlers must exist before UpdateHouseState runs, because it enables
	/// and sizes them.
	/// </summary>
	protected virtual void Start()
	{
		// Get main object components
		m_houseStack = transform.GetComponentInChildren<Animation>(true);
		m_houseStackRenderer = m_houseStack.GetComponentInChildren<SkinnedMeshRenderer>(true);

		// To ensure that colliders work we swap out the mesh collider for a bounding box that snaps to the various heights
		if (m_houseStackRenderer.collider != null)
			DestroyImmediate(m_houseStackRenderer.collider);
		// The mesh collider is destroyed at once rather than at frame end, so it never takes
		// clicks alongside this trigger box. UpdateHouseStackBounds resizes the box every frame.
		m_houseStackCollider = m_houseStackRenderer.gameObject.AddComponent<BoxCollider>();
		m_houseStackCollider.isTrigger = true;
		UIClick houseClickComp = m_houseStackRenderer.GetComponent<UIClick>();
		if (houseClickComp == null)
			houseClickComp = m_houseStackRenderer.gameObject.AddComponent<UIClick>();
		// Clicks on the house and on the fence both go to OnClick.
		EventDelegate.Add(houseClickComp.onClick, OnClick);

		// To ensure that colliders work we swap out the mesh collider for a bounding box, different for when the fence is active
		MeshRenderer fenceRenderer = m_lockedFence.GetComponent<MeshRenderer>();
		if (fenceRenderer.collider != null)
			DestroyImmediate(fenceRenderer.collider);
		m_fenceCollider = fenceRenderer.gameObject.AddComponent<BoxCollider>();
		m_fenceCollider.isTrigger = true;
		UIClick fenceClickComp = fenceRenderer.GetComponent<UIClick>();
		if (fenceClickComp == null)
			fenceClickComp = fenceRenderer.gameObject.AddComponent<UIClick>();
		EventDelegate.Add(fenceClickComp.onClick, OnClick);

		// Update for initial state
		UpdateHouseState(true);
		// Start shows only the saved state. The full recalculation, which may write the save, runs
		// one second later from Update.
		m_updateHouseStateTimeRemainingSeconds = 1.0f;
	}

	protected virtual void Update()
	{
		// While paused, the delayed recalculation, the clip queue and the bounds all wait.
		if (Global.IsPaused())
			return;

		// Check for wanting to update because we're a little late on the cue to do so
		bool wantToUpdate = false;
		// The timer counts only while positive, so the delayed recalculation fires once. A changed
		// cheat flag or m_heightOffset also forces a recalculation below.
		if (m_updateHouseStateTimeRemainingSeconds > 0f)
		{
			m_updateHouseStateTimeRemainingSeconds -= Time.deltaTime;
			if (m_updateHouseStateTimeRemainingSeconds <= 0f)
				wantToUpdate = true;
		}

		// Update House State if needed
		if (m_cachedCheatLockState != SaveGameManager.Instance.ActiveSaveProfile.m_settings.CheatUnlockAll
		    || m_heightOffset != m_cachedCheatHeightOffset
		    || wantToUpdate)
			UpdateHouseState(false);

		// Manage animation queue
		if (!m_houseStack.isPlaying && m_queuedAnimationClips.Count > 0)
		{
			// Queued clips play in order, each starting only once nothing else is playing.
			string queuedClipName = m_queuedAnimationClips[0];
			m_queuedAnimationClips.RemoveAt(0);
			m_houseStack.Play(queuedClipName);
		}

		// Update tappable bounds
		UpdateHouseStackBounds();
	}

	/// <summary>
	/// The box grows one level per house height, plus a roof. With the defaults and height 3 it is
	/// 1.0*3 + 0.9 = 3.9 high, centred at 1.95. At height 0 only the roof remains, 0.9.
	/// </summary>
	private void UpdateHouseStackBounds()
	{
		float boundHeight = (m_boundHeightLevel * m_houseHeight) + m_boundHeightRoof;
		float boundHeightCenter = boundHeight * 0.5f;
		Vector3 currentSize = m_houseStackCollider.size;
		Vector3 currentCenter = m_houseStackCollider.center;
		// Only y is compared, so a changed m_boundWidth takes effect at the next height change.
		if (currentSize.y != boundHeight)
			m_houseStackCollider.size = new Vector3 (m_boundWidth, boundHeight, m_boundWidth);
		if (currentCenter.y != boundHeightCenter)
			m_houseStackCollider.center = new Vector3 (0f, boundHeightCenter, 0f);
	}

	private void SetHouseVisible(bool visible)
	{
		m_houseStackRenderer.enabled = visible;
		EnableForEvent[] effectTiedToHouse = GetComponentsInChildren<EnableForEvent>(true);
		foreach (EnableForEvent effect in effectTiedToHouse)
			effect.gameObject.SetActive(visible);
	}

	/// <summary>
	/// With oldState true this only reads the saved unlock time and height. With false it rescans
	/// completed sessions and may write the save.
	/// </summary>
	private void UpdateHouseState(bool oldState)
	{
		// Cache some data
		bool houseUnlockTimeWasBlank = SaveGameManager.Instance.ActiveSaveProfile.m_exercises.GetHouseUnlockTime(m_exerciseGroup).Equals(DateTime.MinValue);

		// Figure out locked state and available height if not using old state
		if (false == oldState)
		{
			// First assume locked if we don't have a DateTime for unlock state
			bool recalculatedLockedState = houseUnlockTimeWasBlank;

			// Get exercise data
			ExerciseManager.ExerciseGroupTableEntry exerciseGroupData = ExerciseManager.Instance.ExerciseGroupData(m_exerciseGroup);

			// Check to see if we're supposed to be locked as guest always...or not
			if (false == exerciseGroupData.m_alwaysLockedAsGuest
			    || false == SaveGameManager.Instance.ActiveSaveProfileIsTrialUser)
			{
				// Check to see if this exercise is supposed to start unlocked, and check unlock rules if not
				if (exerciseGroupData.m_startsUnlocked)
				{
					// Assume this does not impact the lock state, since we assume this is unlocked one way or the other
					recalculatedLockedState = false;
				}
				else
				{
					// Any completed session game of this group, or of any group in
					// m_requiresPlayToUnlock, unlocks the house. Guests on an
					// always-locked-as-guest group skip this scan, so their lock follows only the
					// recorded unlock time.
					using (List<SaveSession>.Enumerator sessionIter = SaveGameManager.Instance.ActiveSaveProfile.m_sessions.GetEnumerator())
					{
						while (sessionIter.MoveNext())
						{
							SaveSession session = sessionIter.Current;
							using (List<SaveSessionGame>.Enumerator sessionGameIter = session.m_sessionGames.GetEnumerator())
							{
								while (sessionGameIter.MoveNext())
								{
									SaveSessionGame sessionGame = sessionGameIter.Current;
									if (!sessionGame.IsCountedAsCompleted())
										continue;
									ExerciseManager.ExerciseGroup groupOnFinished;
									ExerciseManager.Instance.GetExerciseGroupFromName(sessionGame.m_exerciseGroupName, out groupOnFinished);

									// If we're the exercise this session game plays, then mark key I should be unlocked
									if (m_exerciseGroup == groupOnFinished)
										recalculatedLockedState = false;

									// If there exercise this one is dependent on unlocking is in the list, then also mark as unlocked
									foreach (ExerciseManager.ExerciseGroup otherGroup in exerciseGroupData.m_requiresPlayToUnlock)
									{
										if (groupOnFinished == otherGroup)
										{
											recalculatedLockedState = false;
											break;
										}
									}
								}
							}
							// Scanning stops after the session in which the house became unlocked.
							if (!recalculatedLockedState)
								break;
						}
					}
				}
			}

			// Now recalculated locked state if we're not just faking out the cheetah
			m_locked = SaveGameManager.Instance.ActiveSaveProfile.m_settings.CheatUnlockAll
				? false
					: recalculatedLockedState;

			// Register unlock if needed
			if (houseUnlockTimeWasBlank && !recalculatedLockedState)
			{
				// Immediately commit unlock state to savegame.. we want to let the user know as soon as possible...
				SaveGameManager.Instance.ActiveSaveProfile.m_exercises.UnlockHouse(m_exerciseGroup);
				// Since it unlocks lets also try and save the game at this point to make sure it is done...
				SaveGameManager.Instance.CommitSaveGame();
				// The unlock is recorded and saved only the first time. It is never recorded for
				// the cheat alone, since recalculatedLockedState ignores the cheat. The village is
				// told only about houses that had to be earned and are not disabled.
				if (!exerciseGroupData.m_startsUnlocked && !exerciseGroupData.m_disabled)
				{
					m_villageSystem.UnlockHouse(this);
				}
			}

			// Update the cached true-state
			m_villageSystem.HouseUpdatedTrueState();
		}
		else
		{
			// This path does no session scan and no save. Guests on an always-locked-as-guest
			// group show as locked whatever the saved unlock time.
			bool alwaysShowAsLocked = true;
			ExerciseManager.ExerciseGroupTableEntry exerciseGroupData = ExerciseManager.Instance.ExerciseGroupData(m_exerciseGroup);
			
			if (false == exerciseGroupData.m_alwaysLockedAsGuest
			    || false == SaveGameManager.Instance.ActiveSaveProfileIsTrialUser)
			{
				alwaysShowAsLocked = exerciseGroupData.m_startsUnlocked
					? false
						: houseUnlockTimeWasBlank;
			}

			// Set lock according to much logic above..
			m_locked = SaveGameManager.Instance.ActiveSaveProfile.m_settings.CheatUnlockAll
				? false
					: alwaysShowAsLocked;
		}

		if (ShowEvenWhenLocked)
		{
			SetHouseVisible(true);
			m_houseStackCollider.enabled = true;
		}
		else
		{
			// Show without fence unless locked
			SetHouseVisible(!m_locked);
			m_houseStackCollider.enabled = !m_locked;
		}
		// The fence and its collider are active exactly while the house is locked.
		m_lockedFence.SetActive(m_locked);
		m_fenceCollider.enabled = m_locked;

		// Figure out height state and play animation
		int oldHouseHeight = SaveGameManager.Instance.ActiveSaveProfile.m_exercises.GetHouseHeight(m_exerciseGroup);
		// The height is the saved one on the cheap path and 0 when locked. Otherwise it is the
		// tier plus m_heightOffset clamped to 1..6, never below the current height. Tier 3 with
		// offset -4 gives 1; tier 5 with offset 2 gives 6.
		m_houseHeight = oldState
			? oldHouseHeight
				: m_locked
					? 0
						: Mathf.Max(m_houseHeight, Mathf.Clamp(SaveGameManager.Instance.ActiveSaveProfile.m_exercises.CalculateDifficultyTier(m_exerciseGroup) + m_heightOffset, 1, 6));
		// Clip names only go up to level5, so heights 5 and 6 both play level5. Height 6 is shown
		// by the flag instead.
		int previousLevel = Mathf.Clamp(oldHouseHeight, 0, 5);
		int newLevel = Mathf.Clamp(m_houseHeight, 0, 5);
		// The save is written only when the height changed.
		if (oldHouseHeight != m_houseHeight)
		{
			SaveGameManager.Instance.ActiveSaveProfile.m_exercises.SetHouseHeight(m_exerciseGroup, m_houseHeight);
			SaveGameManager.Instance.CommitSaveGame();
		}
		if(ShowEvenWhenLocked && m_houseHeight < 1)
		{
			oldHouseHeight = 1;
			m_houseHeight = 1;
		}
		// Moving within one clip level, such as 5 to 6, plays that level's clip directly and drops
		// any pending clips.
		if (previousLevel == newLevel)
		{
			m_houseStack.Play(String.Format("level{0}", Mathf.Clamp(newLevel, 0, 5)));
			m_queuedAnimationClips.Clear();
		}
		else if (newLevel > previousLevel)
		{
			// House(es) grew up
			AudioController.Play("house_grows_up");
			// Growing from 1 to 4 plays level1up, then queues level2up, level3up and level4.
			m_houseStack.Play(String.Format("level{0}up", oldHouseHeight));
			m_queuedAnimationClips.Clear();
			for (int i = oldHouseHeight + 1; i < newLevel; i++)
				m_queuedAnimationClips.Add(String.Format("level{0}up", i));
			m_queuedAnimationClips.Add(String.Format("level{0}", newLevel));
		}
		else if(newLevel < previousLevel)
		{
			// House(es) grew down
			if(previousLevel > 1)
			{
				AudioController.Play("house_grows_up");
				m_houseStack.Play(String.Format("level{0}down", previousLevel));
			}
			m_queuedAnimationClips.Clear();
			// Shrinking from 4 to 0 plays level4down, then queues level3down, level2down and
			// level0. Shrinking from level 1 plays no down clip.
			for (int i = Mathf.Max(m_houseHeight, 1), j = previousLevel - 1; j > i; j--)
				m_queuedAnimationClips.Add(String.Format("level{0}down", j));
			m_queuedAnimationClips.Add(String.Format("level{0}", newLevel));
		}

		// Manage flag
		if (m_houseHeight > 5)
		{
			// The flag shows above 5, and this method never hides it. Its Animator starts only
			// when the height changed in this call, so a restored height of 6 shows the flag
			// without replaying it.
			m_finishedFlag.SetActive(true);
			if (m_houseHeight != oldHouseHeight)
				m_finishedFlag.GetComponentInChildren<Animator>().enabled = true;
		}

		// Cache state
		m_cachedCheatLockState = SaveGameManager.Instance.ActiveSaveProfile.m_settings.CheatUnlockAll;
		// These are cached so Update does not recalculate again until the cheat flag or the offset
		// changes.
		m_cachedCheatHeightOffset = m_heightOffset;

		// Update now
		UpdateHouseStackBounds();
	}

	protected void OnClick()
	{
		// Without a village system, clicks do nothing, and m_ClickAction does not run.
		if (m_villageSystem != null)
		{
			m_villageSystem.SelectHouse(this, false);
			ActionListManager.Execute(m_ClickAction, true, false);
		}
	}
}
