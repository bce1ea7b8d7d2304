/*
 * Turns movement measurements into star scores from 0 to 5 for smoothness, isolation and accuracy.
 * CalculateMPIs passes each non-null input to a scorer. Smoothness and isolation share one
 * routine: it divides a precomputed mean by a level factor, maps the result onto five descending
 * thresholds, then removes stars for violations scaled by playing time. Accuracy first computes
 * its own mean as the average point-to-point distance between an ideal and a user path. It then
 * uses the same level and threshold mapping, without penalties. No state is kept between calls.
 */
using System;
using Belletro.Common.KinematicMath;

namespace Belletro.IMUSensorAPI.MPI
{
    public class MPICalculator
    {
        #region methods

        /// <summary>
        /// generates smoothness, isolation, accuracy score out of input data
        /// </summary>
        /// <param name="smoothnessScoreInputData"></param>
        /// <param name="isolationScoreInputData"></param>
        /// <param name="accuracyScoreInputData"></param>
        /// <returns>a container for all three scores</returns>
        public Scores CalculateMPIs(ScoreInputData smoothnessScoreInputData, ScoreInputData isolationScoreInputData, AccuracyScoreInputData accuracyScoreInputData)
        {
            // Scores starts with all three values null, so any input passed as null leaves its
            // score null rather than zero.
            var scores = new Scores();
            if (null != smoothnessScoreInputData)
            {
                // Passing true selects the smoothness level weighting (see mildThresholdFactor).
                scores.SmoothnessScore = this.GetSmoothnessOrIsolationScore(smoothnessScoreInputData, true);
            }
            if (null != isolationScoreInputData)
            {
                scores.IsolationScore = this.GetSmoothnessOrIsolationScore(isolationScoreInputData, false);
            }
            if (null != accuracyScoreInputData)
            {
                scores.AccuracyScore = this.GetAccuracyScore(accuracyScoreInputData);
            }

            return scores;
        }

        /// <summary>
        /// calculates the smoothness or isolation score depending on isSmoothness
        /// </summary>
        /// <param name="mpiScoreInputData"></param>
        /// <param name="isSmoothness">isolation if false</param>
        /// <returns>score, should be between 0-5</returns>
        internal int GetSmoothnessOrIsolationScore(ScoreInputData mpiScoreInputData, bool isSmoothness)
        {
            // This is the weight of Level in the divisor. For isolation it stays 0, which makes
            // level always 1, so only smoothness gets easier at higher levels.
            float mildThresholdFactor = 0f;
            if (isSmoothness)
            {
                mildThresholdFactor = 0.1f;
            }

            float timeBoni = 1;
            if (mpiScoreInputData.PlayingTime > 1)
            {
                // Longer sessions tolerate more violations: PlayingTime 4 gives 1.5, and 6 or more
                // reaches the cap of 2. Between 1 and 2 the factor is below 1 (1.5 gives 0.875).
                timeBoni = 0.5f + 0.25f * mpiScoreInputData.PlayingTime;
            }
            if (timeBoni > 2)
            {
                timeBoni = 2;
            }

            // For smoothness, Level 5 gives 0.9 + 0.5 = 1.4; Level 1 or less clamps to 1 and Level
            // 11 or more clamps to 2. For isolation this is always 1.
            float level = 1 - mildThresholdFactor + mildThresholdFactor * mpiScoreInputData.Level;
            if (level < 1)
                level = 1;

            if (level > 2)
                level = 2;

            // A higher level divides the mean by more, so the same measurement earns at least as
            // many stars.
            float devided = mpiScoreInputData.Mean / level;

            // The chain assumes StarThreshold1 to StarThreshold5 descend, so a smaller value
            // scores higher. With thresholds 5, 4, 3, 2, 1, a value of 2.5 is below 3 and at least
            // 2, giving 3 stars.
            int score;
            //Calculate the score with help of the thresholds
            if (devided >= mpiScoreInputData.Stars.StarThreshold1)
            {
                score = 0;
            }
            else if (devided < mpiScoreInputData.Stars.StarThreshold1 && devided >= mpiScoreInputData.Stars.StarThreshold2)
            {
                score = 1;
            }
            else if (devided < mpiScoreInputData.Stars.StarThreshold2 && devided >= mpiScoreInputData.Stars.StarThreshold3)
            {
                score = 2;
            }
            else if (devided < mpiScoreInputData.Stars.StarThreshold3 && devided >= mpiScoreInputData.Stars.StarThreshold4)
            {
                score = 3;
            }
            else if (devided < mpiScoreInputData.Stars.StarThreshold4 && devided >= mpiScoreInputData.Stars.StarThreshold5)
            {
                score = 4;
            }
            else
            {
                score = 5;
            }

            // The counts are int and timeBoni is float, so the penalties keep their fractions
            // here.
            var penaltyMild = mpiScoreInputData.ViolationCounterMild / timeBoni;
            var penaltyMedium = mpiScoreInputData.ViolationCounterMedium / timeBoni;
            var penaltySevere = mpiScoreInputData.ViolationCounterSevere / timeBoni;

            // Each whole multiple of the per-severity divisor costs one star. For example, 6 mild
            // violations over 1.5 give 4; with Mild 3 that is 1.33, truncated to one lost star.
            for (int i = 0; i < (int)(penaltyMild / mpiScoreInputData.Penalties.Mild); i++)
            {
                score--;
            }
            for (int i = 0; i < (int)(penaltyMedium / mpiScoreInputData.Penalties.Medium); i++)
            {
                score--;
            }
            for (int i = 0; i < (int)(penaltySevere / mpiScoreInputData.Penalties.Severe); i++)
            {
                score--;
            }

            // Penalties can push the score below zero; this floor keeps the result within 0 to 5.
            if(score < 0)
                score = 0;

            return score;
        }




        /// <summary>
        /// calculates the accuracy score 
        /// </summary>
        /// <param name="accuracyScoreInputData"></param>
        /// <returns>score, should be between 0-5</returns>
        internal int GetAccuracyScore(AccuracyScoreInputData accuracyScoreInputData)
        {
            // Points are compared by index, so both paths must be sampled in step. A length
            // mismatch returns -1 instead of a star count.
            if (accuracyScoreInputData.IdealPath.Length != accuracyScoreInputData.UserPath.Length)
            {
                return -1;
            }

            double sum = 0;
            for (int i = 0; i < accuracyScoreInputData.IdealPath.Length; i++)
            {
                double diffY = accuracyScoreInputData.IdealPath[i].Y - accuracyScoreInputData.UserPath[i].Y;
                double diffX = accuracyScoreInputData.IdealPath[i].X - accuracyScoreInputData.UserPath[i].X;
                // This is the Euclidean distance in the X/Y plane only.
                sum += Math.Sqrt(diffY * diffY + diffX * diffX);
            }

            float level;

            // This is the average deviation per point; for example, distances 1 and 3 give a mean
            // of 2.
            float mean = (float)(sum / accuracyScoreInputData.IdealPath.Length);

            // Uses the same level weighting as smoothness, with the factor fixed at 0.1.
            level = 0.9f + 0.1f * accuracyScoreInputData.Level;
            if (level < 1)
                level = 1;

            if (level > 2)
                level = 2;

            var devided = mean / level;

            int score;

            //calculate the score with help of the thresholds
            if (devided >= accuracyScoreInputData.Stars.StarThreshold1)
            {
                score = 0;
            }
            else if (devided < accuracyScoreInputData.Stars.StarThreshold1 && devided >= accuracyScoreInputData.Stars.StarThreshold2)
            {
                score = 1;
            }
            else if (devided < accuracyScoreInputData.Stars.StarThreshold2 && devided >= accuracyScoreInputData.Stars.StarThreshold3)
            {
                score = 2;
            }
            else if (devided < accuracyScoreInputData.Stars.StarThreshold3 && devided >= accuracyScoreInputData.Stars.StarThreshold4)
            {
                score = 3;
            }
            else if (devided < accuracyScoreInputData.Stars.StarThreshold4 && devided >= accuracyScoreInputData.Stars.StarThreshold5)
            {
                score = 4;
            }
            else
            {
                score = 5;
            }
            // No violation penalties apply to accuracy.
            return score;
        }
        #endregion
    }
}
