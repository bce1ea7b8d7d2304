/*
 * Pairs a sensor identifier with the signal strength reported for it in a scan. Both values are
 * stored in readonly fields that only the constructors assign.
 */
using System;

using UnityEngine;
using System.Runtime.CompilerServices;

namespace Belletro.IMUSensorAPI.Android.SensorControl.CSharpWrapper
{
    /// <summary>
    /// Struct that holds the sensor identifier and the RSSI value (received signal strength indicator) from a scan operation.
    /// </summary>
    public class IdRssiSensorPair
    {
        private readonly string id;
        private readonly Int32 rssi;

        /// <summary>
        /// Leaves Id null and Rssi zero.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IdRssiSensorPair()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IdRssiSensorPair(string id, Int32 rssi)
        {
            this.id = id;
            this.rssi = rssi;
        }

        /// <summary>
        /// Id and Rssi return the readonly fields. Their private setters have empty bodies, so
        /// assigning through them stores nothing.
        /// </summary>
        public string Id
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return id;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set {
            }
        }

        public Int32 Rssi
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return rssi;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set {
            }
        }
    }
}
