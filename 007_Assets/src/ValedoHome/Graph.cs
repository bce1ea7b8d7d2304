/*
 * Stores two-dimensional data points and works out their bounds only when asked. Points are added
 * either with an explicit X or with an X that advances automatically. Every add marks the sort
 * order and the bounds as stale. When auto-sorting is on, reading a point first sorts the list by
 * X. Reading a bound recalculates the bounds only if they are stale. The fake and invisible flags
 * on each point are carried along for the drawing code and are never read here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ValedoHome
{
    /// <summary>
    /// Represents and generates a graph.
    /// </summary>
    public class Graph
    {
        /// <summary>
        /// An immutable point value. Ordering compares X only, so two points with equal X compare
        /// as equal, and List.Sort, which is unstable, may leave them in either order.
        /// </summary>
        public struct DataPoint : IComparable<DataPoint>
        {
            private float m_x;
            private float m_y;

            private bool m_fakeData;
            private bool m_isInvisible;

            public DataPoint(float x, float y)
            {
                m_x = x;
                m_y = y;
                m_fakeData = false;
                m_isInvisible = false;
            }

            public DataPoint(float x, float y, bool fakeData)
            {
                m_x = x;
                m_y = y;
                m_fakeData = fakeData;
                m_isInvisible = false;
            }

            public DataPoint(float x, float y, bool fakeData, bool isInvisible)
            {
                m_x = x;
                m_y = y;
                m_fakeData = fakeData;
                m_isInvisible = isInvisible;
            }

            public float X
            {
                get
                {
                    return m_x;
                }
            }

            public float Y
            {
                get
                {
                    return m_y;
                }
            }

            public bool FakeData
            {
                get
                {
                    return m_fakeData;
                }
            }

            public bool IsInvisiblePoint
            {
                get
                {
                    return m_isInvisible;
                }
            }

            /// <summary>
            /// The result comes from X alone and Y never breaks a tie. For example, (2,5) against
            /// (3,1) gives -1.
            /// </summary>
            public int CompareTo(DataPoint other)
            {
                if (X > other.X)
                {
                    return 1;
                }
                if (X < other.X)
                {
                    return -1;
                }
                return 0;
            }
        }

        /// <summary>
        /// This is the step between auto-incremented X positions. With 1.0, the first auto point
        /// sits at X=1 and the next at X=2.
        /// </summary>
        public const float AUTO_INCREMENT_OFFSET = 1.0f;
        private float m_autoIncrementPosition = 0.0f;

        /// <summary>
        /// These starting values make the first point examined replace each bound. float.MinValue
        /// is the most negative float. With no points they stay as they are, so MinX is greater
        /// than MaxX.
        /// </summary>
        private float m_minX = float.MaxValue, m_maxX = float.MinValue, m_minY = float.MaxValue, m_maxY = float.MinValue;
        /// <summary>
        /// Both flags start true and every add sets them again, so the first read always does the
        /// work.
        /// </summary>
        private bool m_boundsOutOfDate = true;
        private bool m_dataNotYetSorted = true;

        /// <summary>
        /// When true, every GetDataPoint call sorts the list by X before indexing into it.
        /// </summary>
        private bool m_autoSort = true;

        private List<DataPoint> m_dataPoints = new List<DataPoint>();


        public Graph()
        {
        }

        public Graph(bool autoSort)
        {
            m_autoSort = autoSort;
        }


        /// <summary>
        /// Reading a bound recalculates first if the bounds are stale. Writing stores the value and
        /// leaves the stale flag alone. Because recalculation only widens, a written bound survives
        /// unless a point lies beyond it. For example, with points whose Y runs from 40 to 90,
        /// setting MinY to 0 keeps MinY at 0.
        /// </summary>
        public float MinX
        {
            get 
            {
                CalculateBounds();
                return m_minX; 
            }
            set { m_minX = value; }
        }

        public float MaxX
        {
            get 
            {
                CalculateBounds();
                return m_maxX; 
            }
            set { m_maxX = value; }
        }

        public float MinY
        {
            get 
            {
                CalculateBounds();
                return m_minY;
            }
            set { m_minY = value; }
        }

        public float MaxY
        {
            get 
            {
                CalculateBounds(); 
                return m_maxY; 
            }
            set { m_maxY = value; }
        }


        /// <summary>
        /// Widens the stored bounds to cover every point without first resetting them, so bounds
        /// never shrink and manually set values persist. Reading through GetDataPoint may also sort
        /// the list, which does not change the result.
        /// </summary>
        public void CalculateBounds()
        {
            if (!m_boundsOutOfDate)
            {
                return;
            }

            for (int i = 0; i < GetDataPointCount(); ++i)
            {
                DataPoint point = GetDataPoint(i);

                if (point.X < m_minX) { m_minX = point.X; }
                if (point.Y < m_minY) { m_minY = point.Y; }
                if (point.X > m_maxX) { m_maxX = point.X; }
                if (point.Y > m_maxY) { m_maxY = point.Y; }
            }

            m_boundsOutOfDate = false;
        }

        public void AddDataPoint(float x, float y, bool fakeData, bool isInvisibleDataPoint)
        {
            m_dataPoints.Add(new DataPoint(x, y, fakeData, isInvisibleDataPoint));
            m_boundsOutOfDate = true;
            m_dataNotYetSorted = true;
        }

        public void AddDataPoint(float x, float y)
        {
            AddDataPoint(x, y, false, false);
        }

        public void Sort()
        {
            if (!m_dataNotYetSorted)
            {
                return;
            }

            m_dataPoints.Sort();
            m_dataNotYetSorted = false;
        }


        /// <summary>
        /// Explicit-X adds do not move this counter, so mixing the two styles can interleave X
        /// values. For example, two auto adds followed by an explicit X of 1.5 read back sorted as
        /// 1, 1.5, 2.
        /// </summary>
        public void AddDataPoint(float y, bool fakeData, bool isInvisibleDataPoint)
        {
            //We add the offset here because the first data point should not start
            //at 0,something by default. It should start at 1,something.
            m_autoIncrementPosition += AUTO_INCREMENT_OFFSET;
            AddDataPoint(m_autoIncrementPosition, y, fakeData, isInvisibleDataPoint);
        }

        public void AddDataPoint(float y)
        {
            AddDataPoint(y, false, false);
        }

        public void AddInvisibleDataPoint(float y)
        {
            AddDataPoint(y, false, true);
        }

        /// <summary>
        /// The index is checked before sorting. After the sort, the index refers to X order rather
        /// than insertion order.
        /// </summary>
        public DataPoint GetDataPoint(int index)
        {
            if (index < 0 || index >= GetDataPointCount())
            {
                throw new IndexOutOfRangeException("Point number " + index + " was requested but the graph has " + GetDataPointCount() + " points.");
            }

            if (m_autoSort)
            {
                Sort();
            }

            return m_dataPoints[index];
        }


        public int GetDataPointCount()
        {
            return m_dataPoints.Count;
        }


        public void LogContents()
        {
            Debug.Log("The graph has " + GetDataPointCount() + " data points and its bounds are " + MinX + " " + MaxX + " " + MinY + " " + MaxY + ":");
            for (int i = 0; i < GetDataPointCount(); ++i)
            {
                Debug.Log("\t" + GetDataPoint(i).X + " ," + GetDataPoint(i).Y);
            }
        }
    }
}
