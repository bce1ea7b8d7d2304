/*
 * Keeps this object placed against a target widget: each frame it measures the target's rectangle
 * in the parent's local space, picks an anchor point on it, measures the union of this object's
 * own widgets, picks a pivot point on that union, and moves this object so the pivot lands on the
 * anchor. HierarchyChanged caches the transforms, the label cast and the widget list that Update
 * reads, so it must run before Update gives meaningful results; OnEnable calls it, and it calls
 * Update at once.
 */
using UnityEngine;

namespace ValedoHome
{
	[ExecuteInEditMode]
	[AddComponentMenu("ValedoHome/UI/Generic/WidgetAnchor")]
	public class WidgetAnchor : MonoBehaviour
	{
		/// <summary>
		/// Shared by the anchor and pivot choices: Left, TopLeft and BottomLeft pick the minimum x,
		/// the Right variants the maximum, and Top, Center and Bottom the centre; rows pick y the
		/// same way.
		/// </summary>
		public enum AnchorPoint
		{
			BottomLeft,
			Left,
			TopLeft,
			Top,
			TopRight,
			Right,
			BottomRight,
			Bottom,
			Center			
		}
		
		public UIWidget m_target;
		public bool m_ignoreDisabledObjects = false;
		/// <summary>
		/// When true only widgets on this object form the measured bounds; otherwise every UIWidget
		/// in its children, inactive ones included.
		/// </summary>
		public bool m_onlyCurrentBounds = false;
		public bool m_useLabelPrintedSizeForBounds = false;
		
		public AnchorPoint m_anchorPoint = AnchorPoint.Center;
		public AnchorPoint m_pivotPoint = AnchorPoint.Center;
		
		public bool m_anchorX = true;
		public bool m_anchorY = true;
		
		/// <summary>
		/// Added to the measured extents, so each side of this object's bounds grows by this
		/// amount.
		/// </summary>
		public Vector2 m_boundsPadding = Vector2.zero;
		public Vector2 m_targetBoundsPadding = Vector2.zero;

		private Transform m_transform;
		private Transform m_transformParent;
		private UILabel m_targetLabel;
		
		/// <summary>
		/// Filled only by HierarchyChanged; stays empty until then.
		/// </summary>
		private UIWidget[] m_widgets = new UIWidget[0];
		
		private Rect m_targetBounds = new Rect();
		private Bounds m_currentBounds = new Bounds();
		private Vector3 m_anchorPosition = Vector3.zero;
		private Vector3 m_pivotPosition = Vector3.zero;
		private Vector3 m_zeroVector = Vector3.zero;
		/// <summary>
		/// Reused every frame to hold corner points.
		/// </summary>
		private Vector3[] m_targetCorners = new Vector3[4];
		private Vector3[] m_worldCorners = new Vector3[4];
		       
		protected void OnEnable()
		{
			m_targetCorners[0] = new Vector3(0,0,0);
			m_targetCorners[1] = new Vector3(0,0,0);
			m_targetCorners[2] = new Vector3(0,0,0);
			m_targetCorners[3] = new Vector3(0,0,0);
			
			HierarchyChanged();
		}

		protected void Update()
		{
			if (m_target == null) return;
			
			// Find target bounds first (relative to the anchor parent's local space)...
			Bounds targetBounds;
			
			bool useLabelPritedSizeForBounds = m_targetLabel != null && m_useLabelPrintedSizeForBounds;
			// Padding is divided by the target's scale so it becomes padding in parent units after
			// TransformPoint; with scale 2 and padding 10, width grows by 5 local units, which is
			// 10 after scaling.
			float width = (useLabelPritedSizeForBounds ? m_targetLabel.printedSize.x : m_target.width) + m_targetBoundsPadding.x / m_target.transform.localScale.x;
			float height = (useLabelPritedSizeForBounds ? m_targetLabel.printedSize.y : m_target.height) + m_targetBoundsPadding.y / m_target.transform.localScale.y;
			
			if (m_ignoreDisabledObjects)
			{
				// A hidden target collapses to a zero-size rectangle at its pivot, so the anchor
				// sits at that point.
				if (!m_target.enabled || !m_target.gameObject.activeSelf)
				{
					width = 0;
					height = 0;
				}
			}
			
			Vector2 pivotOffset = m_target.pivotOffset;
			// The pivot offset shifts the rectangle around the widget origin: pivot 0.5 and width
			// 110 give x0 = -55 and x1 = 55.
			float x0 = -pivotOffset.x * width;
			float y0 = -pivotOffset.y * height;
			float x1 = x0 + width;
			float y1 = y0 + height;
			
			// Without a parent the corners are used untransformed, so the bounds are in the
			// target's own local space.
			if (m_transformParent == null)
			{
				m_targetCorners[0].Set(x0,y0,0);
				m_targetCorners[1].Set(x0,y1,0);
				m_targetCorners[2].Set(x1,y1,0);
				m_targetCorners[3].Set(x1,y0,0);
				
				targetBounds = new Bounds(m_targetCorners[0], m_zeroVector);
				for (int k = 1; k < 4; k++)
				{
					targetBounds.Encapsulate(m_targetCorners[k]);
				}
			}
			else
			{
				Transform targetTransform = m_target.cachedTransform;
				m_targetCorners[0] = targetTransform.TransformPoint(x0,y0,0);
				m_targetCorners[1] = targetTransform.TransformPoint(x0,y1,0);
				m_targetCorners[2] = targetTransform.TransformPoint(x1,y1,0);
				m_targetCorners[3] = targetTransform.TransformPoint(x1,y0,0);
				
				// world to local
				Matrix4x4 parentWorldToLocalMatrix = m_transformParent.worldToLocalMatrix;
				// Seeding with the first corner and zero size keeps the origin from being folded
				// into the bounds.
				targetBounds = new Bounds(parentWorldToLocalMatrix.MultiplyPoint3x4(m_targetCorners[0]), m_zeroVector);
				for (int k = 1; k < 4; k++)
				{
					targetBounds.Encapsulate(parentWorldToLocalMatrix.MultiplyPoint3x4(m_targetCorners[k]));
				}
			}
			
			m_targetBounds.x = targetBounds.min.x;
			m_targetBounds.y = targetBounds.min.y;
			m_targetBounds.width = targetBounds.size.x;
			m_targetBounds.height = targetBounds.size.y;
			
			float targetCenterX = (m_targetBounds.xMin + m_targetBounds.xMax) * 0.5f;
			float targetCenterY = (m_targetBounds.yMin + m_targetBounds.yMax) * 0.5f;
			
			// Anchor Position, defaulted to the middle.
			m_anchorPosition.Set(targetCenterX, targetCenterY, 0);
			
			//Match the root if the anchor isn't on the middle.
			if (m_anchorPoint != AnchorPoint.Center)
			{
				//Check X alignment.
				if	(m_anchorPoint == AnchorPoint.Right 	|| 
					m_anchorPoint == AnchorPoint.TopRight 	||
					m_anchorPoint == AnchorPoint.BottomRight)
				{
					// The outer check excludes Center, so only edge and corner points reach these
					// branches.
					m_anchorPosition.x = m_targetBounds.xMax;
				}
				else if	(
					m_anchorPoint == AnchorPoint.Top 	||
					m_anchorPoint == AnchorPoint.Center || 
					m_anchorPoint == AnchorPoint.Bottom)
				{
					m_anchorPosition.x = targetCenterX;
				}
				else
				{
					m_anchorPosition.x = m_targetBounds.xMin;
				}
				
				//Check Y alignment.
				if	(m_anchorPoint == AnchorPoint.Top 		|| 
					m_anchorPoint == AnchorPoint.TopRight 	||
					m_anchorPoint == AnchorPoint.TopLeft)
				{
					m_anchorPosition.y = m_targetBounds.yMax;
				}
				else if	(
					m_anchorPoint == AnchorPoint.Left 	||
					m_anchorPoint == AnchorPoint.Center || 
					m_anchorPoint == AnchorPoint.Right)
				{
					m_anchorPosition.y = targetCenterY;
				}
				else
				{
					m_anchorPosition.y = m_targetBounds.yMin;
				}
			}
			
			//Position now calculated. So let's carry on.
			Vector3 currentPosition = m_transform.localPosition;
			// Only x and y are anchored; depth is left as it is.
			m_anchorPosition.z = currentPosition.z;
			
			// Widget corners are measured in this object's own local space, so the bounds are
			// offsets from its origin rather than positions.
			Matrix4x4 worldToLocal = m_transform.worldToLocalMatrix;
	
			// Current Bounds, calculate based on how all our widgets are laid out.
			int widgetCount = m_widgets.Length;
			int visibleWidgetsFound = 0;
			
			for (int i = 0; i < widgetCount; i++)
			{
				UIWidget widget = m_widgets[i];
				
				// Hidden widgets are skipped only when ignoring disabled objects; otherwise they
				// still widen the bounds.
				if (m_ignoreDisabledObjects && (!widget.enabled || !widget.gameObject.activeSelf)) 
				{
					continue;
				}
				
				var targetLabel = widget as UILabel;
				
				useLabelPritedSizeForBounds = targetLabel != null && m_useLabelPrintedSizeForBounds;
				width = useLabelPritedSizeForBounds ? targetLabel.printedSize.x : widget.width;
				height = useLabelPritedSizeForBounds ? targetLabel.printedSize.y : widget.height;
				pivotOffset = widget.pivotOffset;
				x0 = -pivotOffset.x * width;
				y0 = -pivotOffset.y * height;
				x1 = x0 + width;
				y1 = y0 + height;
				
				Transform widgetTransform = widget.cachedTransform;
				
				m_worldCorners[0] = widgetTransform.TransformPoint(x0,y0,0);
				m_worldCorners[1] = widgetTransform.TransformPoint(x0,y1,0);
				m_worldCorners[2] = widgetTransform.TransformPoint(x1,y1,0);
				m_worldCorners[3] = widgetTransform.TransformPoint(x1,y0,0);
				
				// Local Bounds for each corner.
				for (int j = 0; j < 4; j++)
				{
					m_worldCorners[j] = worldToLocal.MultiplyPoint3x4(m_worldCorners[j]);
					
					// The first corner of the first counted widget resets the bounds left from the
					// previous frame.
					if (visibleWidgetsFound == 0 && j == 0) 
					{
						m_currentBounds.SetMinMax(m_worldCorners[j], m_worldCorners[j]);
					}
					else  
					{
						m_currentBounds.Encapsulate(m_worldCorners[j]);
					}
				}
				
				visibleWidgetsFound++;
			}
			
			if (visibleWidgetsFound == 0) 
			{
				// With nothing counted the bounds collapse to a point at the current position.
				m_currentBounds.SetMinMax(currentPosition, currentPosition);
			}
			
			Vector3 currentExtents = m_currentBounds.extents;
	
			currentExtents.x += m_boundsPadding.x;
			currentExtents.y += m_boundsPadding.y;
					
			m_currentBounds.extents = currentExtents;
			
			// Pivot Position
			m_pivotPosition.Set(m_currentBounds.center.x, m_currentBounds.center.y, 0);
			
			// The pivot is later subtracted from the anchor: target xMax 100 with anchor Right,
			// and own bounds -20 to 20 with pivot Left, give 100 - (-20) = 120, putting this
			// object's left edge at the target's right edge when its scale is 1.
			if (m_pivotPoint != AnchorPoint.Center) 
			{
				// X pivot point Check
				if	(	m_pivotPoint == AnchorPoint.Right 	|| 
						m_pivotPoint == AnchorPoint.TopRight 	||
						m_pivotPoint == AnchorPoint.BottomRight)
				{
					m_pivotPosition.x = m_currentBounds.max.x;
				}
				else if	(
						m_pivotPoint == AnchorPoint.Top 	||
						m_pivotPoint == AnchorPoint.Center || 
						m_pivotPoint == AnchorPoint.Bottom)
				{
					m_pivotPosition.x = m_currentBounds.center.x;
				}
				else
				{
					m_pivotPosition.x = m_currentBounds.min.x;
				}

				//Y pivot point Check
				if	(	m_pivotPoint == AnchorPoint.Top 		|| 
						m_pivotPoint == AnchorPoint.TopRight 	||
						m_pivotPoint == AnchorPoint.TopLeft)
				{
					m_pivotPosition.y = m_currentBounds.max.y;
				}
				else if	(
						m_pivotPoint == AnchorPoint.Left 	||
						m_pivotPoint == AnchorPoint.Center || 
						m_pivotPoint == AnchorPoint.Right)
				{
					m_pivotPosition.y = m_currentBounds.center.y;
				}
				else
				{
					m_pivotPosition.y = m_currentBounds.min.y;
				}
			}
			
			//Apply final position ...!
			m_anchorPosition -= m_pivotPosition;
			
			// An axis that is not anchored keeps its current coordinate.
			if (!m_anchorX) 
			{
				m_anchorPosition.x = currentPosition.x;
			}
			
			if (!m_anchorY) 
			{
				m_anchorPosition.y = currentPosition.y;
			}
			
			// Writing only on a real change avoids touching the transform every frame, which also
			// matters while running in edit mode.
			if (Vector3.SqrMagnitude(currentPosition - m_anchorPosition) > 0.00000001f) 
			{
				m_transform.localPosition = m_anchorPosition;
			}
		}

		/// <summary>
	    /// Update the m_target anchor list of widgets.
	    /// </summary>
		public void HierarchyChanged()
		{
			// These references are cached, so this must be called again after reparenting or after
			// widgets are added or removed.
			m_transform = transform;
			m_transformParent = m_transform.parent;
			m_targetLabel = m_target as UILabel;
			// Passing true includes inactive children; m_ignoreDisabledObjects then decides
			// whether they count.
			m_widgets = m_onlyCurrentBounds ? GetComponents<UIWidget>() : m_transform.GetComponentsInChildren<UIWidget>(true);

			// Repositions immediately so the layout is correct without waiting a frame.
			Update();
		}
    }
}
