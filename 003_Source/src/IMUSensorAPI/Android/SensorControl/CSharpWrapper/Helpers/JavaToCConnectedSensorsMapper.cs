/*
 * Keeps a caller-owned C# sensor list in step with a dictionary of Java sensor objects keyed by
 * identifier. MapJavaListToCList first adds an AndroidSensor for each key the list lacks, then
 * removes list entries whose identifier is no longer a key. Sensors already in the list are kept,
 * not rebuilt. The helpers find sensors by identifier with linear scans.
 */
using System.Collections.Generic;
using System.Linq;
using Belletro.IMUSensorAPI.SensorControl.Controller.Sensor;
using UnityEngine;
using System.Runtime.CompilerServices;

namespace Belletro.IMUSensorAPI.Android.SensorControl.CSharpWrapper.Helpers
{
    public class JavaToCConnectedSensorsMapper
    {
        /// <summary>
        /// Maps the contents of a dictionary of Java sensor objects to a C# list of sensors.
        /// </summary>
        /// <param name="javaSensorList">The dictionary with the Java sensor objects.</param>
        /// <param name="cSensorsList">The C# list of sensors to update.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void MapJavaListToCList(Dictionary<string, AndroidJavaObject> javaSensorList, ref List<ISensor> cSensorsList)
        {
            foreach (var key in javaSensorList.Keys)
            {
                if (!AlreadyContainsIdentifier(cSensorsList, key))
                {
                    cSensorsList.Add(new AndroidSensor(javaSensorList[key]) { Identifier = key });
                }
            }

            // Stale identifiers are collected first and removed afterwards, because removing
            // inside the index loop would shift later entries and skip some of them.
            var list = new List<string>();

            for (int i = 0; i < cSensorsList.Count; i++)
            {
                if (!javaSensorList.Keys.Contains(cSensorsList[i].Identifier))
                {
                    list.Add(cSensorsList[i].Identifier);
                }
            }

            foreach (var item in list)
            {
                // The position is searched again for each identifier, since every earlier RemoveAt
                // shifts the indexes that follow it.
                var pos = GetPositionOfObjectWithValue(cSensorsList, item);
                cSensorsList.RemoveAt(pos);
            }

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool AlreadyContainsIdentifier(List<ISensor> cSensorsList, object key)
        {
            bool ret = false;
            foreach (var sensor in cSensorsList)
            {
                // The key is cast to string, so the comparison is by string value and not by
                // reference.
                if (sensor.Identifier == (string)key)
                {
                    ret = true;
                    break;
                }
            }

            return ret;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int GetPositionOfObjectWithValue(List<ISensor> cSensorsList, object key)
        {
            for (int i = 0; i < cSensorsList.Count; i++)
            {
                if (cSensorsList[i].Identifier == (string)key)
                {
                    return i;
                }
            }

            // Reached only when no entry has the identifier. In MapJavaListToCList the identifiers
            // come from the list itself, so a match is present.
            throw new KeyNotFoundException("Key not found");
        }

    }
}
