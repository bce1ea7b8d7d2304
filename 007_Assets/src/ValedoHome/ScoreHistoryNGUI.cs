/*
 * Plots the active profile's completed scores for the current exercise mode as a line graph. It is
 * redrawn on enable and whenever the exercise mode changes. UpdateScoreHistory removes the
 * previous sprites and collects the scores. It adds at most maxNumberOfScoresToShow of the newest
 * as auto-positioned points and adjusts the bounds. It then lets the base class draw and places a
 * best-score marker. The collected list starts with a copy of the first score, flagged as fake so
 * it gets a line but no point sprite.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValedoHome
{
    /// <summary>
    /// Generates a score history graph using the provided scores of the current player
    /// on the current exercise mode.
    /// </summary>
    public class ScoreHistoryNGUI : GraphNGUI
    {
        [SerializeField]
        private GameObject m_bestScoreGraphic = default(GameObject);
        [SerializeField]
        private GameObject m_bestScoreLineGraphic = default(GameObject);

        [SerializeField]
        private int maxNumberOfScoresToShow = 10;
        [SerializeField, Tooltip("The minimum height is always the very first score that was achieved multiplied by this factor.")]
        private int m_minimumHeightInitialScoreFactor = 2;

        /// <summary>
        /// Fake points get no point sprite, but the base class still draws lines to them.
        /// </summary>
        protected override bool ShouldPlacePointGraphic(Graph.DataPoint point)
        {
            if (point.FakeData)
            { 
                return false;
            }

            return base.ShouldPlacePointGraphic(point);
        }

        private void OnExerciseModeChanged(ExerciseManager.ExerciseMode exerciseMode)
        {
            UpdateScoreHistory();
        }

        /// <summary>
        /// Pairs with the subscription in OnEnable, so a disabled graph stops redrawing.
        /// </summary>
        protected virtual void OnDisable()
        {
            ExerciseManager.Instance.OnExerciseModeChanged -= OnExerciseModeChanged;
        }

        protected virtual void OnEnable()
        {
            ExerciseManager.Instance.OnExerciseModeChanged += OnExerciseModeChanged;
            UpdateScoreHistory();
        }

        /// <summary>
        /// The first matching score is added twice, so index 0 holds a copy and index 1 holds the
        /// real first score. bestScoreIndex records the index the new best is about to take. For
        /// example, scores 40, 70, 50 give [40, 40, 70, 50], with the best, 70, at index 2. If
        /// every score is 0, the index stays -1.
        /// </summary>
        private List<uint> GetAllScores(ref List<uint> result, ref int bestScoreIndex, ref uint bestScore)
        {
            ExerciseManager.ExerciseMode exerciseMode = ExerciseManager.Instance.CurrentExerciseMode;

            foreach (SaveSession session in SaveGameManager.Instance.ActiveSaveProfile.m_sessions)
            {
                foreach (SaveSessionGame game in session.m_sessionGames)
                {
                    if (!game.IsCountedAsCompleted())
                    {
                        continue;
                    }

                    if (game.m_gameName != exerciseMode.ToString())
                    {
                        continue;
                    }

                    if (result.Count == 0)
                    {
                        result.Add(game.m_score);
                    }

                    if (game.m_score > bestScore)
                    {
                        bestScore = game.m_score;
                        bestScoreIndex = result.Count;
                    }

                    result.Add(game.m_score);
                }
            }

            return result;
        }


        /// <summary>
        /// A best score inside the shown window gets the marker on its own point. A best score that
        /// has scrolled out is marked at X=1, the leftmost shown column, and the line graphic is
        /// activated.
        /// </summary>
        private void PlaceHighscoreGraphics(Graph graph, int bestScoreIndex, uint bestScore, int firstIndexToShow)
        {
            if (bestScoreIndex != -1)
            {
                if (bestScoreIndex >= firstIndexToShow)
                {
                    m_bestScoreLineGraphic.SetActive(false);
                    PlaceGraphic(m_bestScoreGraphic, graph.GetDataPoint(bestScoreIndex - firstIndexToShow));
                }
                else
                {
                    //Place a line graphic to mark the 'out of bounds' position of the best score 
                    m_bestScoreLineGraphic.SetActive(true);
                    m_bestScoreGraphic.transform.localPosition = GraphValueToLocalSpace(1.0f, bestScore);
                    PlaceGraphic(m_bestScoreGraphic, 1.0f, bestScore);
                }
            }
        }


        /// <summary>
        /// For example, with 3 points at X 1 to 3 and 10 scores to show, MaxX becomes 10, so the
        /// points fill only the left part. The count check below guarantees that allScores[1]
        /// exists. For example, a first score of 40 with factor 2 raises MaxY to at least 80.
        /// </summary>
        private void AdjustBoundsBasedOnScore(Graph graph, int bestScoreIndex, uint bestScore, ref List<uint> allScores)
        {
            if (bestScoreIndex != -1)
            {
                if (bestScore > graph.MaxY)
                {
                    graph.MaxY = bestScore;
                }
            }

            if (graph.MaxX < maxNumberOfScoresToShow)
            {
                graph.MaxX = maxNumberOfScoresToShow;
            }

            graph.MinY = 0.0f;

            // Take the first (initial) score and determine a minimum height for the graph
            // based on that value times a configured factor. This prevents the graph to compensate
            // based on a score that is more than twice as low as the initial score.
            if (graph.GetDataPointCount() > 1)
            {
                uint minimumHeight = allScores[1] * (uint)m_minimumHeightInitialScoreFactor;
                if (graph.MaxY < minimumHeight)
                {
                    graph.MaxY = minimumHeight;
                }
            }
        }


        private void UpdateScoreHistory()
        {
            RemoveOldGraphics();

            Graph graph = new Graph();

            List<uint> allScores = new List<uint>();
            int bestScoreIndex = -1;
            uint bestScore = 0;
            GetAllScores(ref allScores, ref bestScoreIndex, ref bestScore);

            // For example, 13 entries with 10 to show start at index 3, so the fake copy at index
            // 0 is plotted only when the whole list fits.
            int firstIndexToShow = Mathf.Max(0, allScores.Count - maxNumberOfScoresToShow);

            for (int i = firstIndexToShow; i < allScores.Count; ++i)
            {
                bool fakeData = i == 0;
                graph.AddDataPoint(allScores[i], fakeData, false);
            }

            AdjustBoundsBasedOnScore(graph, bestScoreIndex, bestScore, ref allScores);
            Initialize(graph);

            PlaceHighscoreGraphics(graph, bestScoreIndex, bestScore, firstIndexToShow);
        }
    }
}
