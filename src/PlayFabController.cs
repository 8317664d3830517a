using System;
using System.Collections.Generic;
using DG.Tweening;
using GooglePlayGames;
using PlayFab;
using PlayFab.ClientModels;
using Json = PlayFab.Json;
using Velralix.Common;
using StringBuilder = System.Text.StringBuilder;
#if UNITY_ANDROID
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
#endif
using UnityEngine;
using UnityEngine.Purchasing;

public class PlayFabController : Singleton<PlayFabController> {

    public enum AuthenticationState {
        Nothing,
        Authenticating,
        AuthenticationFailure,
        LinkingService,
        Linked,
        LinkServiceFailure,
        UnlinkingService, 
        Unlinked,
        UnlinkServiceFailure,
        GetUserDataFailure,
        GetCatalogItemsFailure,
        GetUserInventoryFailure,
        GetUserProfileFailure,
        Authenticated
    }

    public enum AuthenticationMode {
        Unknown,        
        LoginByID,
        LoginByService,
        LoginByServicePrimary,
    }

    public enum AuthenticationServiceType {
        Unknown,
        PlayFabDeviceId,        
        Google
    }

    public enum ErrorCode {
        None,
        PlayFabError,           
        UserUnloggined,         
        ServiceAuthenticationFailed    
    }

    const string LOGIN_PLATFORM_SAVEKEY = "login_platform";
    const string VC_CODE = "GM"; //Currency Code

    public static event Action<AuthenticationState> OnAutenticationStateChanged = (a) => {};
    public static event Action OnAutenticationStarted = () => {};
    public static event Action<bool, PlayFabError> OnAutenticationCompleted = (a, b) => {};
    public static event Action<List<CatalogItem>> OnCatalogItemsReceived = (a) => {};
    public static event Action OnInventoryReceived = () => {};

    public bool IsLoggedIn { get { return PlayFabClientAPI.IsClientLoggedIn(); } }

    public AuthenticationState AuthState { get { return m_authState; } }
    public AuthenticationMode AuthMode { get { return m_authenticationMode; } }
    public AuthenticationServiceType CurrLoginPlatform { get { return m_currentLoginPlatform; } }

    AuthenticationState m_authState;
    AuthenticationMode m_authenticationMode;

    AuthenticationServiceType m_currentLoginPlatform;
    bool m_isInitialized = false;

    Action<bool, ErrorCode, PlayFabError> callbackLoginWithServiceComplited; 
    
    private PlayerProfileModel m_lastPlayerProfile;
    private string m_displayName;
    private string m_playerPlayFabId;

    #region MonoBehaviour
    void Awake() {
        m_currentLoginPlatform = (AuthenticationServiceType)PlayerPrefs.GetInt(LOGIN_PLATFORM_SAVEKEY, (int)AuthenticationServiceType.PlayFabDeviceId);
    }

    void Start() {
        Initialize();
    }
    #endregion
    #region Public
    public void Initialize() {
        if (!m_isInitialized) {
            m_isInitialized = true;
            PlayFabSettings.TitleId = "PLAYFAB_TITLE_ID";
        }
    }

    public bool Authenticate(bool isFaked = false) {
        if (AuthState != AuthenticationState.Nothing && AuthState != AuthenticationState.Authenticated) {
            return false;
        }

        bool result = true;
        
        if (isFaked) {
            SetAuthenticationState(AuthenticationState.Authenticated);
        } else {
            result = InternalAuthenticate(CurrLoginPlatform);
        }

        return result;
    }

    /// <summary>
    /// Login by Google Play Games service.
    /// This method changes AuthState to Authenticating.
    /// 
    /// If login is successful, the login platform is changed to Google.
    /// </summary>
    /// <param name="callbackCompleted">Callback completed.</param>
    public void LoginWithGoogleAccount(Action<bool, ErrorCode, PlayFabError> callbackCompleted) {
        m_authenticationMode = AuthenticationMode.LoginByServicePrimary;
        SetAuthenticationState(AuthenticationState.Authenticating);
        callbackLoginWithServiceComplited = callbackCompleted;
        Singleton<GPGController>.Instance.Authenticate(this.OnGPGUserAuthenticatedByLogin); // try silent authenticate before login to playfab
    }

    /// <summary>
    /// This method changes AuthState to "Unlinking Service" state then sends a request to unlink the Google account.
    /// In the process of unlinking, AuthState changes to "Unlinked" or "UnlinkServiceFailure",
    /// and the login platform returns to PlayFabDeviceId.
    /// 
    /// If the user is not logged in, the callback receives UserUnloggined and authentication starts.
    /// </summary>
    /// <param name="completeCallback">Complete callback.</param>
    public void LogoutGoogleAccount(Action<ErrorCode, PlayFabError> completeCallback = null) {

        if (PlayFabClientAPI.IsClientLoggedIn()) {

            SetAuthenticationState(AuthenticationState.UnlinkingService);

            var request = new UnlinkGoogleAccountRequest();

            PlayFabClientAPI.UnlinkGoogleAccount(request, result => {
                Singleton<GPGController>.Instance.SingOut();

                SetLoginPlatform(AuthenticationServiceType.PlayFabDeviceId);

                SetAuthenticationState(AuthenticationState.Unlinked);

                if (completeCallback != null) {
                    completeCallback(ErrorCode.None, null);
                }

            }, error => {

                SetLoginPlatform(AuthenticationServiceType.PlayFabDeviceId);

                SetAuthenticationState(AuthenticationState.UnlinkServiceFailure);

                if (completeCallback != null) {
                    completeCallback(ErrorCode.PlayFabError, error);
                }

            });



        } else {
            if (completeCallback != null) {
                completeCallback(ErrorCode.UserUnloggined, null);
            }

            Authenticate();
        }
    }

    public void SendUpdateDisplayName(string displayName, Action<ErrorCode, PlayFabError> completeCallback = null) {
        if (PlayFabClientAPI.IsClientLoggedIn()) {
            PlayFabClientAPI.UpdateUserTitleDisplayName(new UpdateUserTitleDisplayNameRequest {
                                                                            DisplayName = displayName,
                                                                        }, result => {
                Debug.Log("PlayFabController The player's display name is now: " + result.DisplayName);
                this.m_displayName = result.DisplayName;
                if (completeCallback != null) {
                    completeCallback(ErrorCode.None, null);
                }
            }, (error) => {
                Debug.LogError("PlayFabController Update display name failure: " + error.ErrorMessage);
                if (completeCallback != null) {
                    completeCallback(ErrorCode.PlayFabError, error);
                }
            });
        } else {
            if (completeCallback != null) {
                completeCallback(ErrorCode.UserUnloggined, null);
            }
        }
    }

    public void PurchaseItem(string itemId, int price, Action<ErrorCode, PlayFabError> completeCallback = null) {

        if (PlayFabClientAPI.IsClientLoggedIn()) {
            var request = new PurchaseItemRequest();
            request.ItemId = itemId;
            request.Price = price;
            request.VirtualCurrency = VC_CODE;

            PlayFabClientAPI.PurchaseItem(request, (result) => {
                if (completeCallback != null) {
                    completeCallback(ErrorCode.None, null);
                }
            }, (error) => {
                if (completeCallback != null) {
                    completeCallback(ErrorCode.PlayFabError, error);
                }
            });
        } else {
            if (completeCallback != null) {
                completeCallback(ErrorCode.UserUnloggined, null);
            }
        }
    }

    public void SendGameMatchCompletedEvent(int turnCount, int winnerState, Action<ErrorCode, PlayFabError, Json.JsonObject> completeCallback = null) {
        if (PlayFabClientAPI.IsClientLoggedIn()) {
            var request = new ExecuteCloudScriptRequest {
                FunctionName = "gameMatchCompleted",
                FunctionParameter = new Dictionary<string, object>() {
                    { "turns", turnCount},
                    { "winnerState", winnerState}
                }
            };
            
            PlayFabClientAPI.ExecuteCloudScript(request, result => {
                if (completeCallback != null) {
                    completeCallback(ErrorCode.None, null, result.FunctionResult as Json.JsonObject);
                }
            }, error => {
                if (completeCallback != null) {
                    completeCallback(ErrorCode.PlayFabError, error, null);
                }
            });
        } else {
            if (completeCallback != null) {
                completeCallback(ErrorCode.UserUnloggined, null, null);
            }
        }
    }

    public void SendRewardVideoCompletedEvent(string appName, string adNetworkName, Action<ErrorCode, PlayFabError, Json.JsonObject> completeCallback = null) {
        if (PlayFabClientAPI.IsClientLoggedIn()) {
            var request = new ExecuteCloudScriptRequest {
                FunctionName = "rewardVideoImpressionCompleted",
                FunctionParameter = new Dictionary<string, object>() {
                    { "user_id", SystemInfo.deviceUniqueIdentifier},
                    { "date", DateTime.UtcNow.ToString()},
                    { "network", adNetworkName},
                    { "app", appName},
                    { "catalogVersion", "1.0"},
                    { "bundleId", "freegems.bundle"}
                }
            };

            PlayFabClientAPI.ExecuteCloudScript(request, result => {
                if (completeCallback != null) {
                    completeCallback(ErrorCode.None, null, result.FunctionResult as Json.JsonObject);
                }
            }, error => {
                if (completeCallback != null) {
                    completeCallback(ErrorCode.PlayFabError, error, null);
                }
            });
        } else {
            if (completeCallback != null) {
                completeCallback(ErrorCode.UserUnloggined, null, null);
            }
        }
    }
    #endregion

    bool InternalAuthenticate(AuthenticationServiceType authServiceType) {
        Debug.Log("PlayFabController.InternalAuthenticate() " + AuthState);
        SetAuthenticationState(AuthenticationState.Authenticating);        
        
        LoginOnAndroid(authServiceType);

        return true;
    }

    void LoginOnAndroid(AuthenticationServiceType authServiceType) {
        switch (authServiceType) {
            case AuthenticationServiceType.PlayFabDeviceId:            
                m_authenticationMode = AuthenticationMode.LoginByID;    
                var request = new LoginWithAndroidDeviceIDRequest {
                    AndroidDeviceId = SystemInfo.deviceUniqueIdentifier,
                    AndroidDevice = SystemInfo.deviceModel,
                    OS = SystemInfo.operatingSystem,
                    CreateAccount = true
                };
                
                PlayFabClientAPI.LoginWithAndroidDeviceID(request, OnLoginSuccess, OnLoginFailure);
                break;
            case AuthenticationServiceType.Google:
                m_authenticationMode = AuthenticationMode.LoginByService;
                Singleton<GPGController>.Instance.Authenticate(this.OnGPGUserAuthenticatedByLogin);
                break;
        }
    }

    void LoginOnIOS() {
    }

    void UpdateSkinsStatesFromServer(List<ItemInstance> items) {
        // set all items state unpurchased. this state will be default
        Singleton<SkinManager>.Instance.SetupAllSkinAsUnpurchased(instantSave: true);

        bool isAdDisabled = false;
        foreach(ItemInstance item in items) {
            // set state purchased from server and save this state. 
            Singleton<SkinManager>.Instance.SetupSkinAsPurchased(item.ItemId, true);
            if (!isAdDisabled) {
                isAdDisabled = item.ItemId == "noads";
            }
        }
        Singleton<PlayerData>.Instance.AdDisabled = isAdDisabled;

        //set default non purchased skins, if they are not purchased on this account
        if (!Singleton<SkinManager>.Instance.IsSkinPurchased(SkinManager.SkinType.Brick, 
                                                             Singleton<SkinManager>.Instance.BrickItemId)) {
            Singleton<SkinManager>.Instance.SetBrickDefault();
        }

        if (!Singleton<SkinManager>.Instance.IsSkinPurchased(SkinManager.SkinType.Location, 
                                                             Singleton<SkinManager>.Instance.LocationItemId)) {
            Singleton<SkinManager>.Instance.SetLocationDefault();
        }

        OnInventoryReceived();
    }

    void SendRequestUpdateCatalogItems() {
        var request = new GetCatalogItemsRequest();
        PlayFabClientAPI.GetCatalogItems(request, resutl => {
            foreach (var item in resutl.Catalog) {
                uint price = 0;
                if (item.VirtualCurrencyPrices.TryGetValue(VC_CODE, out price)) {
                    Singleton<SkinManager>.Instance.SetItemPrice(item.ItemId, (int)price);
                }
            }
        }, error => {
        });
    }

    public void SendRequestStoreItems(string storeId, Action<ErrorCode, PlayFabError, GetStoreItemsResult> callbackCompleted = null) {
        if (PlayFabClientAPI.IsClientLoggedIn()) {
            var request = new GetStoreItemsRequest() {
                StoreId = storeId
            };

            PlayFabClientAPI.GetStoreItems(request, result => {
                if (callbackCompleted != null) {
                    callbackCompleted(ErrorCode.None, null, result);
                }
            }, error => {
                if (callbackCompleted != null) {
                    callbackCompleted(ErrorCode.PlayFabError, error, null);
                }
            });

        } else {
            if (callbackCompleted != null) {
                callbackCompleted(ErrorCode.UserUnloggined, null, null);
            }
        }
    }

    public void SendRequestUpdateUserInventory(Action<bool, PlayFabError> callbackCompleted = null) {
        if (PlayFabClientAPI.IsClientLoggedIn()) {
            var request = new GetUserInventoryRequest() {
                CharacterId = m_playerPlayFabId
            };

            PlayFabClientAPI.GetUserInventory(request, inventoryResult => {
                int outMoney;
                bool hasGetCurrency = inventoryResult.VirtualCurrency.TryGetValue(VC_CODE, out outMoney);
                if (hasGetCurrency) {
                    Singleton<PlayerData>.Instance.MoneyCout = outMoney;
                } else {
                    Debug.LogWarning("Get Virtual Currency Not Found!");
                }
                    
                UpdateSkinsStatesFromServer(inventoryResult.Inventory);

                if (callbackCompleted != null) {
                    callbackCompleted(true, null);
                }
            }, (error) => {
                if (callbackCompleted != null) {
                    callbackCompleted(false, error);
                }
            });
        } else {
            if (callbackCompleted != null) {
                callbackCompleted(false, null);
            }
        }
    }

    void SendRequestUpdateAllLocalUserData(string playFabId) {
        Debug.Log("PlayFabController.SendRequestUpdateAllLocalUserData()");

        var request = new GetPlayerProfileRequest { 
                                                    PlayFabId = playFabId
                                                  };

        PlayFabClientAPI.GetPlayerProfile(request, profileResult => {
                                                        // update display name
                                                        m_lastPlayerProfile = profileResult.PlayerProfile;                                                        
                                                        m_displayName = profileResult.PlayerProfile.DisplayName;
                                                        if (profileResult.PlayerProfile.DisplayName == null) {
                                                            SendUpdateDisplayName(Singleton<PlayerData>.Instance.PlayerName);  
                                                        }
                                                        else {
                                                            Singleton<PlayerData>.Instance.PlayerName = profileResult.PlayerProfile.DisplayName;
                                                        }
                                                  
                                                        
                                                        var catalogRequest = new GetCatalogItemsRequest();
                                                        PlayFabClientAPI.GetCatalogItems(catalogRequest, catalogResult => {
                                                           foreach(var item in catalogResult.Catalog) {
                                                                uint price = 0;
                                                                if (item.VirtualCurrencyPrices.TryGetValue(VC_CODE, out price)) {
                                                                    Singleton<SkinManager>.Instance.SetItemPrice(item.ItemId, (int)price);
                                                                }
                                                            }
                                                            OnCatalogItemsReceived(catalogResult.Catalog);

                                                            var inventoryrequest = new GetUserInventoryRequest() {
                                                                CharacterId = playFabId
                                                            };

                                                            PlayFabClientAPI.GetUserInventory(inventoryrequest, inventoryResult => {
                                                                int outMoney;
                                                                bool hasGetCurrency = inventoryResult.VirtualCurrency.TryGetValue(VC_CODE, out outMoney);
                                                                if (hasGetCurrency) {
                                                                    Singleton<PlayerData>.Instance.MoneyCout = outMoney;
                                                                } else {
                                                                    Debug.LogWarning("Get Virtual Currency Not Found!");
                                                                }
                                                                    
                                                                UpdateSkinsStatesFromServer(inventoryResult.Inventory);


                                                                var dataRequest = new GetUserDataRequest {
                                                                                                PlayFabId = playFabId,
                                                                                                Keys = new List<string>{
                                                                                                    "exp"
                                                                                                }
                                                                };
                                                                
                                                                PlayFabClientAPI.GetUserReadOnlyData(dataRequest, userDataResult => {
                                                                    // update display name
                                                                    if (profileResult.PlayerProfile.DisplayName == null) {
                                                                        SendUpdateDisplayName(Singleton<PlayerData>.Instance.PlayerName);  
                                                                    }
                                                                    else {
                                                                        Singleton<PlayerData>.Instance.PlayerName = profileResult.PlayerProfile.DisplayName;
                                                                    }
                                                                    
                                                                    
                                                                    UserDataRecord recivedExpRecord;
                                                                    if (userDataResult.Data.TryGetValue("exp", out recivedExpRecord)) {
                                                                        Singleton<PlayerData>.Instance.Experience = Convert.ToInt32(recivedExpRecord.Value);
                                                                    } else {
                                                                        Singleton<PlayerData>.Instance.Experience = 0;
                                                                    }

                                                                    // Complete Auth.
                                                                    Debug.Log("PlayFabController Authenticated Completed");
                                                                    SetAuthenticationState(AuthenticationState.Authenticated);
                                                                }, error => {
                                                                    SetAuthenticationState(AuthenticationState.GetUserDataFailure, error);
                                                                });
                                                            }, error => {
                                                                SetAuthenticationState(AuthenticationState.GetUserInventoryFailure, error);
                                                            });

                                                        }, error => {
                                                            SetAuthenticationState(AuthenticationState.GetCatalogItemsFailure, error);
                                                        });
                                                    }, error => {
                                                        SetAuthenticationState(AuthenticationState.GetUserProfileFailure, error);
                                                  });
    }

	void SetAuthenticationState(AuthenticationState state, PlayFabError error = null) {
        m_authState = state;

        switch(m_authState) {                
                case AuthenticationState.Authenticating:
                    OnAutenticationStarted();
                    break;
                case AuthenticationState.AuthenticationFailure:
                case AuthenticationState.LinkServiceFailure:
                case AuthenticationState.GetUserDataFailure:
                case AuthenticationState.GetCatalogItemsFailure:
                case AuthenticationState.GetUserInventoryFailure:
                case AuthenticationState.GetUserProfileFailure:
                SetAuthenticationState(AuthenticationState.Nothing);
                OnAutenticationCompleted(false, error);
                    break;
                case AuthenticationState.Authenticated:
                SetAuthenticationState(AuthenticationState.Nothing);
                    OnAutenticationCompleted(true, null);
                    break;                    
                case AuthenticationState.Linked:
                case AuthenticationState.Unlinked:
                case AuthenticationState.UnlinkServiceFailure:
                    SetAuthenticationState(AuthenticationState.Nothing);
                    break;
                    
        }

        OnAutenticationStateChanged(state);
    }

    PlayFab.ClientModels.LinkedPlatformAccountModel GetLinkedPlatformModel(LoginIdentityProvider platform) {
        LinkedPlatformAccountModel result = null;

        if (m_lastPlayerProfile.LinkedAccounts != null) {
            foreach (var item in m_lastPlayerProfile.LinkedAccounts) {
                if (item != null && item.Platform == platform ) {
                    result = item;
                    break;
                }
            }
        }

        return result;
    }

    void NotifyCallbackLoginWithServiceComplited(bool success, ErrorCode errorCode, PlayFabError error) {
        if (m_authenticationMode == AuthenticationMode.LoginByServicePrimary && callbackLoginWithServiceComplited != null) {
            callbackLoginWithServiceComplited(success, errorCode, error);
            callbackLoginWithServiceComplited = null;
        }
    }

    void SetLoginPlatform(AuthenticationServiceType platform) {
        m_currentLoginPlatform = platform;
        PlayerPrefs.SetInt(LOGIN_PLATFORM_SAVEKEY, (int)m_currentLoginPlatform);
    }

    #region GPG Callbacks
    private void OnGPGUserAuthenticatedByLogin(bool success) {
        Debug.Log("PlayFabController.OnGPGUserAuthenticatedByLogin() success:" + success);

        if (success) {
            // get server auth code
            string serverAuthCode = PlayGamesPlatform.Instance.GetServerAuthCode();
            string userGoogleId = PlayGamesPlatform.Instance.GetUserId();

            bool createAcountOption = m_authenticationMode != AuthenticationMode.LoginByServicePrimary;

            var request = new LoginWithGoogleAccountRequest { 
                                                                TitleId = PlayFabSettings.TitleId,
                                                                ServerAuthCode = serverAuthCode,
                                                                CreateAccount = createAcountOption
                                                            };

            PlayFabClientAPI.LoginWithGoogleAccount(request, OnGoogleLoginSuccess, OnGoogleLoginFailure);

        } else {
            // signed out.
            switch(m_authenticationMode) {                
                default:
                    //error login to service, login by ID
                    InternalAuthenticate(AuthenticationServiceType.PlayFabDeviceId);
                    break;
                    
                case AuthenticationMode.LoginByServicePrimary:
                    SetAuthenticationState(AuthenticationState.AuthenticationFailure);
                    NotifyCallbackLoginWithServiceComplited(false, ErrorCode.ServiceAuthenticationFailed, null);
                    break;
            }
        }
    }
    #endregion

    #region PlayFabCallBacks 

    // Login By Device ID
    void OnLoginSuccess(LoginResult result) {
        m_playerPlayFabId = result.PlayFabId;
        SetLoginPlatform(AuthenticationServiceType.PlayFabDeviceId);
        SendRequestUpdateAllLocalUserData(result.PlayFabId);
    }

    void OnLoginFailure(PlayFabError error) {
        Debug.LogWarning("PlayFabController Something went wrong with your first API call. " + error.ErrorMessage);        
        SetAuthenticationState(AuthenticationState.AuthenticationFailure, error);
    }

    //Login by google acount
    void OnGoogleLoginSuccess(LoginResult result) {
        Debug.Log("PlayFabController.OnGoogleLoginSuccess() ");
        if (m_authenticationMode == AuthenticationMode.LoginByServicePrimary) {
            SetLoginPlatform(AuthenticationServiceType.Google);
        }
        m_playerPlayFabId = result.PlayFabId;
        SendRequestUpdateAllLocalUserData(result.PlayFabId);
        NotifyCallbackLoginWithServiceComplited(true, ErrorCode.None, null);
    }

    void OnGoogleLoginFailure(PlayFabError error) {
        Debug.Log("PlayFabController.OnGoogleLoginFailure() " + error.Error + " message:" + error.ErrorMessage);
        if (m_authenticationMode == AuthenticationMode.LoginByServicePrimary) {
            if( error.Error == PlayFabErrorCode.AccountNotFound ||
                error.Error == PlayFabErrorCode.AccountDeleted ||
                error.Error == PlayFabErrorCode.AccountNotLinked) {
                if (Singleton<GPGController>.Instance.IsAuthenticated) {
                    PlayGamesPlatform.Instance.GetAnotherServerAuthCode(false, (serverAuthCode) => {
                        SetAuthenticationState(AuthenticationState.LinkingService);
                        Debug.Log("PlayFabController.OnGoogleLoginFailure() Got another server auth code: " + serverAuthCode);

                        var request = new LinkGoogleAccountRequest() {
                                                        ForceLink = true,
                                                        ServerAuthCode = serverAuthCode
                                                   };

                        PlayFabClientAPI.LinkGoogleAccount(request, OnGoogleLinkSuccess, OnGoogleLinkFailure);
                    });
                    return;
                }

            }
        }
        Singleton<GPGController>.Instance.SingOut();
        SetLoginPlatform(AuthenticationServiceType.PlayFabDeviceId);
        SetAuthenticationState(AuthenticationState.AuthenticationFailure, error);
        NotifyCallbackLoginWithServiceComplited(false, ErrorCode.PlayFabError, error);
    }

    void OnGoogleLinkSuccess(LinkGoogleAccountResult result) {
        Debug.Log("PlayFabController.OnLinkSuccess()");
        SetLoginPlatform(AuthenticationServiceType.Google);
        Singleton<PlayerData>.Instance.PlayerName = Singleton<GPGController>.Instance.UserDisplayName;
        SendUpdateDisplayName(Singleton<PlayerData>.Instance.PlayerName);
        SetAuthenticationState(AuthenticationState.Authenticated);
        NotifyCallbackLoginWithServiceComplited(true, ErrorCode.None, null);
    }

    void OnGoogleLinkFailure(PlayFabError error) {
        Debug.Log("PlayFabController.OnLinkFailuer() " + error.Error + " message:" + error.ErrorMessage);
        Singleton<GPGController>.Instance.SingOut();
        SetLoginPlatform(AuthenticationServiceType.PlayFabDeviceId);
        SetAuthenticationState(AuthenticationState.LinkServiceFailure, error);
        NotifyCallbackLoginWithServiceComplited(false, ErrorCode.PlayFabError, error);
    }
    #endregion

}
