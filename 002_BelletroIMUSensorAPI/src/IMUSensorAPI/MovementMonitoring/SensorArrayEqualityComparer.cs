/*
 * Lets a dictionary keyed by ISensor arrays treat two arrays as the same key when they hold
 * sensors with equal Identifier values in the same order. This means arrays rebuilt from the same
 * sensors still reach a single entry.
 */
using System.Collections.Generic;
using Belletro.IMUSensorAPI.SensorControl.Controller.Sensor;

namespace Belletro.IMUSensorAPI.MovementMonitoring
{
    /// <summary>
    /// Needed to compare ISensor[] types during isolationRuleSet type of dictionaries
    /// </summary>
    public class SensorArrayEqualityComparer : IEqualityComparer<ISensor[]>
    {
        public bool Equals(ISensor[] x, ISensor[] y)
        {
            // A null on either side counts as unequal, including two nulls.
            if (x == null || y == null) return false;

            if (x.Length != y.Length)
            {
                return false;
            }

            for (int i = 0; i < x.Length; i++)
            {
                if (x[i].Identifier != y[i].Identifier)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Sums the character codes of all identifiers, so arrays equal under Equals always get the
        /// same hash. Reordered arrays such as [A, B] and [B, A] also get the same hash.
        /// </summary>
        public int GetHashCode(ISensor[] obj)
        {
            int sum = 0;

            for (int i = 0; i < obj.Length; i++)
            {
                if (!string.IsNullOrEmpty(obj[i].Identifier))
                {
                    char[] hashElements = obj[i].Identifier.ToCharArray();
                    foreach (char t in hashElements)
                    {
                        sum += t;
                    }
                }
            }
            return sum;
        }
    }
}
