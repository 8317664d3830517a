/*
 * Prepares a local match each time the state is entered. It marks the game as single-device and
 * rebuilds the player list from the scroll view that matches the current mode. It then builds the
 * tower and moves on using the options container on the same object. Coming from Restart, the
 * loaded location is reused; otherwise the selected location and brick type load first and the
 * tower is built in the load callback.
 */
using Velralix.Common;

public class LocalGamePrepareState : IState
{
    public UIPlayerScrollViewController m_playerScrollPVC;
    public UIPlayerScrollViewController m_playerScrollPNP;

    #region Overrided functions

    public override void Enable(IState previousState)
    {
        base.Enable(previousState);

        Singleton<GameManager>.Instance.IsMultiplayerGame = false;
        Singleton<PlayerManager>.Instance.RemovePlayers();
        UIPlayerItem[] items = null;

        if (Singleton<GameManager>.Instance.Mode == GameManager.GameMode.VersusComp)
        {
            items = m_playerScrollPVC.GetItems(true);
        }
        else if (Singleton<GameManager>.Instance.Mode == GameManager.GameMode.PassNPlay)
        {
            items = m_playerScrollPNP.GetItems(true);
        }

        bool isFirst = true;

        foreach (UIPlayerItem item in items)
        {
            // Only the first item passes true as the third argument, which the multiplayer setup
            // uses to mark the starting player; -1 stands in the network id slot for local
            // players.
            Singleton<PlayerManager>.Instance.AddPlayer(item.InputText, item.m_isComputer, isFirst, -1);
            isFirst = false;
        }

        if (previousState.m_stateName == "Restart")
        {
            StartPlayState();
        }
        else
        {
            string locationName = Singleton<SkinManager>.Instance.LocationName;
            string brickTypeName = Singleton<SkinManager>.Instance.BrickTypeName;
            Singleton<SkinManager>.Instance.LoadLocation(locationName, brickTypeName, OnLocationLoaded);
        }
    }

    public override void Disable(IState nextState = null)
    {
        base.Disable(nextState);
    }

    #endregion

    #region Local functions

    private void OnLocationLoaded(string locationName)
    {
        StartPlayState();
    }

    private void StartPlayState()
    {
        Singleton<JengaTowerBuilder>.Instance.BuildTower();
        Singleton<GameManager>.Instance.Tower.InitStartState();
        ChangeState(GetComponent<ChangeStateOptionsContainer>());
    }

    #endregion
}
