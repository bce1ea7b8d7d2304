/*
 * Turns an int into its 32 bits as booleans, lowest bit first, so 5 gives true, false, true and
 * then 29 false.
 */
using System.Collections;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Belletro.IMUSensorAPI.Android.SensorControl.CSharpWrapper.Helpers
{
    public static class IntToBooleanArrayConverter
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool[] ConvertToBools(int i)
        {
            var bits = new BitArray(new[] { i });
            return bits.Cast<bool>().ToArray();
        }
    }
}
