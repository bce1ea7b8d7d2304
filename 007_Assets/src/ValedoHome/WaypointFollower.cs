using UnityEngine;

namespace ValedoHome
{
    /// <summary>
    /// Moves an object along a set of waypoints at a fixed speed as long as Update is called.
    /// </summary>
    /// <remarks>
    /// Everything is calculated in world space to simplify movement.
    /// </remarks>
    [AddComponentMenu("ValedoHome/Effects/3DEffects/WaypointFollower")]
    public class WaypointFollower : MonoBehaviour
    {
        /// <summary>
        /// The waypoints to follow.
        /// </summary>
        public Transform[] m_waypoints = new Transform[0];

        /// <summary>
        /// The speed to move along the waypoints.
        /// </summary>
        public float m_distancePerSecond = 50.0f;

        /// <summary>
        /// If set > 0, how much to rotate (up to) each second for the 'up' direction of the waypoint when turning.
        /// </summary>
        public float m_turnDegreesPerSecond;
		
		/// <summary>
		/// The probability (0-100) that this effect will enable itself on startup.
		/// </summary>
		[Range(0,100)]
		public int m_probability = 100;

        /// <summary>
        /// If false and no more waypoints then stop there. If true, restart at the first waypoint again.
        /// </summary>
        public bool m_loop;
		
		/// <summary>
		/// If player is not closer to this than 'm_playerTriggerDistance' then teleport to first waypoint.
		/// </summary>
		public float m_playerTriggerDistance;
				
        /// <summary>
        /// -1 means no target, either because no waypoint was set or because a non-looping path has
        /// ended. Update then does nothing.
        /// </summary>
        private int m_targetWaypointIndex = -1;

        protected virtual void OnEnable()
        {
			// Random.Range with ints excludes the upper bound, giving 0..99. So 100 always runs, 0
			// never does, and the roll is repeated on every enable.
			if( Random.Range(0,100) >= m_probability )
			{
				base.enabled = false;
				return;
			}

            // Initialise the MoveToTransform to be first waypoint or closest waypoint
            m_targetWaypointIndex = -1;
            float shortestDistance = float.MaxValue;
            Vector3 position = transform.position;
            for( int index = 0; index < m_waypoints.Length; ++index )
            {
                if( m_waypoints[index] == null )
                    continue;

                float distSq = Vector3.SqrMagnitude( position - m_waypoints[index].position );
                if( distSq < shortestDistance )
                {
                    shortestDistance = distSq;
                    m_targetWaypointIndex = index;
                }
            }
        }

        protected virtual void Update()
        {
            if( Global.IsPaused() )
                return;

			// Once the player comes within range, the distance is set to zero so the check is
			// never made again. With no player, the wait is skipped.
			if( m_playerTriggerDistance > 0.0f)
			{
				// IF player is >= trigger distance then wait until they're close enough
				Player player = Player.Instance;
				if( player != null && Vector3.SqrMagnitude( player.transform.position - transform.position ) > m_playerTriggerDistance*m_playerTriggerDistance )
					return;
				
				// Player within trigger distance to enable effect
				m_playerTriggerDistance = 0.0f;
			}
			
            if( m_targetWaypointIndex < 0 )
                return;

            // Move towards target
            bool reachedWaypoint = true;
            Vector3 currentPosition = transform.position;
            Vector3 waypointPosition = m_waypoints[m_targetWaypointIndex].position;
            Vector3 waypointUp = m_waypoints[m_targetWaypointIndex].up;
            {
                // Move at fixed speed towards target waypoint
                Vector3 direction = waypointPosition-currentPosition;
                float sqrDistance = direction.sqrMagnitude;
                Vector3 deltaMove = direction;
                float maxMoveDistance = m_distancePerSecond*Time.deltaTime;
                // Each frame's step is capped at speed times delta time, e.g. 50 per second at
                // 0.02 s moves 1 unit. When the rest fits within one step, the object lands
                // exactly on the waypoint and it counts as reached.
                if( sqrDistance > maxMoveDistance*maxMoveDistance )
                {
                    deltaMove.Normalize();
                    deltaMove *= maxMoveDistance;
                    reachedWaypoint = false;
                }

                // Perform movement from current waypoint to target
                transform.position = currentPosition + deltaMove;

                // Turning is skipped within 0.1 units of the target (0.01 squared) so LookRotation
                // never gets a near-zero direction.
                if( m_turnDegreesPerSecond > 0.0f && sqrDistance > 0.01f )
                {
                    // Rotate toward direction of travel
                    Quaternion newRotation = Quaternion.LookRotation( direction, waypointUp );
                    transform.rotation = Quaternion.RotateTowards( transform.rotation, newRotation, m_turnDegreesPerSecond*Time.deltaTime );
                }
            }

            // Waypoints are visited in array order after the first. At the end, looping goes back
            // to 0 and otherwise stops with -1.
            if( reachedWaypoint )
            {
                // Finished moving towards target waypoint, so work out what the next target is
                ++m_targetWaypointIndex;
                if( m_targetWaypointIndex >= m_waypoints.Length )
                {
                    m_targetWaypointIndex = m_loop ? 0 : -1;
                }
            }
        }
    }
}
