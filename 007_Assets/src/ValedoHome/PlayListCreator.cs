/*
 * Builds a random exercise playlist from the exercise groups the active profile has unlocked. A
 * length menu (2 to 6), a count menu (2 to 10) and three category toggles drive a total label and
 * whether play is interactable. On each enable the menus are reset to defaults and change handlers
 * are attached; they are detached on disable. Playlists become available once at least five
 * non-disabled groups have been played, or with the profile's unlock-all cheat, and the unlock
 * actions run once per profile. StartPlaylist draws the requested number of exercise modes at
 * random and hands them to ExerciseManager as the current playlist.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace ValedoHome
{
    [AddComponentMenu("ValedoHome/UI/Frontend/Exercises/PlayListCreator")]
    public class PlayListCreator : MonoBehaviour
    {
        // ui links
        public GameObject       m_unlockActions;
        public GameObject       m_tutorialActions;
        public NGUIChoice       m_lengthChoice;
        public NGUIChoice       m_countChoice;
        public UILabel          m_totalLabel;
        /// <summary>
        /// Each category toggle pairs with an interactable; the kneeling and sitting ones are
        /// enabled only after a village of that kind has been played, and the normal one is not
        /// changed here.
        /// </summary>
        public UIToggle         m_toggleGamesNormal;
        public UIInteractable   m_interactableGamesNormal;
        public UIToggle         m_toggleGamesKneeling;
        public UIInteractable   m_interactableGamesKneeling;
        public UIToggle         m_toggleGamesSitting;
        public UIInteractable   m_interactableGamesSitting;
        /// <summary>
        /// Enabled by RefreshOptionDisplay only while at least one category toggle is on.
        /// </summary>
        public UIInteractable   m_interactablePlay;
        private bool            m_started = false;
        private bool            m_playListAvailable = false;

        // options constants
        const int   GAME_LENGTH_MIN     = 2;
        const int   GAME_LENGTH_DEFAULT = 3;
        const int   GAME_LENGTH_MAX     = 6;
        const int   GAME_COUNT_MIN      = 2;
        const int   GAME_COUNT_DEFAULT  = 3;
        const int   GAME_COUNT_MAX      = 10;
        
        protected virtual void Start()
        {
            m_started   = true;

            Initialise();
        }

        protected virtual void OnEnable()
        {
            // Handlers are attached on every enable and removed in OnDisable, keeping one
            // subscription per enabled period; Initialise is skipped on the first enable because
            // Start calls it.
            EventDelegate.Add(m_lengthChoice.m_onChange, RefreshOptionDisplay);
            EventDelegate.Add(m_countChoice.m_onChange, RefreshOptionDisplay);
            EventDelegate.Add(m_toggleGamesNormal.onChange, RefreshOptionDisplay);
            EventDelegate.Add(m_toggleGamesKneeling.onChange, RefreshOptionDisplay);
            EventDelegate.Add(m_toggleGamesSitting.onChange, RefreshOptionDisplay);

            if (m_started)
                Initialise();
        }
        
        protected virtual void OnDisable()
        {
            EventDelegate.Remove(m_lengthChoice.m_onChange, RefreshOptionDisplay);
            EventDelegate.Remove(m_countChoice.m_onChange, RefreshOptionDisplay);
            EventDelegate.Remove(m_toggleGamesNormal.onChange, RefreshOptionDisplay);
            EventDelegate.Remove(m_toggleGamesKneeling.onChange, RefreshOptionDisplay);
            EventDelegate.Remove(m_toggleGamesSitting.onChange, RefreshOptionDisplay);
        }

        /// <summary>
        /// A group counts as played when its house unlock time is not DateTime.MinValue; disabled
        /// groups are ignored.
        /// </summary>
        private void CheckAvailabilityAndUnlockIfRequired()
        {
            SaveProfile saveProfile = SaveGameManager.Instance.ActiveSaveProfile;

            // how many villages played?
            int noofVillagesPlayed      = 0;
            bool kneelingVillagePlayed  = false;
            bool sittingVillagePlayed   = false;
            foreach (ExerciseManager.ExerciseGroup exerciseGroup in Enum.GetValues(typeof(ExerciseManager.ExerciseGroup)))
            {
                if (ExerciseManager.Instance.ExerciseGroupData(exerciseGroup).m_disabled)
                    continue;   // skip it!
                if (!saveProfile.m_exercises.GetHouseUnlockTime(exerciseGroup).Equals(DateTime.MinValue))
                {
                    noofVillagesPlayed++;
                    ExerciseManager.VillageExerciseGroup villageGroup = ExerciseManager.Instance.GetVillageGroupFromExerciseGroup(exerciseGroup);
                    if (villageGroup == ExerciseManager.VillageExerciseGroup.Kneeling)
                        kneelingVillagePlayed = true;
                    else if (villageGroup == ExerciseManager.VillageExerciseGroup.Sitting)
                        sittingVillagePlayed = true;
                }
            }
            // e.g. four played groups leave playlists unavailable unless CheatUnlockAll is set.
            m_playListAvailable        = noofVillagesPlayed >= 5 || saveProfile.m_settings.CheatUnlockAll;
            m_interactableGamesKneeling.SetActive(kneelingVillagePlayed);
            // Toggles for unplayed kinds are forced off so StartPlaylist cannot draw from them.
            if (!kneelingVillagePlayed) m_toggleGamesKneeling.value = false;
            m_interactableGamesSitting.SetActive(sittingVillagePlayed);
            if (!sittingVillagePlayed) m_toggleGamesSitting.value = false;


            // unlock?
            if (m_playListAvailable && !(saveProfile.m_data.GetValue("ExercisePlayListCreationUnlocked", false)))
            {
                // yes
                saveProfile.m_data.SetValue("ExercisePlayListCreationUnlocked", true);
                // The flag is set before the unlock actions run, so they run only once per
                // profile.
                ActionListManager.Execute(m_unlockActions, false, true);
            }
        } 

        /// <summary>
        /// Resets both menus to their defaults every time, so choices are not kept across disable
        /// and enable.
        /// </summary>
        private void Initialise()
        {
            List<string> playTimes = new List<string>();
            for (int i = GAME_LENGTH_MIN; i <= GAME_LENGTH_MAX; i++)
            {
                playTimes.Add(i.ToString());
            }
            m_lengthChoice.choices = playTimes;
            m_lengthChoice.value = Mathf.Clamp(GAME_LENGTH_DEFAULT, GAME_LENGTH_MIN, GAME_LENGTH_MAX) - GAME_LENGTH_MIN;

            List<string> playCounts = new List<string>();
            for (int i = GAME_COUNT_MIN; i <= GAME_COUNT_MAX; i++)
            {
                playCounts.Add(i.ToString());
            }
            m_countChoice.choices = playCounts;
            m_countChoice.value = Mathf.Clamp(GAME_COUNT_DEFAULT, GAME_COUNT_MIN, GAME_COUNT_MAX) - GAME_COUNT_MIN;

            // now option index is setup, refresh the display
            CheckAvailabilityAndUnlockIfRequired();
            RefreshOptionDisplay();
        }

        protected void OnProfileChanged(bool activeProfileSwitched)
        {
            // Ignored before Start and while disabled; the checks then run when the component is
            // next started or enabled.
            if (!(m_started && enabled))
                return;

            CheckAvailabilityAndUnlockIfRequired();
        }

        private void OnProfileCheatsChanged()
        {
            RefreshOptionDisplay();
        }

        public void RefreshOptionDisplay()
        {
            // Turns menu indices back into values; the defaults give 3 * 3 = 9 in the total label.
            int length = (GAME_LENGTH_MIN + m_lengthChoice.value);
            int count = (GAME_COUNT_MIN + m_countChoice.value);
            m_totalLabel.text = (length * count).ToString();

            bool anyToggleActive = m_toggleGamesNormal.value || m_toggleGamesKneeling.value || m_toggleGamesSitting.value;
            m_interactablePlay.SetActive(anyToggleActive);
        }

        public void PlayTutorial()
        {
            // make sure a player cant see the tutorial twice
            if (SaveGameManager.Instance.ActiveSaveProfile.m_data.GetValue("ExercisePlayListTutorialViewed", false))
                return;
            // The flag is set only in profile data; this method does not commit the save.
            SaveGameManager.Instance.ActiveSaveProfile.m_data.SetValue("ExercisePlayListTutorialViewed", true);
            ActionListManager.Execute(m_tutorialActions, false, true);
        }


        public bool PlayListAvailable()
        {
            return m_playListAvailable;
        }

        public void StartPlaylist()
        {
            // Modes are drawn from one flat list in which every mode of every eligible group
            // appears once, so groups with more modes are picked more often, and the same mode can
            // be drawn more than once.
            SaveProfile saveProfile = SaveGameManager.Instance.ActiveSaveProfile;

            // work out list of exercises to select from
            List<ExerciseManager.ExerciseMode> availableExercises = new List<ExerciseManager.ExerciseMode>();
            foreach (ExerciseManager.ExerciseGroup exerciseGroup in Enum.GetValues(typeof(ExerciseManager.ExerciseGroup)))
            {
                // Eligible groups are not SpecialMatch, not disabled, unlocked, have their house
                // tutorial viewed, and belong to a village kind whose toggle is on; kinds other
                // than kneeling and sitting fall under the normal toggle.
                if (exerciseGroup == ExerciseManager.ExerciseGroup.SpecialMatch)
                    continue;
                if (ExerciseManager.Instance.ExerciseGroupData(exerciseGroup).m_disabled)
                    continue;   // skip it!
                if (saveProfile.m_exercises.GetHouseUnlockTime(exerciseGroup).Equals(DateTime.MinValue))
                    continue;
                if (!saveProfile.m_exercises.GetHouseTutorialViewed(exerciseGroup))
                    continue;
                ExerciseManager.VillageExerciseGroup villageGroup = ExerciseManager.Instance.GetVillageGroupFromExerciseGroup(exerciseGroup);
                switch (villageGroup)
                {
                    case ExerciseManager.VillageExerciseGroup.Kneeling:     if (!m_toggleGamesKneeling.value)   continue;   break;
                    case ExerciseManager.VillageExerciseGroup.Sitting:      if (!m_toggleGamesSitting.value)    continue;   break;
                    default:                                                if (!m_toggleGamesNormal.value)     continue;   break;
                }
                int exercisesCount = ExerciseManager.Instance.GetNoofExerciseModesInExerciseGroup(exerciseGroup);
                for (int i = 0; i < exercisesCount; i++)
                {
                    ExerciseManager.ExerciseMode exerciseMode = ExerciseManager.Instance.GetExerciseFromIndexInExerciseGroup(exerciseGroup, i);
                    availableExercises.Add(exerciseMode);
                }
            }

            // With nothing eligible it returns before clearing, leaving any existing playlist in
            // place and starting nothing.
            if (availableExercises.Count == 0)
                return;

            // create a playlist
            ExerciseManager.Instance.PlayListClear();
            int length = (GAME_LENGTH_MIN + m_lengthChoice.value);
            int count = (GAME_COUNT_MIN + m_countChoice.value);
            for (int i = 0; i < count; i++)
            {
                // Random.Range with ints excludes the maximum, so the index stays within the list.
                ExerciseManager.ExerciseMode exerciseMode = availableExercises[UnityEngine.Random.Range(0, availableExercises.Count )];
                int exerciseModeMaxDiff = saveProfile.m_exercises.GetExerciseMaxDifficulty(exerciseMode);
                // Each entry gets the chosen length, 0 as the third argument and the profile's
                // highest difficulty for that mode.
                ExerciseManager.Instance.PlayListAdd(exerciseMode, length, 0, exerciseModeMaxDiff);
            }

            // setup playlist PLAY
            Global.ms_doingPlayList = true;
            ExerciseManager.Instance.SetCurrentExerciseChallenge(null);	// no fixed challenge, so the difficulties are left open
            // The playlist flag and the null challenge are set before the first playlist game is
            // made current.
            ExerciseManager.Instance.PlayListSetCurrentGame();
        }
    }
}
