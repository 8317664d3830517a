/*
 * Attaches named state-change options to a GameObject. FindContainerByName searches the source and
 * all its children, inactive ones included. It returns the first container whose name matches
 * exactly, or null when none matches.
 */
using UnityEngine;

public class ChangeStateOptionsContainer : MonoBehaviour
{
    public string m_containerName;
    public IState.ChangeStateOptions m_changeStateOptions;

    #region static functions

    public static ChangeStateOptionsContainer FindContainerByName(Transform source, string name)
    {
        ChangeStateOptionsContainer result = null;
        ChangeStateOptionsContainer[] comps = source.GetComponentsInChildren<ChangeStateOptionsContainer>(true);

        foreach (ChangeStateOptionsContainer comp in comps)
        {
            if (comp.m_containerName == name)
            {
                result = comp;
                break;
            }
        }
        
        return result;
    }

    #endregion
}
