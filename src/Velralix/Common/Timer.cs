using System;
using UnityEngine;

namespace Velralix.Common
{
    /// <summary>
    /// Usefull class of timer system
    /// </summary>
	[Serializable]
    public class Timer
    {
		
		/// <summary>
		/// Taimer minimum random sec
		/// </summary>
		public float m_minRandomPeriod;
		/// <summary>
		/// Taimer maximum random sec
		/// </summary>
		public float m_maxRandomPeriod;
		/// <summary>
		/// Taimer period time in sec
		/// </summary>
		public float m_period;
		/// <summary>
		/// Time is elapsed event
		/// </summary>
        public Action OnElapsed;
        private float m_time;
        /// <summary>
        /// The default constructor
        /// </summary>
        /// <param name="period">Period</param>
        /// <param name="minRandomPeriod">The minimum random period</param>
        /// <param name="maxRandomPeriod">The maximum random period</param>
		public Timer (float period, float minRandomPeriod = 0, float maxRandomPeriod = 0)
		{
			m_period = period;

			m_minRandomPeriod = minRandomPeriod;
			m_maxRandomPeriod = maxRandomPeriod;
		}
        /// <summary>
        /// The update taimer
        /// </summary>
        /// <param name="deltaTime">The Time.deltaTime</param>
        public void Update(float deltaTime)
        {
			// Overshoot past the period is dropped when m_time is reset, so intervals drift by up
			// to one frame.
			m_time += deltaTime;
            if (m_time >= m_period)
            {
                // OnElapsed must be subscribed before the first elapse, or invoking the null
                // delegate throws.
                OnElapsed();
                m_time = 0;

                // Random intervals are on only when the max is non-zero; the first interval is
                // always m_period, and later ones come from Random.Range(min, max).
                if (!Mathf.Approximately(m_maxRandomPeriod, 0)){
					m_period = UnityEngine.Random.Range(m_minRandomPeriod, m_maxRandomPeriod);
				}
            }
        }
        /// <summary>
        /// Taimer reset
        /// </summary>
        public void Reset()
        {
            m_time = 0;
        }

    }
}
