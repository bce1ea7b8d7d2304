using UnityEngine;

namespace ValedoHome
{
	/// <summary>
	/// Keeps bones of a detached rig (the tutorial avatar's IK legs) posed like their counterparts on the animated avatar.
	/// </summary>
	[AddComponentMenu("ValedoHome/UI/InGame/Tutorial/AnimationSync")]
	public class AnimationSync : MonoBehaviour
	{
		[SerializeField]
		private Transform[] m_sourceBones = new Transform[0];
		[SerializeField]
		private Transform[] m_targetBones = new Transform[0];

		/// <summary>
		/// LateUpdate runs after the animation has posed the source bones for this frame.
		/// </summary>
		protected virtual void LateUpdate()
		{
			// Bones are paired by index. Entries beyond the shorter array are ignored.
			for (int i = 0; i < m_sourceBones.Length && i < m_targetBones.Length; i++)
			{
				if (m_sourceBones[i] == null || m_targetBones[i] == null)
				{
					continue;
				}

				m_targetBones[i].position = m_sourceBones[i].position;
				m_targetBones[i].rotation = m_sourceBones[i].rotation;
			}
		}
	}
}
