/*
 * Singleton component that owns the serialized list of challenges and offers editing helpers to
 * add, remove and reorder them. Runtime code reaches it through Instance, which the first Awake
 * claims; the static picker helpers instead load the manager prefab at PathToPrefab and cache its
 * component, so they work without a scene instance. Each new challenge takes m_newChallengeIndex
 * as its identifier, which is never decremented, so identifiers are not reused after removal, and
 * list index and identifier are separate keys.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/Singletons/Challenge Manager")]
	public class ChallengeManager : MonoBehaviour
	{
		private const string PathToPrefab = "Assets/ValedoHome/Game/Runtime/Resources/Singletons/ChallengeManager.prefab";

		public static ChallengeManager Instance { get { return ms_instance; } }

		[SerializeField]
		private int m_newChallengeIndex;

		[SerializeField]
		private List<Challenge> m_challenges = new List<Challenge>();

		private static ChallengeManager ms_instance;
		private static ChallengeManager instanceForEditor;

		/// <summary>
		/// Later instances leave Instance pointing at the first one.
		/// </summary>
		protected virtual void Awake() 
		{
			if(ms_instance != null)
				return;
			ms_instance = this;
		}

		public int GetChallengeCount()
		{
			return m_challenges.Count;
		}

		/// <summary>
		/// Throws for an index outside the list, as List indexing does.
		/// </summary>
		public Challenge GetChallengeByIndex( int index )
		{
			return m_challenges[index];
		}

		public Challenge GetChallengeByIdentifier( int identifier )
		{
			for (int i = 0; i < GetChallengeCount(); i++)
			{
				if (GetChallengeByIndex(i).Identifier == identifier)
				{
					return GetChallengeByIndex(i);
				}
			}

			return null;
		}

		public void AddNewChallenge()
		{
			Challenge newChallenge = new Challenge();
			newChallenge.Initialize(m_newChallengeIndex);
			m_challenges.Add(newChallenge);

			m_newChallengeIndex++;
		}

		public void RemoveChallenge( Challenge challenge )
		{
			m_challenges.Remove(challenge);
		}

		private void MoveChallenge(int index1, int index2)
		{
			Challenge c = GetChallengeByIndex(index1);
			m_challenges[index1] = m_challenges[index2];
			m_challenges[index2] = c;
		}

		public void MoveChallengeUp(int index, bool allTheWay)
		{
			if (index > 0)
			{
				// MoveChallenge swaps rather than shifts, so with A, B, C, D, MoveChallengeUp(2,
				// true) gives C, B, A, D.
				MoveChallenge(index,(allTheWay) ? 0 : index - 1);
			}
		}

		public void MoveChallengeDown(int index, bool allTheWay)
		{
			if (index < GetChallengeCount() - 1)
			{
				MoveChallenge(index,(allTheWay) ? GetChallengeCount() - 1 : index + 1);
			}
		}

		private static ChallengeManager GetInstanceForEditor()
		{
			if (instanceForEditor == null)
			{
				GameObject prefab = Resources.LoadAssetAtPath(PathToPrefab,
				                                              typeof(GameObject)) as GameObject;

				if (prefab == null)
				{
					Debug.LogError("The challenge manager could not be found. Please check that '" + PathToPrefab + "' exists.");
					return null;
				}

				instanceForEditor = prefab.GetComponent<ChallengeManager>();

				if (instanceForEditor == null)
				{
					Debug.LogError("The challenge manager could not be found. Please check that the prefab at '"
					               + PathToPrefab + "' has a Challenge Manager attached to it.");
					return null;
				}
			}

			return instanceForEditor;
		}

		public static GUIContent[] GetChallengeNamesForPicker()
		{
			ChallengeManager instance = GetInstanceForEditor();
			
			if (instance == null)
			{
				return new GUIContent[0];
			}

			// Names are in list order, so a picker's selected index maps back through
			// GetChallengeIdentifierForIndex.
			GUIContent[] names = new GUIContent[instance.GetChallengeCount()];
			for (int i = 0; i < instance.GetChallengeCount(); i++)
			{
				names[i] = new GUIContent(instance.GetChallengeByIndex(i).GetName());
			}

			return names;
		}

		public static int GetChallengeIdentifierForIndex( int index )
		{
			ChallengeManager instance = GetInstanceForEditor();
			
			if (instance == null)
			{
				return -1;
			}
			
			// Returns -1 when there is no manager or the index is out of range;
			// GetChallengeIndexForIndentifier uses -1 likewise when no challenge has the
			// identifier.
			if (index >= instance.GetChallengeCount() || index < 0)
			{
				return -1;
			}
			
			return instance.GetChallengeByIndex(index).Identifier;
		}

		public static int GetChallengeIndexForIndentifier( int identifier )
		{
			ChallengeManager instance = GetInstanceForEditor();

			if (instance == null)
			{
				return -1;
			}
			
			for (int i = 0; i < instance.GetChallengeCount(); i++)
			{
				if (instance.GetChallengeByIndex(i).Identifier == identifier)
				{
					return i;
				}
			}

			return -1;
		}
	}
}
