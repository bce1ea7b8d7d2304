/*
 * Turns score settings read from XML into the inputs the MPI calculator expects. Each public Map
 * method builds one result object. It fills star thresholds through an internal helper that places
 * each XML score entry into a slot by its star count. For smoothness and isolation, a second
 * helper copies the three penalty levels. Accuracy results carry star thresholds only, with no
 * penalties.
 */
using System.Collections.Generic;
using Belletro.IMUSensorAPI.MPI;
using MPIIsolationScore = Belletro.IMUSensorAPI.ValedoHome.Facade.MovementRestrictionsMovementBoxSubMovementModeMPIIsolationScore;

namespace Belletro.IMUSensorAPI.ValedoHome.Facade.MPICalculatorAdapter
{
    public class AdapterXmlToAPIClassMapper
    {
        /// <summary>
        /// The comparison is exact and case-sensitive, so "trunk" or "Trunk " returns false, and so
        /// does null.
        /// </summary>
        public bool IsScoringSensorTrunk(string scoringsensorname)
        {
            return scoringsensorname == "Trunk";
        }

        /// <summary>
        /// The result combines the star thresholds from the Score list with the mild, medium and
        /// severe penalties from the same XML element.
        /// </summary>
        public ScoreInputData MapMPISmoothness(MPISmoothness mpiFromXml)
        {
            var scoreData = new ScoreInputData();
            scoreData.Stars = MapSmoothnessScoresToStars(mpiFromXml.Score);
            scoreData.Penalties = MapSmoothnessPenalties(mpiFromXml);
            return scoreData;
        }

        public ScoreInputData MapMPIIsolation(MPIIsolation mpiFromXml)
        {
            var scoreData = new ScoreInputData();
            scoreData.Stars = MapIsolationScoresToStars(mpiFromXml.Score);
            scoreData.Penalties = MapIsolationPenalties(mpiFromXml);
            return scoreData;
        }

        /// <summary>
        /// Unlike the smoothness and isolation mappings, only Stars is set here, because the XML
        /// accuracy element supplies no penalties to copy.
        /// </summary>
        public AccuracyScoreInputData MapMPIAccuracy(MPIAccuracy mpiFromXml)
        {
            var scoreData = new AccuracyScoreInputData();
            scoreData.Stars = MapAccuracyScoresToStars(mpiFromXml.Score);
            return scoreData;
        }

        /// <summary>
        /// Each entry is placed by its stars value. An entry with stars 3 and value 0.7 sets
        /// StarThreshold3 to 0.7. Entries whose stars value is outside 1 to 5 are skipped. If two
        /// entries share a stars value, the later one overwrites the earlier. Thresholds with no
        /// matching entry keep whatever a new ScoreStars holds. A null list throws when the foreach
        /// starts.
        /// </summary>
        internal ScoreStars MapSmoothnessScoresToStars(List<MPISmoothnessScore> scores)
        {
            var starMapping = new ScoreStars();
            foreach (var score in scores)
            {
                switch (score.stars)
                {
                    case 1:
                        // The cast turns the XML value into the double that ScoreStars stores.
                        starMapping.StarThreshold1 = (double)score.value;
                        break;
                    case 2:
                        starMapping.StarThreshold2 = (double)score.value;
                        break;
                    case 3:
                        starMapping.StarThreshold3 = (double)score.value;
                        break;
                    case 4:
                        starMapping.StarThreshold4 = (double)score.value;
                        break;
                    case 5:
                        starMapping.StarThreshold5 = (double)score.value;
                        break;
                    default:
                        break;
                }
            }
            return starMapping;
        }

        /// <summary>
        /// The three penalty values are copied as they are, with no scaling or checks.
        /// </summary>
        internal PenaltyPoints MapSmoothnessPenalties(MPISmoothness smoothness)
        {
            return new PenaltyPoints
            {
                Mild = smoothness.penaltyMild,
                Medium = smoothness.penaltyMedium,
                Severe = smoothness.penaltySevere
            };
        }

        /// <summary>
        /// Works like MapSmoothnessScoresToStars but reads isolation score entries. The same rules
        /// apply for skipped, duplicate and missing star levels.
        /// </summary>
        internal ScoreStars MapIsolationScoresToStars(List<MPIIsolationScore> scores)
        {
            var starMapping = new ScoreStars();
            foreach (var score in scores)
            {
                switch (score.stars)
                {
                    case 1:
                        starMapping.StarThreshold1 = (double)score.value;
                        break;
                    case 2:
                        starMapping.StarThreshold2 = (double)score.value;
                        break;
                    case 3:
                        starMapping.StarThreshold3 = (double)score.value;
                        break;
                    case 4:
                        starMapping.StarThreshold4 = (double)score.value;
                        break;
                    case 5:
                        starMapping.StarThreshold5 = (double)score.value;
                        break;
                    default:
                        break;
                }
            }
            return starMapping;
        }

        internal PenaltyPoints MapIsolationPenalties(MPIIsolation isolation)
        {
            return new PenaltyPoints
            {
                Mild = isolation.penaltyMild,
                Medium = isolation.penaltyMedium,
                Severe = isolation.penaltySevere
            };
        }

        /// <summary>
        /// Works like the other star mappings for accuracy entries. Out-of-range star counts are
        /// skipped, and a later duplicate wins.
        /// </summary>
        internal ScoreStars MapAccuracyScoresToStars(List<MPIAccuracyScore> scores)
        {
            var starMapping = new ScoreStars();
            foreach (var score in scores)
            {
                switch (score.stars)
                {
                    case 1:
                        starMapping.StarThreshold1 = (double)score.value;
                        break;
                    case 2:
                        starMapping.StarThreshold2 = (double)score.value;
                        break;
                    case 3:
                        starMapping.StarThreshold3 = (double)score.value;
                        break;
                    case 4:
                        starMapping.StarThreshold4 = (double)score.value;
                        break;
                    case 5:
                        starMapping.StarThreshold5 = (double)score.value;
                        break;
                    default:
                        break;
                }
            }
            return starMapping;
        }
    }
}
