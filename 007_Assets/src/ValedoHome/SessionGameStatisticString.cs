/*
 * Writes one statistic of the current session game into the attached UILabel. If that label
 * belongs to a UIInput, it writes the input's default text instead. Start caches the label, the
 * input and the base text, then applies the value. OnEnable reapplies it only after Start, so the
 * text refreshes each time the object is shown again. Without a save game manager or current
 * session game, the label shows "--".
 */
using UnityEngine;
using System;

namespace ValedoHome
{
	/// <summary>
	/// Auto-updates the displayed value on whenever there is change in the current session game.
	/// </summary>
	[AddComponentMenu("ValedoHome/UI/Frontend/Results/SessionGameStatisticString")] 
	[RequireComponent (typeof(UILabel))]
	public class SessionGameStatisticString : MonoBehaviour 
	{
		public enum Statistic
		{
			Score,
			Obstacles,
			Pickups,
			Moves,
			TimeAndGameType,
			Time,
		}

		/// <summary>
		/// Which statistic to display in the label.
		/// </summary>
		public Statistic m_statistic;

		/// <summary>
		/// When false, the value is appended to the base text captured in Start, separated by a
		/// space.
		/// </summary>
		public bool m_overwriteLabel = true;

		/// <summary>
		/// On first activation OnEnable runs before Start, so this flag keeps Apply out of that
		/// call.
		/// </summary>
		bool m_started = false;
		UILabel m_label;
		UIInput m_input;
		/// <summary>
		/// Captured once in Start: the input's default text when the label belongs to a UIInput,
		/// otherwise the label's own text.
		/// </summary>
		string m_baseText;
		
		protected virtual void OnEnable()
		{
			// not required as the session game has to exist during start time,
			// but has to be included to fetch on death after finishing a (new) game
			if(m_started)
			{
				Apply();
			}
		}
		
		protected virtual void Start()
		{
			m_label = GetComponent<UILabel>();
			m_input = NGUITools.FindInParents<UIInput>(m_label.gameObject);
			m_baseText = (m_input != null && m_input.label == m_label) ? m_input.defaultText : m_label.text;
			m_started = true;

			Apply();
		}

		private void Apply()
		{
			if(m_label == null)
				return;

			if(SaveGameManager.Instance == null || SaveGameManager.Instance.CurrentSessionGame == null)
			{
				// Written to the label text directly, even when the label belongs to a UIInput.
				m_label.text = "--";
				return;
			}

			string value = string.Empty;
			switch (m_statistic)
			{
			case Statistic.Score:
				value = SaveGameManager.Instance.CurrentSessionGame.m_score.ToString();
				break;
			case Statistic.Obstacles:
				value = SaveGameManager.Instance.CurrentSessionGame.m_noofObstaclesHit.ToString();
				break;
			case Statistic.Pickups:
				// A negative dropped count shows only the collected pickups. Otherwise the text
				// reads "collected/total".
				if( SaveGameManager.Instance.CurrentSessionGame.m_noofPickupsDropped >= 0 )
				{
					// Hole-in-the-wall groups use the hoop drop count as the total.
					if( ExerciseManager.Instance.CurrentExerciseGroupData().m_holeInTheWall )
					{
						value = string.Format("{0}/{1}", SaveGameManager.Instance.CurrentSessionGame.m_noofPickups,
													SaveGameManager.Instance.CurrentSessionGame.m_noofHoopPickupsDropped);
					}
					else
					{
						// Max keeps the total from falling below the collected count. For example,
						// 7 collected with 5 dropped shows "7/7".
						value = string.Format("{0}/{1}", SaveGameManager.Instance.CurrentSessionGame.m_noofPickups, 
													Mathf.Max(SaveGameManager.Instance.CurrentSessionGame.m_noofPickupsDropped, 
																SaveGameManager.Instance.CurrentSessionGame.m_noofPickups));
					}
				}
				else
				{
					value = SaveGameManager.Instance.CurrentSessionGame.m_noofPickups.ToString();
				}
				break;
			case Statistic.Moves:
				value = SaveGameManager.Instance.CurrentSessionGame.m_selectedMovementCount.ToString();
				break;
			case Statistic.TimeAndGameType:
				// Match and Tadasana groups get no time prefix, so the result then starts with a
				// space.
				if(SaveGameManager.Instance.CurrentSessionGame.m_exerciseGroupName != ExerciseManager.ExerciseGroup.SpecialMatch.ToString() 
					&& SaveGameManager.Instance.CurrentSessionGame.m_exerciseGroupName != ExerciseManager.ExerciseGroup.SpecialTadasana.ToString())
				{
					TimeSpan elapsed = TimeSpan.FromSeconds(SaveGameManager.Instance.CurrentSessionGame.m_selectedLengthSeconds);
					// Uses the Minutes and Seconds components. For example, 150 seconds shows
					// "02:30".
					value = String.Format("{0:D2}:{1:D2}", elapsed.Minutes, elapsed.Seconds);
				}
				// The title is lowercased, its first character is uppercased, and the loop
				// uppercases the character after each space when at least one more character
				// follows it. For example, "FAST RUN" becomes "Fast Run".
				string gameType = Localization.Localize(ExerciseManager.Instance.ExerciseModeData(ExerciseManager.Instance.CurrentExerciseMode).m_title).ToLower();
				gameType = char.ToUpper(gameType[0]) + gameType.Substring(1);
				int idx = gameType.IndexOf(' ');
				while (idx >= 0)
				{
					if(idx+2 < gameType.Length)
					{
						gameType = gameType.Substring(0, idx)+" "+char.ToUpper(gameType[idx+1]) + gameType.Substring(idx+2);
						// The next search starts after the character just capitalized.
						idx = gameType.IndexOf(' ', idx+2);
					}
					else
					{
						break;
					}
				}
				// Produces, for example, "02:30 Fast Run".
				value = value+" " + gameType;
				break;
			case Statistic.Time:
				// Only SpecialMatch switches to moves here; Tadasana still shows minutes. For
				// example, 150 seconds gives "2 min".
				if( SaveGameManager.Instance.CurrentSessionGame.m_exerciseGroupName != ExerciseManager.ExerciseGroup.SpecialMatch.ToString() )
				{
					TimeSpan elapsed = TimeSpan.FromSeconds(SaveGameManager.Instance.CurrentSessionGame.m_selectedLengthSeconds);
					value = elapsed.Minutes+" min";
				}
				else
				{
					value = SaveGameManager.Instance.CurrentSessionGame.m_selectedMovementCount+" moves";
				}
				break;
			}
			
			
			// Apply to label
			if(m_input != null && m_input.label == m_label)
			{
				// Writes only when the text differs. In append mode, though, the comparison is
				// against the bare value, so the composed text is rewritten on every apply.
				if(m_input.defaultText != value)
				{
					if(m_overwriteLabel)
					{
						m_input.defaultText = value;
					}
					else
					{
						m_input.defaultText = m_baseText + " " + value;
					}
				}
			}
			else
			{
				if(m_label.text != value)
				{
					if(m_overwriteLabel)
					{
						m_label.text = value;
					}
					else
					{
						m_label.text = m_baseText + " " + value;
					}
				}
			}
		}
	}
}
