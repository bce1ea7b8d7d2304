/*
 * Draws a Graph inside a UI widget by cloning hidden template sprites. It places one point sprite
 * per data point and one line sprite joining each consecutive pair. Values are first mapped to a
 * 0–1 range from the graph's bounds, then scaled by the target area's size. Initialize stores the
 * graph and builds the sprites. Every clone is recorded so OffsetGraphics can shift it and
 * RemoveOldGraphics can destroy it, and callers must call RemoveOldGraphics before drawing again.
 * Subclasses can skip point sprites through ShouldPlacePointGraphic.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValedoHome
{
    /// <summary>
    /// Generates a graph from a given graph definition and the allowed 
    /// area within which the graph should be shown.
    /// The allowed area and shown graph are expected to be UI sprites.
    /// </summary>
    public class GraphNGUI : MonoBehaviour
    {
        [SerializeField]
        private UIWidget m_targetArea;
        [SerializeField]
        private UISprite m_pointGraphic;
        [SerializeField]
        private UISprite m_invisiblePointGraphic;
        [SerializeField]
        private UISprite m_lineGraphic;
        [SerializeField]
        private UILabel m_noDataWarning;

        /// <summary>
        /// Initialize sets this field, and every value mapping reads its bounds, so it must be set
        /// before any graphic is placed.
        /// </summary>
        protected Graph m_graph;
        /// <summary>
        /// Holds every clone made by PlaceGraphic until RemoveOldGraphics clears them.
        /// </summary>
        private List<GameObject> m_instantiatedGraphics = new List<GameObject>();

        public UIWidget M_targetArea
        {
            get
            {
                return m_targetArea;
            }
        }


        private Vector3 GraphSpaceToLocalSpace(Vector3 graphSpace) {
            return new Vector3(
                graphSpace.x * m_targetArea.localSize.x,
                graphSpace.y * m_targetArea.localSize.y,
                0.0f);
        }
        
        /// <summary>
        /// Normalizes against the graph's bounds. For example, x=4 with MinX 1 and MaxX 10 gives
        /// 3/9, about 0.33. The span has a floor of 0.01 so that a graph whose values are all equal
        /// does not divide by zero.
        /// </summary>
        protected Vector3 GraphValueToGraphSpace(float x, float y)
        {
            return new Vector3(
                (x - m_graph.MinX) / Mathf.Max(m_graph.MaxX - m_graph.MinX, 0.01f),
                (y - m_graph.MinY) / Mathf.Max(m_graph.MaxY - m_graph.MinY, 0.01f),
                0.0f);
        }

        protected Vector3 GraphValueToLocalSpace(float x, float y)
        {
            return GraphSpaceToLocalSpace(GraphValueToGraphSpace(x, y));
        }
        
        /// <summary>
        /// Parents the clone to the target area and divides the template's scale by the area's own
        /// scale, which cancels that scale. The clone is activated because Awake hides the
        /// templates.
        /// </summary>
        protected UISprite PlaceGraphic(GameObject template, float x, float y)
        {
            GameObject instance = Instantiate(template) as GameObject;

            instance.SetActive(true);

            instance.transform.parent = m_targetArea.cachedTransform;
            instance.transform.localScale = new Vector3(template.transform.localScale.x / m_targetArea.cachedTransform.localScale.x, 
                template.transform.localScale.y / m_targetArea.cachedTransform.localScale.y, 1.0f);
            instance.transform.localRotation = Quaternion.identity;
            instance.transform.localPosition = GraphValueToLocalSpace(x, y);

            m_instantiatedGraphics.Add(instance);

            return instance.GetComponent<UISprite>();
        }
        
        protected UISprite PlaceGraphic(GameObject template, Graph.DataPoint dataPoint)
        {
            return PlaceGraphic(template, dataPoint.X, dataPoint.Y);
        }


        private void PlacePointGraphic(Graph.DataPoint dataPoint)
        {
            // Falls back to the ordinary point sprite when no invisible-point template is
            // assigned.
            if (dataPoint.IsInvisiblePoint && m_invisiblePointGraphic != null)
            {
                PlaceGraphic(m_invisiblePointGraphic.gameObject, dataPoint);
            }
            else
            {
                PlaceGraphic(m_pointGraphic.gameObject, dataPoint);
            }       
        }
        
        /// <summary>
        /// Places the sprite at the first point, turns it toward the second, and sets its width to
        /// the distance between them in local units. For example, (0,0) to (30,40) gives an angle
        /// of 53.13° and a width of 50.
        /// </summary>
        private void PlaceLineGraphic(Graph.DataPoint dataPoint1, Graph.DataPoint dataPoint2)
        {
            UISprite uiSprite = PlaceGraphic(m_lineGraphic.gameObject, dataPoint1);
            
            Vector3 position1 = GraphValueToLocalSpace(dataPoint1.X, dataPoint1.Y);
            Vector3 position2 = GraphValueToLocalSpace(dataPoint2.X, dataPoint2.Y);

            float angle = Mathf.Atan2(position2.y - position1.y, position2.x - position1.x) * Mathf.Rad2Deg;
            uiSprite.cachedTransform.localRotation = Quaternion.Euler(0f, 0f, angle);
            uiSprite.width = Mathf.RoundToInt(Vector3.Distance(position1, position2));
        }
        
        protected virtual bool ShouldPlacePointGraphic(Graph.DataPoint point)
        {
            return true;
        }


        /// <summary>
        /// A line is drawn for every pair with i&gt;0, whether or not either point got a sprite, so
        /// skipped points stay connected.
        /// </summary>
        private void CreateGraphics()
        {
            for (int i = 0; i < m_graph.GetDataPointCount(); ++i)
            {
                if (ShouldPlacePointGraphic(m_graph.GetDataPoint(i)))
                {
                    PlacePointGraphic(m_graph.GetDataPoint(i));
                }

                if (i > 0)
                {
                    PlaceLineGraphic(m_graph.GetDataPoint(i - 1), m_graph.GetDataPoint(i));
                }
            }

            m_noDataWarning.gameObject.SetActive(m_graph.GetDataPointCount() == 0);
        }

        public void Initialize(Graph graph)
        {
            m_graph = graph;
            CreateGraphics();
        }
        
        /// <summary>
        /// Hides the templates so that only clones appear. The invisible-point template is
        /// optional.
        /// </summary>
        protected virtual void Awake()
        {
            m_pointGraphic.gameObject.SetActive(false);
            if (m_invisiblePointGraphic != null)
            {
                m_invisiblePointGraphic.gameObject.SetActive(false);
            }
            m_lineGraphic.gameObject.SetActive(false);
        }
            
        public void OffsetGraphics(Vector3 offset)
        {
            for (int i = 0; i < m_instantiatedGraphics.Count; ++i)
            {
                m_instantiatedGraphics[i].transform.localPosition += offset;
            }
        }

        /// <summary>
        /// Entries already destroyed elsewhere compare equal to null and are skipped.
        /// </summary>
        public virtual void RemoveOldGraphics()
        {
            for (int i = 0; i < m_instantiatedGraphics.Count; ++i)
            {
                if (m_instantiatedGraphics[i] == null)
                {
                    continue;
                }
                Destroy(m_instantiatedGraphics[i]);
            }
            m_instantiatedGraphics.Clear();
        }
    }
}
