using System;
using UnityEngine;

namespace ValedoHome
{
    /// Holds the vertical sync count to use per iOS device.
    [AddComponentMenu("ValedoHome/Misc/iOSFrameRateSetter")]
    public class iOSFrameRateSetter : MonoBehaviour
    {
        /// As many elements as iPhoneGenerations declared. Set the
        /// QualitySettings.vSyncCount value for each iOS device when on.
        [AutoSizeArrayByEnum(typeof(iPhoneGeneration))]
        public int[] m_iOSVSyncCount = new int[Enum.GetValues(typeof(iPhoneGeneration)).Length];

        /// The known iOS device generations.
        public enum iPhoneGeneration
        {
            /// <summary>
            /// m_iOSVSyncCount is sized by the count of these members (24), so entries follow
            /// member order.
            /// </summary>
            Unknown = 0,
            iPhone = 1,
            iPhone3G = 2,
            iPhone3GS = 3,
            iPodTouch1Gen = 4,
            iPodTouch2Gen = 5,
            iPodTouch3Gen = 6,
            iPad1Gen = 7,
            iPhone4 = 8,
            iPodTouch4Gen = 9,
            iPad2Gen = 10,
            iPhone4S = 11,
            iPad3Gen = 12,
            iPhone5 = 13,
            iPodTouch5Gen = 14,
            iPadMini1Gen = 15,
            iPad4Gen = 16,
            iPhone5C = 17,
            iPhone5S = 18,
            iPad5Gen = 19,
            iPadMini2Gen = 20,
            /// <summary>
            /// These values exceed the array length of 24 and cannot be used as direct indices.
            /// </summary>
            iPhoneUnknown = 10001,
            iPadUnknown = 10002,
            iPodTouchUnknown = 10003,
        }
    }
}
