// Stand-in for the PlayFab backend and sign-in (plain): one in-memory account per process, reached
// by device id. It starts empty (no display name, no items, 0 gems, no experience); the display
// name can be set; purchases are refused for want of gems; cloud scripts and Google sign-in fail.
// Every answer arrives through its callback on a later frame.
using System;
using System.Collections.Generic;
using PlayFab.ClientModels;
using StubServices;

namespace PlayFab {
    public static class PlayFabSettings {
        public static string TitleId;
    }

    public enum PlayFabErrorCode {
        AccountNotFound,
        AccountDeleted,
        AccountNotLinked,
        InsufficientFunds,
        CloudScriptNotFound,
        InvalidGoogleToken,
        NotAuthenticated
    }

    public class PlayFabError {
        public PlayFabErrorCode Error;
        public string ErrorMessage;
    }

    public static class PlayFabClientAPI {
        private const string PLAYER_ID = "LOCALPLAYER";

        private static bool ms_isLoggedIn;
        private static string ms_displayName;
        private static readonly List<ItemInstance> ms_inventory = new List<ItemInstance>();
        private static readonly Dictionary<string, int> ms_currencies = new Dictionary<string, int> { { "GM", 0 } };

        public static bool IsClientLoggedIn() {
            return ms_isLoggedIn;
        }

        /// <summary>
        /// The request is ignored and the login always succeeds on a later frame, so errorCallback
        /// is never called; PlayFab answers AccountNotFound for an unknown device when
        /// CreateAccount is false.
        /// </summary>
        public static void LoginWithAndroidDeviceID(LoginWithAndroidDeviceIDRequest request,
            Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback) {
            NextFrame.Post(() => {
                ms_isLoggedIn = true;
                resultCallback(new LoginResult { PlayFabId = PLAYER_ID });
            });
        }

        public static void LoginWithGoogleAccount(LoginWithGoogleAccountRequest request,
            Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback) {
            Fail(errorCallback, PlayFabErrorCode.InvalidGoogleToken, "Google sign-in is not available");
        }

        public static void LinkGoogleAccount(LinkGoogleAccountRequest request,
            Action<LinkGoogleAccountResult> resultCallback, Action<PlayFabError> errorCallback) {
            Fail(errorCallback, PlayFabErrorCode.InvalidGoogleToken, "Google sign-in is not available");
        }

        public static void UnlinkGoogleAccount(UnlinkGoogleAccountRequest request,
            Action<UnlinkGoogleAccountResult> resultCallback, Action<PlayFabError> errorCallback) {
            Fail(errorCallback, PlayFabErrorCode.AccountNotLinked, "No Google account is linked");
        }

        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request,
            Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback) {
            if (!Check(errorCallback)) return;
            NextFrame.Post(() => {
                ms_displayName = request.DisplayName;
                resultCallback(new UpdateUserTitleDisplayNameResult { DisplayName = ms_displayName });
            });
        }

        /// <summary>
        /// The local account's profile comes back whatever PlayFabId asks for, whereas PlayFab
        /// looks up that player.
        /// </summary>
        public static void GetPlayerProfile(GetPlayerProfileRequest request,
            Action<GetPlayerProfileResult> resultCallback, Action<PlayFabError> errorCallback) {
            if (!Check(errorCallback)) return;
            NextFrame.Post(() => resultCallback(new GetPlayerProfileResult {
                PlayerProfile = new PlayerProfileModel { DisplayName = ms_displayName }
            }));
        }

        /// <summary>
        /// The catalog is always empty here, unlike PlayFab, which returns the title's catalog.
        /// </summary>
        public static void GetCatalogItems(GetCatalogItemsRequest request,
            Action<GetCatalogItemsResult> resultCallback, Action<PlayFabError> errorCallback) {
            if (!Check(errorCallback)) return;
            NextFrame.Post(() => resultCallback(new GetCatalogItemsResult { Catalog = new List<CatalogItem>() }));
        }

        public static void GetStoreItems(GetStoreItemsRequest request,
            Action<GetStoreItemsResult> resultCallback, Action<PlayFabError> errorCallback) {
            if (!Check(errorCallback)) return;
            NextFrame.Post(() => resultCallback(new GetStoreItemsResult()));
        }

        public static void GetUserInventory(GetUserInventoryRequest request,
            Action<GetUserInventoryResult> resultCallback, Action<PlayFabError> errorCallback) {
            if (!Check(errorCallback)) return;
            NextFrame.Post(() => resultCallback(new GetUserInventoryResult {
                Inventory = new List<ItemInstance>(ms_inventory),
                VirtualCurrency = new Dictionary<string, int>(ms_currencies)
            }));
        }

        /// <summary>
        /// Data is always empty and Keys is ignored, whereas PlayFab returns the stored read-only
        /// records.
        /// </summary>
        public static void GetUserReadOnlyData(GetUserDataRequest request,
            Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback) {
            if (!Check(errorCallback)) return;
            NextFrame.Post(() => resultCallback(new GetUserDataResult {
                Data = new Dictionary<string, UserDataRecord>()
            }));
        }

        /// <summary>
        /// Every purchase answers InsufficientFunds whatever the price or balance; PlayFab compares
        /// the price with the player's currency.
        /// </summary>
        public static void PurchaseItem(PurchaseItemRequest request,
            Action<PurchaseItemResult> resultCallback, Action<PlayFabError> errorCallback) {
            if (!Check(errorCallback)) return;
            Fail(errorCallback, PlayFabErrorCode.InsufficientFunds, "Insufficient funds");
        }

        public static void ExecuteCloudScript(ExecuteCloudScriptRequest request,
            Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback) {
            if (!Check(errorCallback)) return;
            Fail(errorCallback, PlayFabErrorCode.CloudScriptNotFound, "No cloud script named " + request.FunctionName);
        }

        private static bool Check(Action<PlayFabError> errorCallback) {
            if (ms_isLoggedIn) return true;
            Fail(errorCallback, PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method");
            return false;
        }

        private static void Fail(Action<PlayFabError> errorCallback, PlayFabErrorCode code, string message) {
            NextFrame.Post(() => errorCallback(new PlayFabError { Error = code, ErrorMessage = message }));
        }
    }
}
