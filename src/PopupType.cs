/// <summary>
/// Popups that UIPopupManager.ShowPopup(PopupType ...) knows; the value is kept in UIPopup.PopupID.
/// </summary>
public enum PopupType {
    Custom = 0,
    Disconnect = 1,
    FailedConnection = 2,
    FailedConnectionCCULimitReached = 3,
    FailedRejoin = 4,
    FailedConnectionToRoom = 5,
    OpponentNotRespond = 6,
    DisconnectInGame = 7,
    UpdateServerDataFailure = 8,
    ConfirmReturnToGame = 9,
    PurchaseFailedByNotConnect = 10,
    LoginWithServiceFailed = 11,
    UnlinkServiceFailed = 12,
    PurchaseByRMFailed = 13
}
