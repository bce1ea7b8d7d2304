/*
 * Treats a level as newly low when it is below the threshold and differs from any stored level for
 * that id. With threshold 20 and stored 15, a new 15 gives false and a new 10 gives true.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Belletro.IMUSensorAPI.Android.SensorControl.CSharpWrapper.Helpers
{
    public class LowLevelChecker
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsLevelLowAndChanged(IDictionary<string, int> oldLevels, string id, int newLevel, int lowThreshold)
        {
            if (oldLevels.ContainsKey(id))
            {
                var oldLevel = oldLevels[id];
                return newLevel != oldLevel && newLevel < lowThreshold;
            }
            return newLevel < lowThreshold;
        }
    }
}
