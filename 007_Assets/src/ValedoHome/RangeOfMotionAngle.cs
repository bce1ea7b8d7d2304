using UnityEngine;

namespace ValedoHome
{
	/// <summary>
	/// Value widget that can display different angles sourced from an ROMAvatar.
	/// 
	/// The angle itself will can be mapped to both a colour and a sprite fill amount.
	/// Should also be responsible for rotating the appropriate bar indicators by the same amount.
	/// </summary>
	[AddComponentMenu("ValedoHome/UI/Global/RangeOfMotion/RangeOfMotionAngle")]
	public class RangeOfMotionAngle : MonoBehaviour
	{
		public enum AngleType
		{
			Current,
			Max,
			Average,
		}
		
		[SerializeField] private AngleType m_angleType;
		
		[SerializeField] private ROMAvatar m_ROMAvatar;
		
		/// <summary>
		/// This is a per-frame Lerp factor, not time-scaled. At 0.1 each frame closes 10% of the
		/// remaining gap, so the speed depends on frame rate.
		/// </summary>
		[SerializeField] private float m_interpolateSpeed = 0.1f;
		[SerializeField] private float m_angleMultiplier = 1.0f;
		
		// Extra optional RBC used to positively indicate animation progress (used for Please Stay pendulum, otherwise null)
		[SerializeField] private Transform m_rotateTransform;
		
		// Color to use when the current angle is considered valid (used for Please Stay)
		[SerializeField] private Color m_validAngleColour = new Color(0.02745098f, 0.8745098f, 0.17254902f);
		// Color to use when the current angle is considered invalid (used for Please Stay)
		[SerializeField] private Color m_invalidAngleColour = new Color(241.0f / 255.0f, 115.0f / 255.0f, 34.0f / 255.0f);
		
		// Renderer if on a sprite
		private UISprite m_sprite;
		
		// Starting delay
		[SerializeField] private float	m_startDelay;
		
		// Time since activation - decrements until we reach 0.
		private float	m_startTime;
		
		// Cached current angle.
		private float	m_currentAngle;
		private bool	m_currentAngleValid;

		protected virtual void Awake()
		{
			m_sprite = GetComponent<UISprite>();
		}

		protected virtual void OnEnable()
		{
			// The delay restarts on every enable. The angle resets to 0, so Max and Average
			// animate up from empty each time.
			m_startTime = m_startDelay;
			m_currentAngle = 0.0f;
			m_currentAngleValid = false;
			
			// Applied immediately so the zero fill shows while the delay counts down.
			UpdateAngle();
		}
		
		protected virtual void Update()
		{
			if(m_startTime > 0.0f)
            {
				// Uses NGUI's unscaled RealTime, so the delay still runs when timeScale is 0.
				m_startTime -= RealTime.deltaTime;
				return;
			}

			if(m_ROMAvatar != null)
			{
				switch(m_angleType)
				{
					// Current is not smoothed and is the only type that updates validity. Abs
					// shows the negative side as a positive angle.
					case AngleType.Current:		m_currentAngle = Mathf.Abs(m_ROMAvatar.GetCurrentAngle());	m_currentAngleValid = m_ROMAvatar.CurrentAngleValid;break;
					case AngleType.Max:			m_currentAngle = Mathf.Lerp(m_currentAngle, Mathf.Abs(m_ROMAvatar.GetMaxAngle()), m_interpolateSpeed);	break;
					case AngleType.Average:		m_currentAngle = Mathf.Lerp(m_currentAngle, Mathf.Abs(m_ROMAvatar.GetAverageAngle()), m_interpolateSpeed);	break;
				}
			}

			UpdateAngle();
		}
		
		private void UpdateAngle()
		{
			// The fill is angle / 360, so 90 degrees gives 0.25. Negative values can only arise
			// from a negative multiplier.
			var angle = Mathf.Clamp(m_currentAngle * m_angleMultiplier, -180.0f, 180.0f);

			// If we have a sprite, we can apply fiil amount and colour
			if(m_sprite != null)
			{
				// fillAmount should be between 0..1 for full circle, so hence range of angle is represented as -180..180
				var fillAmount = angle / 360.0f;
				
                if(fillAmount != m_sprite.fillAmount)
				{
					m_sprite.fillAmount = fillAmount;
				}

				// Colour is applied only for Current, since the other types never update
				// m_currentAngleValid.
				if(m_angleType == AngleType.Current)
				{
					HelperFunctions.ApplyColour(m_sprite, (m_currentAngleValid) ? m_validAngleColour : m_invalidAngleColour);
				}
			}
			
			// If we have a rotateTransform, we rotate it too
			if(m_rotateTransform != null)
			{
				var localEulerAngles = m_rotateTransform.localEulerAngles;

				// Rotates by the same clamped angle that drives the fill, so the indicator and the
				// fill stay in step.
				if(localEulerAngles.z != angle)
				{
					localEulerAngles.z = angle;
                    m_rotateTransform.localEulerAngles = localEulerAngles;
				}
			}
		}
	}
}
