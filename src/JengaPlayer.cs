/*
 * Holds a player's name, network id and computer flag. Level is read on each access: from the
 * network manager by id while in a Photon room, otherwise from local player data.
 */
using UnityEngine;
using Velralix.Common;

public class JengaPlayer
{
    public string m_name;
    public int m_networkId;
    private bool m_isComputer;

    public JengaPlayer(string name, int networkId, bool isComputer = false)
    {
        m_name = name;
        m_networkId = networkId;
        m_isComputer = isComputer;
    }

    public bool IsComputer => m_isComputer;
    public int Level
    {
        get
        {
            var level = 1;
            if (PhotonNetwork.inRoom)
            {
                level = NetworkManager.Instance.GetPlayerLevelById(m_networkId);
            }
            else
                level = PlayerData.Instance.Level;
            return level;
        }
    }
}
