/*
 * Gives each MonoBehaviour type T one scene instance, found on first use through the static
 * Instance property.
 */
using UnityEngine;

namespace Velralix.Common
{
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        protected static T m_instance;

        public static T Instance
        {
            get
            {
                // Unity's null check also treats destroyed objects as null. If the search finds
                // nothing, an error is logged and null is returned.
                if (m_instance == null)
                {
                    m_instance = (T)FindObjectOfType(typeof(T));

                    if (m_instance == null)
                    {
                        Debug.LogError($"An instance of {typeof(T)} is needed in the scene, but there is none.");
                    }
                }

                return m_instance;
            }
        }
    }
}
