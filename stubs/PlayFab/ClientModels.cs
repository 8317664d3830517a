// Stand-in for the PlayFab backend (plain): the request and result models the scripts use.
using System.Collections.Generic;

namespace PlayFab.ClientModels {
    /// <summary>
    /// The enum has no members in this stub, unlike PlayFab's, which names each sign-in provider
    /// such as GooglePlay, so LinkedPlatformAccountModel.Platform can hold no named provider here.
    /// </summary>
    public enum LoginIdentityProvider {
    }

    public class LoginWithAndroidDeviceIDRequest {
        public string AndroidDeviceId;
        public string AndroidDevice;
        public string OS;
        public bool? CreateAccount;
    }

    public class LoginWithGoogleAccountRequest {
        public string TitleId;
        public string ServerAuthCode;
        public bool? CreateAccount;
    }

    public class LoginResult {
        public string PlayFabId;
    }

    public class LinkGoogleAccountRequest {
        public bool? ForceLink;
        public string ServerAuthCode;
    }

    public class LinkGoogleAccountResult {
    }

    public class UnlinkGoogleAccountRequest {
    }

    public class UnlinkGoogleAccountResult {
    }

    public class UpdateUserTitleDisplayNameRequest {
        public string DisplayName;
    }

    public class UpdateUserTitleDisplayNameResult {
        public string DisplayName;
    }

    public class GetPlayerProfileRequest {
        public string PlayFabId;
    }

    public class GetPlayerProfileResult {
        public PlayerProfileModel PlayerProfile;
    }

    public class PlayerProfileModel {
        public string DisplayName;
        public List<LinkedPlatformAccountModel> LinkedAccounts;
    }

    public class LinkedPlatformAccountModel {
        public LoginIdentityProvider? Platform;
    }

    public class GetCatalogItemsRequest {
    }

    public class GetCatalogItemsResult {
        public List<CatalogItem> Catalog;
    }

    public class CatalogItem {
        public string ItemId;
        public Dictionary<string, uint> VirtualCurrencyPrices;
        public CatalogItemBundleInfo Bundle;
    }

    public class CatalogItemBundleInfo {
        public Dictionary<string, uint> BundledVirtualCurrencies;
    }

    public class GetStoreItemsRequest {
        public string StoreId;
    }

    /// <summary>
    /// The result carries no store or item list in this stub, unlike PlayFab's, which returns the
    /// store's items.
    /// </summary>
    public class GetStoreItemsResult {
    }

    public class GetUserInventoryRequest {
        public string CharacterId;
    }

    public class GetUserInventoryResult {
        public List<ItemInstance> Inventory;
        public Dictionary<string, int> VirtualCurrency;
    }

    public class ItemInstance {
        public string ItemId;
    }

    public class GetUserDataRequest {
        public string PlayFabId;
        public List<string> Keys;
    }

    public class GetUserDataResult {
        public Dictionary<string, UserDataRecord> Data;
    }

    public class UserDataRecord {
        public string Value;
    }

    public class PurchaseItemRequest {
        public string ItemId;
        public int Price;
        public string VirtualCurrency;
    }

    public class PurchaseItemResult {
    }

    public class ExecuteCloudScriptRequest {
        public string FunctionName;
        public object FunctionParameter;
    }

    public class ExecuteCloudScriptResult {
        public object FunctionResult;
    }
}
