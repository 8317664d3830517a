/*
 * Keeps the ordered list of players in a match and tracks whose turn it is, as an index into that
 * list plus the player at that index. Players are registered with AddPlayer or AddExistsPlayer.
 * The current player is set by AddPlayer's start flag, StartPlayerTurn or either NextPlayer
 * overload, but only the NextPlayer overloads and NotifyChangePlayer raise OnChangePlayer. Turn
 * order wraps from the last player back to the first, and players can be looked up by name or by
 * network id.
 */
using System.Collections.Generic;
using UnityEngine;
using Velralix.Common;
using System;

public class PlayerManager : Singleton<PlayerManager>
{
    private int m_currPlayerIndex;
    private JengaPlayer m_currPlayer;

    private List<JengaPlayer> m_players = new List<JengaPlayer>();
    
    /// <summary>
    /// The empty default handler lets every method invoke the event without a null check, even when
    /// nothing has subscribed.
    /// </summary>
    public static event Action<JengaPlayer> OnChangePlayer = (a) => { };

    public JengaPlayer CurrPlayer { get => m_currPlayer; }
    public int PlayerCount { get => m_players.Count; }

    /// <summary>
    /// Reports false while no current player is set, for example before a start player has been
    /// chosen.
    /// </summary>
    public bool IsCurrentPlayerAI
    {
        get
        {
            bool result = false;

            if (CurrPlayer != null)
            {
                result = CurrPlayer.IsComputer;
            }

            return result;
        }
    }

    /// <summary>
    /// Returns the new player's index in the list. With isStartedPlayer the player becomes current
    /// without raising OnChangePlayer.
    /// </summary>
    public int AddPlayer(string name, bool isComputer, bool isStartedPlayer = false, int networkId = -1)
    {
        JengaPlayer player = new JengaPlayer(name, networkId, isComputer);

        m_players.Add(player);

        if (isStartedPlayer)
        {
            m_currPlayerIndex = m_players.Count - 1;
            m_currPlayer = player;
        }

        return m_players.Count - 1;
    }

    public void AddExistsPlayer(JengaPlayer player)
    {
        m_players.Add(player);
    }

    /// <summary>
    /// Only the list is cleared; m_currPlayerIndex and m_currPlayer keep their old values until
    /// another turn is set.
    /// </summary>
    public void RemovePlayers()
    {
        m_players.Clear();
    }

    /// <summary>
    /// Advances with wraparound: with three players and index 2, the index becomes 0. At least one
    /// player must be registered.
    /// </summary>
    public void NextPlayer()
    {
        m_currPlayerIndex++;

        if (m_currPlayerIndex >= m_players.Count)
        {
            m_currPlayerIndex = 0;
        }

        m_currPlayer = m_players[m_currPlayerIndex];

        OnChangePlayer(m_currPlayer);
    }

    public void NextPlayer(JengaPlayer jengaPlayer)
    {
        // The player must already be in the list, because IndexOf gives -1 otherwise and the
        // indexer below then throws.
        m_currPlayerIndex = m_players.IndexOf(jengaPlayer);

        m_currPlayer = m_players[m_currPlayerIndex];
        
        OnChangePlayer(m_currPlayer);
    }

    public void NotifyChangePlayer()
    {
        OnChangePlayer(m_currPlayer);
    }

    /// <summary>
    /// Peeks at the following player with the same wraparound as NextPlayer, but changes no state
    /// and raises no event.
    /// </summary>
    public JengaPlayer GetNextPlayer()
    {
        int nextIndex = m_currPlayerIndex + 1;

        if (nextIndex >= m_players.Count)
        {
            nextIndex = 0;
        }

        return m_players[nextIndex];
    }

    /// <summary>
    /// Sets the turn silently. If no player has that name, FindPlayer returns null, so the index
    /// becomes -1 and CurrPlayer becomes null.
    /// </summary>
    public void StartPlayerTurn(string playerName)
    {
        JengaPlayer player = FindPlayer(playerName);
        m_currPlayerIndex = m_players.IndexOf(player);
        m_currPlayer = player;
    }

    /// <summary>
    /// Does a linear search on the exact name. With duplicate names the first one added wins, and
    /// null comes back when nothing matches.
    /// </summary>
    public JengaPlayer FindPlayer(string playerName)
    {
        JengaPlayer retPlayer = null;

        for (int i = 0; i < m_players.Count; i++)
        {
            if (m_players[i].m_name == playerName)
            {
                retPlayer = m_players[i];
                break;
            }
        }

        return retPlayer;
    }

    public JengaPlayer FindPlayerByNetworkId(int id)
    {
        // List.Find returns null when no player has this id.
        return m_players.Find((p) => p.m_networkId == id);
    }
}
