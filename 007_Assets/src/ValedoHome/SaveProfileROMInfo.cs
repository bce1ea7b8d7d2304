/*
 * Stores range-of-motion test results for a profile: each test's pelvis and torso minimum and
 * maximum angles per axis, the running extremes, separate in-game ranges and a timestamped
 * history. SetROM is the entry point for a finished test; it replaces the current ranges, widens
 * the running extremes, appends a history entry, logs to analytics and resets the reminder date.
 * GetSensorROMMedian later reads only the history, filtered by age, to give a median minimum and
 * maximum for one sensor axis. SerializableVector3 is a three-float vector with index access, so
 * the per-axis loops and the median code can address x, y and z by number.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace ValedoHome
{
    [System.Serializable]
    public class SerializableVector3
    {
        // members
        public float x;
        public float y;
        public float z;

        // constructors
        public SerializableVector3()
        {
            x = 0.0f;
            y = 0.0f;
            z = 0.0f;
        }

        public SerializableVector3(float _x, float _y, float _z)
        {
            x = _x;
            y = _y;
            z = _z;
        }

        public static readonly SerializableVector3 zero = new SerializableVector3(0.0f, 0.0f, 0.0f);
        
        public override string ToString()
        {
            // Each doubled brace in the format prints a literal brace, so the vector (1, 2, 3)
            // prints as "{1} {2} {3}".
            return string.Format("{{{0}}} {{{1}}} {{{2}}}", this.x, this.y, this.z);
        }

        /// <summary>
        /// Index 0, 1 and 2 map to x, y and z, which lets the SetROM loop and the median code pick
        /// an axis by number; any other index throws IndexOutOfRangeException.
        /// </summary>
        public float this[long index]
        {
            get
            {
                switch (index) 
                {
                case 0: return x;
                case 1: return y;
                case 2: return z;
                default: throw new IndexOutOfRangeException();
                }
            }
            set
            {
                switch (index) 
                {
                case 0: x = value; break;
                case 1: y = value; break;
                case 2: z = value; break;
                default: throw new IndexOutOfRangeException();
                }
            }
        }

        // "+" operator overloading
        public static SerializableVector3 operator +(SerializableVector3 a, SerializableVector3 b)
        {
            return new SerializableVector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static SerializableVector3 operator *(SerializableVector3 a, float f)
        {
            return new SerializableVector3(a.x * f, a.y * f, a.z * f);
        }

        public static SerializableVector3 operator /(SerializableVector3 a, float f)
        {
            return new SerializableVector3(a.x / f, a.y / f, a.z / f);
        }
    }

    [System.Serializable]
    public class RangeOfMotion
    {
        public SerializableVector3 m_minAngles = new SerializableVector3();
        public SerializableVector3 m_maxAngles = new SerializableVector3();
    }

    /// <summary>
    /// One entry in the ROM test history.
    /// </summary>
    [SerializeAll]
    public class SaveProfileROMHistoryInfo
    {
        public DateTime m_timeStamp;
        /// <summary>
        /// Each history entry holds its own pelvis and torso ranges; SetROM replaces these defaults
        /// with the objects it was given.
        /// </summary>
        public RangeOfMotion m_pelvisROM = new RangeOfMotion();
        public RangeOfMotion m_torsoROM = new RangeOfMotion();
    }

    /// <summary>
    /// This class stores ROM information.
    /// </summary>
    [SerializeAll]
	public class SaveProfileROMInfo
	{
        // Public Members
        /// <summary>
        /// History of ROM.
        /// </summary>
        public List<SaveProfileROMHistoryInfo> m_romHistory = new List<SaveProfileROMHistoryInfo>();

        /// <summary>
        /// Date the user was last reminded to perform ROM test.
        /// </summary>
        public DateTime m_lastRemindDate = DateTime.MinValue;

        //  PUBLIC

        /// <summary>
        /// Constructor.
        /// </summary>
		public SaveProfileROMInfo()
		{
            // do nothing
		}

        /// <summary>
        /// Sets the ROM.
        /// </summary>
        public void SetROM(RangeOfMotion pelvisROM, RangeOfMotion torsoROM)
        {
            // The passed objects are stored by reference, and the same instances go into the
            // history entry below, so a later change to either RangeOfMotion shows up in both
            // places.
            m_pelvisROM = pelvisROM;
            m_torsoROM = torsoROM;

            // Each axis widens the running extremes independently: max keeps the larger angle and
            // min the smaller. Because the extremes start as zero vectors, a test with max 20 and
            // min 5 on an axis leaves max at 20 but min at 0.
            for (int indexAxis = 0; indexAxis <= 2; ++indexAxis)
            {
                m_pelvisMaxROM.m_maxAngles[indexAxis] = Mathf.Max(m_pelvisROM.m_maxAngles[indexAxis], m_pelvisMaxROM.m_maxAngles[indexAxis]);
                m_pelvisMaxROM.m_minAngles[indexAxis] = Mathf.Min(m_pelvisROM.m_minAngles[indexAxis], m_pelvisMaxROM.m_minAngles[indexAxis]);
                m_torsoMaxROM.m_maxAngles[indexAxis] = Mathf.Max(m_torsoROM.m_maxAngles[indexAxis], m_torsoMaxROM.m_maxAngles[indexAxis]);
                m_torsoMaxROM.m_minAngles[indexAxis] = Mathf.Min(m_torsoROM.m_minAngles[indexAxis], m_torsoMaxROM.m_minAngles[indexAxis]);
            }

            SaveProfileROMHistoryInfo historyInfo = new SaveProfileROMHistoryInfo();
            historyInfo.m_pelvisROM = pelvisROM;
            historyInfo.m_torsoROM = torsoROM;
            historyInfo.m_timeStamp = DateTime.Now;

            m_romHistory.Add(historyInfo);

            AnalyticsManager.Instance.LogROMEvent(pelvisROM, torsoROM);

            // Resetting to MinValue clears the remembered reminder date once a test has been
            // recorded.
            m_lastRemindDate = DateTime.MinValue;
        }

        public void SetROMInGame(ExerciseManager.SensorType sensorType, RangeOfMotion rom)
        {
            // Any sensor type other than Pelvis is stored as the torso range.
            if (sensorType == ExerciseManager.SensorType.Pelvis)
            {
                m_pelvisROMInGame = rom;
            }
            else
            {
                m_torsoROMInGame = rom;
            }
        }

        /// <summary>
        /// Gets the sensor ROM.
        /// </summary>
        public RangeOfMotion GetSensorROM(ExerciseManager.SensorType sensorType, bool inGame)
        {
            if (inGame)
            {
                return sensorType == ExerciseManager.SensorType.Pelvis ? m_pelvisROMInGame : m_torsoROMInGame;
            }
            else
            {
                return sensorType == ExerciseManager.SensorType.Pelvis ? m_pelvisROM : m_torsoROM;
            }
        }

        /// <summary>
        /// Gets the max sensor ROM.
        /// </summary>
        public RangeOfMotion GetSensorROMMax(ExerciseManager.SensorType sensorType)
        {
            // Returns the running extremes built up across SetROM calls, not the result of a
            // single test.
            return sensorType == ExerciseManager.SensorType.Pelvis ? m_pelvisMaxROM : m_torsoMaxROM;
        }

        /// <summary>
        /// Gets the ROM median.
        /// </summary>
        public Vector2 GetSensorROMMedian(ExerciseManager.SensorType sensorType, ExerciseManager.SensorAxisType sensorAxis, int numDays)
        {
            List<float> minAnglesMedian = new List<float>(m_romHistory.Count);
            List<float> maxAnglesMedian = new List<float>(m_romHistory.Count);
            DateTime timeNow = DateTime.Now;
            foreach (SaveProfileROMHistoryInfo entry in m_romHistory)
            {
                TimeSpan timeDifference = timeNow - entry.m_timeStamp;
                // A numDays of zero or less disables the age filter and uses the whole history;
                // otherwise entries older than numDays days, counting fractional days, are
                // skipped.
                if ((numDays > 0) && (timeDifference.TotalDays > numDays))
                {
                    continue; // skip
                }

                if (sensorType == ExerciseManager.SensorType.Pelvis)
                {
                    // The axis enum value is used as the vector index, so it must be 0, 1 or 2 or
                    // the indexer throws.
                    minAnglesMedian.Add(entry.m_pelvisROM.m_minAngles[(int)sensorAxis]);
                    maxAnglesMedian.Add(entry.m_pelvisROM.m_maxAngles[(int)sensorAxis]);
                }
                else
                {
                    minAnglesMedian.Add(entry.m_torsoROM.m_minAngles[(int)sensorAxis]);
                    maxAnglesMedian.Add(entry.m_torsoROM.m_maxAngles[(int)sensorAxis]);
                }
            }

            // The minimum and maximum lists are sorted independently, so the two medians may come
            // from different history entries.
            minAnglesMedian.Sort();
            maxAnglesMedian.Sort();

            // Component 0 holds the median minimum angle and component 1 the median maximum angle.
            Vector2 result = new Vector2(0.0f, 0.0f);
            // protect against empty lists
            if (minAnglesMedian.Count == 0)
            {
                // With no matching entries the result is (0, 0).
                return result;
            }

            int middleIndex = minAnglesMedian.Count;
            int middle = middleIndex / 2;
            // An even count averages the two middle values: for 4 sorted values [1, 2, 3, 4],
            // middle is 2 and the result is (3 + 2) * 0.5 = 2.5. An odd count of 3 takes index 1
            // directly.
            if ((middleIndex & 0x01) == 0)
            {
                result[0] = (minAnglesMedian[middle] + minAnglesMedian[middle - 1]) * 0.5f;
                result[1] = (maxAnglesMedian[middle] + maxAnglesMedian[middle - 1]) * 0.5f;
            }
            else
            {
                result[0] = minAnglesMedian[middle];
                result[1] = maxAnglesMedian[middle];
            }

            return result;
        }
        
        // PRIVATE: members
        /// <summary>
        /// ROM for the pelvis.
        /// </summary>
		private RangeOfMotion m_pelvisROM = new RangeOfMotion();

        /// <summary>
        /// ROM for the torso.
        /// </summary>
		private RangeOfMotion m_torsoROM = new RangeOfMotion();

        /// <summary>
        /// Max ROM for the pelvis.
        /// </summary>
        private RangeOfMotion m_pelvisMaxROM = new RangeOfMotion();

        /// <summary>
        /// Max ROM for the torso.
        /// </summary>
        private RangeOfMotion m_torsoMaxROM = new RangeOfMotion();

        /// <summary>
        /// ROM for the pelvis during a game.
        /// </summary>
        private RangeOfMotion m_pelvisROMInGame = new RangeOfMotion();

        /// <summary>
        /// ROM for the torso during a game.
        /// </summary>
        private RangeOfMotion m_torsoROMInGame = new RangeOfMotion();
    }
}
