/*
 * Fills the side labels with the player's completed scores for the current exercise mode, highest
 * first. Scores are gathered in stored order from every session of the active save profile. The
 * last one is kept as the latest, and then the list is sorted. The label that shows the latest
 * score runs the action list on its first child. When that label is the top one, the new-highscore
 * action list runs as well.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ValedoHome
{
    /// <summary>
    /// Simply fills a list of labels at the side of the score history graph.
    /// </summary>
    public class ScoreHistoryListNGUI : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_NoDataLabel = null;

        [SerializeField]
        private GameObject m_NewHighscoreActionList = null;

        [SerializeField]
        private UILabel[] m_ScoreLabels = null;

        protected virtual void OnEnable()
        {
            List<uint> actualScores = new List<uint>();
            uint latestScore = 0U;

            ExerciseManager.ExerciseMode exerciseMode = ExerciseManager.Instance.CurrentExerciseMode;
            String exerciseName = exerciseMode.ToString();

            foreach (SaveSession session in SaveGameManager.Instance.ActiveSaveProfile.m_sessions)
            {
                foreach (SaveSessionGame game in session.m_sessionGames)
                {
                    if (!game.IsCountedAsCompleted())
                    {
                        continue;
                    }

                    if (game.m_gameName != exerciseName)
                    {
                        continue;
                    }

                    actualScores.Add(game.m_score);
                }
            }

            // If we have no data, hide all labels and show the no data label
            if (actualScores.Count == 0)
            {
                for (int index = 0; index < m_ScoreLabels.Length; ++index)
                {
                    m_NoDataLabel.SetActive(true);
                    m_ScoreLabels[index].gameObject.SetActive(false);
                }

                return;
            }

            m_NoDataLabel.SetActive(false);
            // The latest score is read before sorting, because the sort loses the stored order
            // that identifies it.
            latestScore = actualScores[actualScores.Count - 1];
            actualScores.Sort();

            for (int index = 0; index < m_ScoreLabels.Length; ++index)
            {
                // Counts down from the end of the ascending list. For example, sorted [50, 60, 80]
                // fills the labels with 80, 60, 50, and a fourth label gets empty text but keeps
                // its active state.
                int scoreIndex = actualScores.Count - index - 1;

                // If this label has no index, it's out of range and we just need to empty the label
                if (scoreIndex < 0)
                {
                    m_ScoreLabels[index].text = string.Empty;
                    continue;
                }

                uint score = actualScores[scoreIndex];

                m_ScoreLabels[index].gameObject.SetActive(true);
                m_ScoreLabels[index].text = score.ToString();

                // The match is by value, so every label showing a score equal to the latest one
                // triggers its effect. For example, a latest score of 80 lands on label 0 and also
                // fires the highscore list.
                if (score == latestScore && m_ScoreLabels[index].gameObject.transform.childCount > 0)
                {
                    ActionListManager.Execute(m_ScoreLabels[index].gameObject.transform.GetChild(0).gameObject, false, true);
                    if (index == 0 && m_NewHighscoreActionList != null)
                    {
                        ActionListManager.Execute(m_NewHighscoreActionList, false, true);
                    }
                }
            }
        }

    }
}
