/*
 * Builds a scrollable preview of a report by cloning a given report root into a clipped container
 * panel. Show stores the root, destroys any earlier copy and creates a new one. The clone is
 * parented under the container and has its camera anchors and panels stripped. It is then moved to
 * the container's layer and its pages are stacked vertically and activated. Finally it gets drag
 * contents and a widget collider so the panel can scroll it.
 */
using System;
using UnityEngine;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/UI/Frontend/Report/ReportPreview")]
	[RequireComponent(typeof(Transform))]
	public class ReportPreview : MonoBehaviour
	{
		/// <summary>
		/// Vertical gap between consecutive pages: page i is placed at y = -1024 * i, so the third
		/// page (i = 2) sits at -2048.
		/// </summary>
		private const float PageSpacing = 1024.0f;

		[SerializeField]
		private Transform		m_container = null;
		[SerializeField]
		private Transform		m_reportRoot = null;
        [SerializeField]
        private UIDraggablePanel m_ReportPreviewPanel;

		private readonly Type[]	m_componentsTypesToRemove = new Type[] { typeof(UIAnchorToCamera), typeof(UIPanel) };

		private void RemoveComponentTypes(GameObject obj, Type[] componentTypes)
		{
			for (int i = 0; i < componentTypes.Length; i++)
			{
				// Get all components and delete them
				Component[] components = obj.GetComponentsInChildren(componentTypes[i], true);
				foreach (Component c in components)
				{
					UnityEngine.Object.Destroy(c);
				}
			}
		}

		private Transform CreateReportCopy()
		{
			GameObject newRoot = UnityEngine.Object.Instantiate(m_reportRoot.gameObject, m_reportRoot.transform.position, m_reportRoot.transform.rotation) as GameObject;
            m_container.transform.localPosition = new Vector3(0.0f, -133.5f, 0.0f);
            Vector4 clipRange = m_container.GetComponent<UIPanel>().clipRange;
            clipRange.y = 133.5f;
            m_container.GetComponent<UIPanel>().clipRange = clipRange;
			newRoot.transform.parent = m_container;
			newRoot.transform.localPosition = Vector3.zero;
			newRoot.transform.localScale = Vector3.one;

			RemoveComponentTypes(newRoot, m_componentsTypesToRemove);

			Transform[] transforms = newRoot.GetComponentsInChildren<Transform>(true);
			for (int i = 0; i < transforms.Length; i++)
			{
				Transform t = transforms[i];
				t.gameObject.layer = m_container.gameObject.layer;
			}

			ProcessPages(newRoot.transform);

			newRoot.AddComponent<UIDragPanelContents>();
			NGUITools.AddWidgetCollider(newRoot, true);

			return newRoot.transform;
		}

		private void ProcessPages(Transform pageContainer)
		{
			for (int i = 0; i < pageContainer.childCount; i++)
			{
				pageContainer.GetChild(i).localPosition = new Vector3(0.0f, -PageSpacing * i, 0.0f);
				pageContainer.GetChild(i).gameObject.SetActive(true);
			}
		}

		private void RemoveReportCopy()
		{
			// Walks the children from last to first. Object.Destroy is deferred to the end of the
			// frame, so the old copy briefly coexists with the new one that Show creates in the
			// same call.
			for (int i = m_container.childCount - 1; i >= 0; i--)
			{
				UnityEngine.Object.Destroy(m_container.GetChild(i).gameObject);
			}
		}

		public void Show(Transform reportRoot)
		{
			m_reportRoot = reportRoot;

			RemoveReportCopy();
			CreateReportCopy();
		}
	}
}
