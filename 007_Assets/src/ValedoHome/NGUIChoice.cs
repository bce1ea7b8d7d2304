/*
 * A selector that steps through a list of strings, shows the selected one on a label, and reflects
 * the position on left and right buttons and on a row of index sprites. Button clicks, horizontal
 * drags and scroll events all go through DecreaseSelection or IncreaseSelection into
 * ChangeSelection. That method may fade or slide the label before the new text shows. Property
 * setters and finished animations all end in DisplayCurrentSelection, which refreshes the buttons,
 * sprites and label and may fire the change listeners. The m_changing flag blocks new steps while
 * an animation is running.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace ValedoHome
{
	[AddComponentMenu("ValedoHome/UI/Generic/NGUIChoice")]
	public class NGUIChoice : UIWidgetContainer
	{
		/// <summary>
		/// The argument is true when the change came from user input through ChangeSelection, and
		/// false when it came from a property setter.
		/// </summary>
		public delegate void OnChange( bool interfaceChange );

		// Serialized fields and backing fields
		[SerializeField]
		private UILabel m_label;

		[SerializeField]
		private System.Collections.Generic.List<string> m_choices = new System.Collections.Generic.List<string>();

		[SerializeField]
		private int m_selectedChoice;

		[SerializeField]
		private bool m_localised;

		[SerializeField]
		private bool m_allowWrapping;

		// Public members
		public enum ChangeType { Slide, Fade }

		/// <summary>
		/// This is in drag delta x units, summed across OnDrag calls; each time the total passes
		/// it, the selection moves one step.
		/// </summary>
		public float m_dragSensivity = 120.0f; // Amount of dragging before a selection is changed

		/// <summary>
		/// This is the whole animation length, and a fade spends half of it on each direction; zero
		/// or less makes the change instant.
		/// </summary>
		public float m_changeTimeSeconds = 0.15f;
		public ChangeType m_changeType = ChangeType.Fade;
		public iTween.EaseType m_changeEaseType = iTween.EaseType.linear;

		/// <summary>
		/// This is invoked after the m_onChange list, with the same interfaceChange flag.
		/// </summary>
		[SerializeField]
		public OnChange m_onChangeParam;
		public System.Collections.Generic.List<EventDelegate> m_onChange = new System.Collections.Generic.List<EventDelegate>();

		public UIInteractable m_leftButton;
		public UIInteractable m_rightButton;

		/// <summary>
		/// Each sprite stands for one choice slot; when m_indexDisplaySkipsFirst is set, sprite i
		/// stands for choice i + 1.
		/// </summary>
		public UISprite[] m_indexDisplay = new UISprite[0];
		public Color m_indexColourSelected = Color.white;
		public Color m_indexColourActive = Color.white;
		public Color m_indexColourInactive = Color.white;
		public bool m_indexDisplaySkipsFirst;
		public bool m_indexDisplayHiddenSingleChoice = true;

		// Choice currently firing its change event
		public static NGUIChoice current;

		// Private variables to store processed data
		private float m_dragAmount; // Amount currently dragged
		/// <summary>
		/// This is set when a fade or slide starts and is cleared only in that tween's final
		/// oncomplete callback, so ChangeSelection and OnDrag ignore input until then.
		/// </summary>
		private bool m_changing;    // Whether a change ia currently taking place

		/// <summary>
		/// This is a temporary clone of m_label, alive only during a slide, and it is destroyed
		/// when the slide completes.
		/// </summary>
		private UILabel m_animationLabel;


		// Getters and setters
		public UILabel label {
			get { return m_label; }
			set
			{
				if ( m_label != value )
				{
					m_label = value;

					DisplayCurrentSelection( fireEvent: false, interfaceChange: false );
				}
			}
		}

		public System.Collections.Generic.List<string> choices {
			get { return m_choices; }
			set
			{
				// The old and new lists are compared by their joined text, so a new list instance
				// holding the same strings in the same order counts as unchanged and is not
				// stored.
				System.Text.StringBuilder oldListBuilder = new System.Text.StringBuilder();
				foreach ( string item in m_choices )
				{
					oldListBuilder.AppendLine( item );
				}
				string oldList = oldListBuilder.ToString();

				System.Text.StringBuilder newListBuilder = new System.Text.StringBuilder();
				foreach ( string item in value )
				{
					newListBuilder.AppendLine( item );
				}
				string newList = newListBuilder.ToString();

				if ( oldList != newList )
				{
					// The selected string is kept across the swap. For example, if the old list is
					// A,B,C with C selected (index 2) and the new list is C,D, index 2 is out of
					// range, IndexOf finds C at 0, and the selection becomes 0. If the string is
					// missing, the index is kept when in range and otherwise reset to 0.
					string selection = IsChoiceValid() ? m_choices[m_selectedChoice] : null;

					m_choices = value;

					string newSelection = IsChoiceValid() ? m_choices[m_selectedChoice] : null;

					if ( newSelection != selection )
					{
						int index = m_choices.IndexOf( selection );
						if ( index >= 0 )
						{
							m_selectedChoice = index;
						}
						else
						{
							if ( m_selectedChoice < 0 || m_selectedChoice >= m_choices.Count )
							{
								m_selectedChoice = 0;
							}
						}
					}


					// Listeners are notified whenever the list text changed, even if the selected
					// string stayed the same.
					DisplayCurrentSelection( fireEvent: true, interfaceChange: false );
				}
			}
		}

		public int value {
			// The getter returns -1 when there are no choices or the stored index is out of range.
			get { return IsChoiceValid() ? m_selectedChoice : -1; }
			set
			{
				// Out-of-range and unchanged values are ignored; there is no wrapping or
				// animation, and the event fires with interfaceChange false.
				if ( m_selectedChoice != value && value >= 0 && value < m_choices.Count )
				{
					m_selectedChoice = value;

					DisplayCurrentSelection( fireEvent: true, interfaceChange: false );
				}
			}
		}

		public bool localised {
			get { return m_localised; }
			set
			{
				m_localised = value;
				// This refreshes only the label text; it neither fires events nor touches the
				// buttons or index sprites.
				if ( m_label != null && IsChoiceValid() )
				{
					m_label.text = ( m_localised ) ? Localization.LocalizeInEditor( m_choices[m_selectedChoice] ) : m_choices[m_selectedChoice];
				}
			}
		}

		public bool allowWrapping {
			get { return m_allowWrapping; }
			set
			{
				if ( m_allowWrapping != value )
				{
					m_allowWrapping = value;
					DisplayCurrentSelection( fireEvent: false, interfaceChange: false );
				}
			}
		}

		public string text {
			get
			{
				if ( IsChoiceValid() )
				{
					if ( m_localised )
					{
						return Localization.LocalizeInEditor( m_choices[m_selectedChoice] );
					}
					else
					{
						return m_choices[m_selectedChoice];
					}
				}

				return string.Empty;
			}
		}

		// Listeners
		protected virtual void OnEnable()
		{
			// A stored index can be out of range for a non-empty list, for example after the list
			// was edited; assigning 0 repairs it and fires the change event.
			if ( !IsChoiceValid() && m_choices.Count > 0 )
			{
				value = 0;
			}

			if ( m_label != null )
			{
				m_label.text = text;
			}

			// The click handlers are added here and removed in OnDisable, so the buttons act only
			// while this component is enabled.
			if ( ( m_leftButton != null ) && m_leftButton.GetComponent<UIClick>() )
			{
				EventDelegate.Add(m_leftButton.GetComponent<UIClick>().onClick, DecreaseSelection);
			}

			if ( ( m_rightButton != null ) && m_rightButton.GetComponent<UIClick>() )
			{
				EventDelegate.Add(m_rightButton.GetComponent<UIClick>().onClick, IncreaseSelection);
			}

			UpdateButtonState();
			UpdateIndexDisplay();
		}


		protected virtual void OnDisable()
		{
			if ( ( m_leftButton != null ) && m_leftButton.GetComponent<UIClick>() )
			{
				EventDelegate.Remove(m_leftButton.GetComponent<UIClick>().onClick, DecreaseSelection);
			}

			if ( ( m_rightButton != null ) && m_rightButton.GetComponent<UIClick>() )
			{
				EventDelegate.Remove(m_rightButton.GetComponent<UIClick>().onClick, IncreaseSelection);
			}
		}

		protected virtual void OnLocalize( ValedoLanguage newLanguage )
		{
			// Only localised choices depend on the language, so plain text is left alone.
			if ( m_localised && m_label != null )
			{
				m_label.text = text;
			}
		}

		// Functions
		private bool IsChoiceValid()
		{
			if ( m_choices == null || m_choices.Count == 0 )
			{
				return false;
			}

			return ( m_selectedChoice >= 0 ) && ( m_selectedChoice < m_choices.Count );
		}

		private void UpdateButtonState()
		{
			if ( IsChoiceValid() )
			{
				int numChoices = m_choices.Count;
				// Wrapping shows both buttons only when there are at least two choices. Otherwise
				// a button is active only when a neighbour exists; for example, with 3 choices and
				// index 0, left is off and right is on.
				bool allowWrap = ((allowWrapping == true) && (numChoices > 1));

				if ( m_leftButton != null )
				{
					m_leftButton.SetActive( allowWrap || ( m_selectedChoice > 0 ) );
				}

				if ( m_rightButton != null )
				{
					m_rightButton.SetActive( allowWrap || ( m_selectedChoice < numChoices - 1 ) );
				}
			}
			else
			{
				// When there are no choices or the index is invalid, both buttons are hidden.
				if ( m_leftButton != null )
				{
					m_leftButton.SetActive( false );
				}
				if ( m_rightButton != null )
				{
					m_rightButton.SetActive( false );
				}
			}
		}

		private void UpdateIndexDisplay()
		{
			// Apply current index display state
			int actualChoices = m_choices.Count;

			for ( int i = 0; i < m_indexDisplay.Length; i++ )
			{
				UISprite indexSprite = m_indexDisplay[i];

				if ( indexSprite == null )
				{
					continue;
				}

				// Figure out which choice to display 
				int indexIndex = m_indexDisplaySkipsFirst ? i + 1 : i;

				// If display should be greyed out
				if ( m_choices == null || ( indexIndex >= actualChoices ) )
				{
					// Slots past the last choice are inactive. For example, with 4 sprites,
					// skip-first set and 3 choices, sprites 0 and 1 show choices 1 and 2, sprites
					// 2 and 3 are inactive, and choice 0 is never highlighted.
					indexSprite.color = m_indexColourInactive;
				}
				else
				{
					// If current selection then highlight it
					if ( indexIndex == m_selectedChoice )
					{
						indexSprite.color = m_indexColourSelected;
					}
					else
					{
						indexSprite.color = m_indexColourActive;
					}
				}

				// If setting is to hide index display when their are no choices then apply this
				if ( m_indexDisplayHiddenSingleChoice )
				{
					// With 0 or 1 choices every sprite is hidden; when this flag is off, the
					// sprites' enabled state is never changed here.
					indexSprite.enabled = ( actualChoices > 1 );
				}
			}
		}

		private void DisplayCurrentSelection( bool fireEvent, bool interfaceChange )
		{
			UpdateButtonState();
			UpdateIndexDisplay();

			if ( m_label != null )
			{
				m_label.text = text;
			}

			if ( fireEvent )
			{
				// The static current is set only for the duration of the callbacks, so a listener
				// shared by several choices can read which one fired.
				current = this;
				EventDelegate.Execute( m_onChange );

				if ( m_onChangeParam != null )
				{
					m_onChangeParam.Invoke( interfaceChange );
				}
				current = null;
			}
		}
		private void ChangeSelection( int amount )
		{
			if ( m_changing )
			{
				return;
			}

			if ( m_choices == null || ( m_choices.Count == 0 ) )
			{
				return;
			}

			// Adding Count keeps the sum non-negative before the modulo. With 3 choices at index 0
			// and amount -1, wrapping gives (0+3-1)%3 = 2, while clamping gives 0; that equals the
			// current index, so the method returns with no sound or event.
			int newChoice = m_allowWrapping ? ( m_selectedChoice + m_choices.Count + amount ) % m_choices.Count : Mathf.Clamp( m_selectedChoice + amount, 0, m_choices.Count - 1 );

			// Check if anything has actually changed
			if ( newChoice == m_selectedChoice )
			{
				return;
			}

			m_selectedChoice = newChoice;

			// Play sound
			string soundName = NGUIAudioEvent.GetSoundOfType( NGUIAudioEvent.AudioType.ChangeValue );
			if ( !string.IsNullOrEmpty( soundName ) )
			{
				AudioController.Play( soundName );
			}

			// With no duration or no label, the update is applied at once.
			if ( m_changeTimeSeconds > 0.0f && m_label != null )
			{
				switch ( m_changeType )
				{
					case ChangeType.Fade:
						{
							m_changing = true;

							// The label fades to alpha 0 over half the time. The first oncomplete
							// then shows the new text and fires the events, fades back to 1, and
							// only the second oncomplete clears m_changing. The "colorto_alpha"
							// tag is the same one NGUIColourChanger stops before it applies alpha.
							iTween.ColorTo
								(
									m_label.gameObject,
									new iTween.ArgumentData
									(
										"a", 0.0f,
										"duration", m_changeTimeSeconds * 0.5f,
										"easetype", m_changeEaseType,
										"ignoretimescale", true,
										"tags", new System.Collections.Generic.List<string> { "colorto_alpha" },
										"oncomplete", (Action)(() =>
											{
												DisplayCurrentSelection( true, true );

												iTween.ColorTo
													(
														m_label.gameObject,
														new iTween.ArgumentData
														(
															"a", 1.0f,
															"duration", m_changeTimeSeconds * 0.5f,
															"easetype", m_changeEaseType,
															"ignoretimescale", true,
															"tags", new System.Collections.Generic.List<string> { "colorto_alpha" },
															"oncomplete", (Action)(() =>
																{
																	m_changing = false;
																})
														)
													);
											})
									)
								);
						}
						break;

					case ChangeType.Slide:
						{
							// Because m_selectedChoice is already updated, text returns the new
							// choice for the clone while the original label still shows the old
							// one.
							m_changing = true;

							// Clone the label for animation purposes
							m_animationLabel = ( Instantiate( m_label.gameObject ) as GameObject ).GetComponent<UILabel>();

							// Set up animation parameters for repositioning
							Vector3 originalPosition = m_label.transform.localPosition;

							// Apply the fist parent
							m_animationLabel.transform.parent = m_label.transform.parent;
							m_animationLabel.transform.localRotation = m_label.transform.localRotation;
							m_animationLabel.transform.localScale = m_label.transform.localScale;

							Vector3 position = originalPosition;

							// Work out size to translate
							BoxCollider boxCollider = collider as BoxCollider;
							Vector3 moveSize = boxCollider.size;
							moveSize.x /= m_label.transform.localScale.x;
							moveSize.y = 0.0f;
							moveSize.z = 0.0f;

							// Reverse if necessary
							if ( amount < 0 )
							{
								// When decreasing, the clone starts on the left and the labels
								// move right.
								moveSize = -moveSize;
							}

							// Apply to position
							position += moveSize;

							// Apply final translation
							m_animationLabel.transform.localPosition = position;

							// Set animation label text
							m_animationLabel.text = text;

							bool switched = false;

							iTween.MoveBy
								(
									m_animationLabel.gameObject,
									new iTween.ArgumentData
									(
										"amount", -moveSize,
										"duration", m_changeTimeSeconds,
										"easetype", m_changeEaseType,
										"ignoretimescale", true,
										"islocal", true
									)
								);
							// Both labels move by -moveSize, so the clone ends where the label
							// started while the original slides out of view.
							iTween.MoveBy
								(
									m_label.gameObject,
									new iTween.ArgumentData
									(
										"amount", -moveSize,
										"duration", m_changeTimeSeconds,
										"easetype", m_changeEaseType,
										"ignoretimescale", true,
										"islocal", true,
										"onpercent", (Action<float>)( (percent) =>
											{
												// At 30% progress the buttons and sprites update and
												// the events fire once, guarded by switched; the
												// label text itself changes only on completion.
												if( percent >= 0.3f && ( switched == false ) )
												{
													UpdateButtonState();
													UpdateIndexDisplay();

													current = this;
													EventDelegate.Execute( m_onChange );
	
													if( m_onChangeParam != null )
													{
														m_onChangeParam.Invoke( true );
													}
													current = null;

													switched = true;
												}
											}),
										"oncomplete", (Action)(()=>
											{
												// Events fire here only if onpercent never reached
												// 30%, so listeners get exactly one notification.
												// The label then snaps back to its start with the
												// new text, and the clone is destroyed.
												DisplayCurrentSelection( fireEvent: !switched, interfaceChange: true );

												m_label.transform.localPosition = originalPosition;

												DestroyImmediate( m_animationLabel.gameObject );
												m_animationLabel = null;
												m_changing = false;
											} )
									)
								);
						}
						break;

					default:
						DisplayCurrentSelection( true, true );
						break;
				}
			}
			else
			{
				DisplayCurrentSelection( true, true );
			}
		}

		protected void DecreaseSelection()
		{
			ChangeSelection( -1 );
		}

		protected void IncreaseSelection()
		{
			ChangeSelection( 1 );
		}

		protected virtual void OnPress( bool pressed )
		{
			if ( !enabled )
			{
				return;
			}

			// Reset drag amount
			m_dragAmount = 0.0f;
		}

		protected virtual void OnDrag( Vector2 delta )
		{
			if ( !enabled )
			{
				return;
			}

			// While an animation runs, drag deltas are dropped instead of summed.
			if ( m_changing )
			{
				return;
			}

			m_dragAmount += delta.x;

			// Dragging left increases the selection, and the remainder is kept. For example, with
			// sensitivity 120, drags of -80 and then -60 total -140, which steps once and leaves
			// -20; each call moves at most one step.
			if ( m_dragAmount < -m_dragSensivity )
			{
				m_dragAmount += m_dragSensivity;
				IncreaseSelection();
			}
			else if ( m_dragAmount > m_dragSensivity )
			{
				m_dragAmount -= m_dragSensivity;
				DecreaseSelection();
			}
		}

		protected virtual void OnScroll( float delta )
		{
			// Negative scroll moves forward and positive scroll moves back, one step per event.
			if ( delta < 0.0f )
			{
				IncreaseSelection();
			}
			else if ( delta > 0.0f )
			{
				DecreaseSelection();
			}
		}
		
	}// end of class : NGUIChoice

}// end of namespace : ValedoHome
