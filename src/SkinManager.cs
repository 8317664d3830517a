/*
 * Keeps the catalogue of brick and location skins, whether each is purchased, the player's
 * selected brick and location, and the additive loading of the location scene. Awake reads the
 * saved selections, finds the UISkinItemButton objects in the loaded scenes and builds a
 * dictionary keyed by item id, which later lookups go through. Selections are stored as item ids
 * and exposed as skin names through that dictionary. LoadLocation and UnloadLocation move
 * m_locationLoadingState through its states; the SceneManager callbacks finish each step and fire
 * a one-shot caller callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Velralix.Common;
using UnityEngine.SceneManagement;

public class SkinManager : Singleton<SkinManager>
{
    public enum LoadingState
    {
        NotLoaded,
        Loading,
        Loaded,
        Unloading
    }

    public enum SkinType
    {
        None,
        Brick,
        Location
    }

    //Структура для хранения информации о покупке предмета
    public struct SkinPurchaseInfo
    {
        public SkinType m_skinType;
        public bool m_isPurchased;
        public string m_itemId;
        public string m_skinName;
        public UISkinItemButton m_itemButton;

        public SkinPurchaseInfo(string skinName, SkinType skinType, bool isPurchased, string itemId, UISkinItemButton itemButton)
        {
            m_skinType = skinType;
            m_isPurchased = isPurchased;
            m_itemId = itemId;
            m_skinName = skinName;
            m_itemButton = itemButton;
        }
    }

    /// <summary>
    /// Awake overwrites this with the result of FindObjectsOfType, which by default returns only
    /// active objects, so any inspector value is replaced.
    /// </summary>
    public UISkinItemButton[] m_skinItemButtons;
    public string m_defaultBrickItemId = "block_wooden";
    public string m_defaultLocationItemId = "loc_pavilion";

    [SerializeField]
    private Dictionary<string, SkinPurchaseInfo> m_skinPurchases = new Dictionary<string, SkinPurchaseInfo>();

    private string m_brickTypeName;
    private string m_brickItemId;
    
    private string m_locationName;
    private string m_locationItemId;

    /// <summary>
    /// These record what LoadLocation actually loaded, which can differ from the current selection
    /// after the player picks another skin.
    /// </summary>
    private string m_loadedBrickTypeName;
    private string m_loadedLocationName;
    private LoadingState m_locationLoadingState;

    /// <summary>
    /// Вызывается когда окружение выгружено
    /// </summary>
    private Action<string> callback_sceneUnloaded;
    /// <summary>
    /// Вызывается когда окружение загружено
    /// </summary>
    private Action<string> callback_sceneLoaded;

    private const string SELECTED_BRICK_KEY = "curr_brick";
    private const string SELECTED_LOCATION_KEY = "curr_location";

    public string BrickTypeName
    {
        get
        {
            // The name is derived from the selected id through the dictionary, so an id with no
            // matching button throws KeyNotFoundException.
            return m_skinPurchases[m_brickItemId].m_skinName;
        }

        set
        {
            m_brickTypeName = value;

            // An unknown name maps to an empty id, and that empty id is still stored as the
            // selection.
            m_brickItemId = GetItemIdBySkinName(m_brickTypeName);

            SaveSystem.Set(SELECTED_BRICK_KEY, m_brickItemId);
        }
    }

    public string BrickItemId { get => m_brickItemId; }

    public string LocationName
    {
        get
        {
            return m_skinPurchases[m_locationItemId].m_skinName;
        }

        set
        {
            m_locationName = value;

            m_locationItemId = GetItemIdBySkinName(m_locationName);

            SaveSystem.Set(SELECTED_LOCATION_KEY, m_locationItemId);
        }
    }

    public string LocationItemId { get => m_locationItemId; }
    public string LoadedBrickTypeName { get => m_loadedBrickTypeName; }
    public string LoadedLocationName { get => m_loadedLocationName; }
    public LoadingState LocationLoadingState { get => m_locationLoadingState; }

    private void Awake()
    {
        // The default ids are passed as fallback values for the saved selections.
        m_brickItemId = SaveSystem.Get(SELECTED_BRICK_KEY, m_defaultBrickItemId);
        m_locationItemId = SaveSystem.Get(SELECTED_LOCATION_KEY, m_defaultLocationItemId);

        m_locationLoadingState = LoadingState.NotLoaded;

        m_skinItemButtons = FindObjectsOfType<UISkinItemButton>();

        // The buttons must exist in loaded scenes before this Awake runs. Because SetupSkins uses
        // Dictionary.Add, two buttons with the same item id throw ArgumentException.
        SetupSkins(m_skinItemButtons);
    }

    private void OnEnable()
    {
        // Each subscription here is paired with an unsubscription in OnDisable, so a disabled
        // manager receives no callbacks.
        PlayFabController.OnAutenticationStateChanged += OnAutenticationStateChanged;
        SceneManager.sceneLoaded += OnSceneLoaded;
        SceneManager.sceneUnloaded += OnSceneUnloaded;
    }

    private void OnDisable()
    {
        PlayFabController.OnAutenticationStateChanged -= OnAutenticationStateChanged;
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneUnloaded -= OnSceneUnloaded;
    }

    /// <summary>
    /// Получить родительский объект кнопки по id предмета
    /// </summary>
    public RectTransform GetButtonParent(string itemId)
    {
        // Returns the RectTransform of the parent of the first button with this id, or null if no
        // button matches.
        RectTransform result = null;

        for (int i = 0; i < m_skinItemButtons.Length; i++)
        {
            if (m_skinItemButtons[i].m_itemId == itemId)
            {
                result = m_skinItemButtons[i].transform.parent.GetComponent<RectTransform>();
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// Загрузить окружение
    /// </summary>
    public void LoadLocation(string locationName, string brickTypeName, Action<string> callback = null)
    {
        // A load is accepted only from NotLoaded. A call while loading or loaded only logs an
        // error and keeps the earlier callback.
        if (m_locationLoadingState == LoadingState.NotLoaded)
        {
            m_locationLoadingState = LoadingState.Loading;

            m_loadedBrickTypeName = brickTypeName;
            m_loadedLocationName = locationName;

            // Loading is additive so the current scene stays loaded. Completion is handled in
            // OnSceneLoaded, not through the returned operation.
            SceneManager.LoadSceneAsync(locationName, LoadSceneMode.Additive);

            callback_sceneLoaded = callback;
        }
        else
        {
            Debug.LogError("Cannot load location because it loaded or it is loading now");
        }
    }

    private void SetupBrickSkin()
    {
        // The loaded location needs an object tagged FirstBrickTarget, because FindWithTag returns
        // null when none exists.
        GameObject firstBrickTarget = GameObject.FindWithTag("FirstBrickTarget");

        JengaTowerBuilder.Instance.m_firstBrickTarget = firstBrickTarget.transform;
        JengaTowerBuilder.Instance.FillBrickPrefabs(m_loadedBrickTypeName);
    }

    /// <summary>
    /// Выгрузить окружение
    /// </summary>
    public void UnloadLocation(Action<string> callback = null)
    {
        // An unload is accepted only from Loaded, so it cannot overlap a load in progress.
        if (m_locationLoadingState == LoadingState.Loaded)
        {
            m_locationLoadingState = LoadingState.Unloading;

            callback_sceneUnloaded = callback;

            // The scene is unloaded by the name recorded at load time, not by the current
            // selection.
            SceneManager.UnloadSceneAsync(LoadedLocationName);
        }
        else
        {
            Debug.LogError("Cannot unload location because it didn't load");
        }
    }

    /// <summary>
    /// Получить id предмета по названию
    /// </summary>
    public string GetItemIdBySkinName(string skinName)
    {
        // Scans every record and returns the first id whose name matches, or an empty string when
        // none does.
        string result = string.Empty;

        foreach (KeyValuePair<string, SkinPurchaseInfo> item in m_skinPurchases)
        {
            if (item.Value.m_skinName == skinName)
            {
                result = item.Value.m_itemId;
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// Получить тип скина по id предмета
    /// </summary>
    public SkinType GetItemTypeByItemId(string itemId)
    {
        SkinPurchaseInfo purchaseInfo;

        // Ids with no matching button report None.
        SkinType result = SkinType.None;

        if (m_skinPurchases.TryGetValue(itemId, out purchaseInfo))
        {
            result = purchaseInfo.m_skinType;
        }

        return result;
    }

    /// <summary>
    /// Установить цену скина
    /// </summary>
    public void SetItemPrice(string itemId, int price)
    {
        SkinPurchaseInfo purchaseInfo;

        if (m_skinPurchases.TryGetValue(itemId, out purchaseInfo))
        {
            // The price goes onto the button held in the record; unknown ids only log an error.
            purchaseInfo.m_itemButton.Price = price;
        }
        else
        {
            Debug.LogError("SetItemPrice() Set cannot item price!");
        }
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode loadMode)
    {
        // Every scene other than build index 0 that loads while this component is enabled is
        // treated as a location.
        if (scene.buildIndex == 0) // Маин меню
        {
            return;
        }

        // The tower builder gets the new scene's target and brick prefabs before the state turns
        // Loaded and before the caller's callback runs.
        SetupBrickSkin();

        m_locationLoadingState = LoadingState.Loaded;

        // Making the location active means objects created afterwards are placed in it, since
        // Unity creates new GameObjects in the active scene.
        SceneManager.SetActiveScene(scene);

        if (callback_sceneLoaded != null)
        {
            callback_sceneLoaded(scene.name);
            // The callback is cleared after it runs, so a later load does not repeat it unless a
            // new callback is passed.
            callback_sceneLoaded = null;
        }

        
    }

    private void OnSceneUnloaded(Scene scene)
    {
        // Unloading any scene resets the state to NotLoaded, not just unloading the location.
        m_locationLoadingState = LoadingState.NotLoaded;

        if (callback_sceneUnloaded != null)
        {
            callback_sceneUnloaded(scene.name);
            callback_sceneUnloaded = null;
        }
    }

    private void OnAutenticationStateChanged(PlayFabController.AuthenticationState state)
    {
        if (state == PlayFabController.AuthenticationState.Authenticated)
        {
            for (int i = 0; i < m_skinItemButtons.Length; i++)
            {
                // After authentication succeeds, each button's lock is recomputed from
                // IsSkinPurchased.
                m_skinItemButtons[i].IsLocked = !IsSkinPurchased(m_skinItemButtons[i].m_skinType, m_skinItemButtons[i].m_itemId);
            }
        }
    }

    private void SetupSkins(UISkinItemButton[] skinItemButtons)
    {
        for (int i = 0; i < skinItemButtons.Length; i++)
        {
            // The purchased flag is stored in SaveSystem under the item id itself, with false as
            // the fallback. The purchase setters below write to the same key.
            bool isPurchased = SaveSystem.Get(skinItemButtons[i].m_itemId, false);

            m_skinPurchases.Add(skinItemButtons[i].m_itemId, new SkinPurchaseInfo(skinItemButtons[i].m_skinName, skinItemButtons[i].m_skinType, isPurchased, skinItemButtons[i].m_itemId, skinItemButtons[i]));
        }
    }

    /// <summary>
    /// The default brick or location counts as owned whatever its stored flag says, so with the
    /// shown defaults IsSkinPurchased(Brick, "block_wooden") is true. Other ids use their stored
    /// flag, and ids with no record report false.
    /// </summary>
    public bool IsSkinPurchased(SkinType skinType, string itemId)
    {
        bool result = false;

        if (skinType == SkinType.Brick)
        {
            result = itemId == m_defaultBrickItemId;
        }
        else if (skinType == SkinType.Location)
        {
            result = itemId == m_defaultLocationItemId;
        }

        if (!result && m_skinPurchases.ContainsKey(itemId))
        {
            result = m_skinPurchases[itemId].m_isPurchased;
        }

        return result;
    }

    public void SetupSkinAsPurchased(string itemId, bool instantSave = true)
    {
        if (m_skinPurchases.ContainsKey(itemId))
        {
            // SkinPurchaseInfo is a struct, so the dictionary hands back a copy; it must be
            // written back into the dictionary or the change is lost.
            SkinPurchaseInfo purchaseInfo = m_skinPurchases[itemId];
            purchaseInfo.m_isPurchased = true;
            m_skinPurchases[itemId] = purchaseInfo;
            
            SaveSystem.Set(itemId, purchaseInfo.m_isPurchased);

            // Passing instantSave false lets callers batch several changes and call Save once
            // themselves.
            if (instantSave)
            {
                SaveSystem.Instance.Save();
            }
        }
    }

    public void SetupSkinUnpurchased(string itemId, bool instantSave = true)
    {
        if (m_skinPurchases.ContainsKey(itemId))
        {
            SkinPurchaseInfo purchaseInfo = m_skinPurchases[itemId];
            purchaseInfo.m_isPurchased = false;
            m_skinPurchases[itemId] = purchaseInfo;

            SaveSystem.Set(itemId, purchaseInfo.m_isPurchased);

            if (instantSave)
            {
                SaveSystem.Instance.Save();
            }
        }
    }

    public void SetupAllSkinAsUnpurchased(bool instantSave = true)
    {
        // The updated copies are collected and assigned only after the loop, because assigning
        // into a Dictionary during foreach invalidates its enumerator.
        List<SkinPurchaseInfo> infoList = new List<SkinPurchaseInfo>();

        foreach (KeyValuePair<string, SkinPurchaseInfo> item in m_skinPurchases)
        {
            SkinPurchaseInfo purchaseInfo = item.Value;
            purchaseInfo.m_isPurchased = false;
            infoList.Add(purchaseInfo);
            SaveSystem.Set(item.Value.m_itemId, false);
        }

        if (instantSave)
        {
            SaveSystem.Instance.Save();
        }

        foreach (SkinPurchaseInfo item in infoList)
        {
            m_skinPurchases[item.m_itemId] = item;
        }
    }

    /// <summary>
    /// Установить скин блоков из башни по умолчанию
    /// </summary>
    public void SetBrickDefault()
    {
        // The default id must have a button in the dictionary. Going through the BrickTypeName
        // setter converts the name back to an id and saves the selection.
        string itemId = m_defaultBrickItemId;
        string typeName = m_skinPurchases[itemId].m_skinName;

        BrickTypeName = typeName;
    }

    /// <summary>
    /// Установить тип сткружения по умолчанию
    /// </summary>
    public void SetLocationDefault()
    {
        // The same round trip as SetBrickDefault, applied to the location selection.
        string itemId = m_defaultLocationItemId;
        string typeName = m_skinPurchases[itemId].m_skinName;

        LocationName = typeName;
    }
}
