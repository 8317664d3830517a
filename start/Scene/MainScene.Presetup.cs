using DoozyUI;
using UnityEngine;
using UnityEngine.UI;

namespace GameStart {
    /// <summary>
    /// The presetup screen (state PresetupGame): the online, versus-computer and pass-and-play
    /// views with the player lists and the profile, the brick and location skin carousels, the gem
    /// counter, and the gem store popup.
    /// </summary>
    internal static partial class MainScene {
        public static UIPlayerScrollViewController PlayersPVC;
        public static UIPlayerScrollViewController PlayersPNP;

        private static UIElement ms_presetupScreen;
        private static UIPopup ms_gemStore;

        // Carousel layout: item width and height, margin between items, indent at both ends
        // (UIScrollCarousel needs the indent larger than the margin and below 50).
        private const float CAROUSEL_ITEM_WIDTH = 240f;
        private const float CAROUSEL_ITEM_HEIGHT = 240f;
        private const float CAROUSEL_ITEM_MARGIN = 20f;
        private const float CAROUSEL_INDENT = 40f;

        private static readonly Color ms_lockedColor = new Color(0.5f, 0.5f, 0.5f, 1f);

        static partial void BuildPresetupScreens() {
            // Built visible: SkinManager and UIPopupManager find the skin buttons and the store
            // popup among active objects when they wake, and the carousels set themselves up in
            // Start. Both are hidden at the end of the first frame, as a hidden element starts.
            ms_presetupScreen = Make.Element("PresetupGame", Canvas, visible: true);
            Transform screen = Sized(ms_presetupScreen.gameObject, 1080f, 1920f, 540f, 960f);

            Make.Button("Back", screen, "BACK");
            Make.Button("Play", screen, "PLAY");
            BuildGemCounter(screen);

            BuildOnlineView(screen);
            PlayersPVC = BuildPlayerList("PVCView", screen, UIScrollType.PlayerVSComputer, 2, false);
            PlayersPNP = BuildPlayerList("PNPView", screen, UIScrollType.PlayerEachOther, 4, true);

            BuildSkins(screen);
            BuildGemStore();

            PlayerLoop.AfterUpdate += HidePresetupAtStart;
        }

        static partial void BuildPresetupStates() {
            PresetupGameState state = Make.State<PresetupGameState>("PresetupGame", "PresetupGame");
            Transform screen = ms_presetupScreen.transform;
            state.m_onlineView = screen.Find("OnlineView").gameObject;
            state.m_pvcView = screen.Find("PVCView").gameObject;
            state.m_pnpView = screen.Find("PNPView").gameObject;
            state.m_playButton = screen.Find("Play").GetComponent<UIButton>();
        }

        private static void HidePresetupAtStart() {
            PlayerLoop.AfterUpdate -= HidePresetupAtStart;
            ms_presetupScreen.Hide(true);
            ms_gemStore.GetComponent<UIElement>().Hide(true);
        }

        private static void BuildGemCounter(Transform screen) {
            GameObject gems = Make.Object("Gems", screen);
            gems.AddComponent<Animator>();
            UIGemView view = gems.AddComponent<UIGemView>();
            view.m_shakeAnimator = gems.GetComponent<Animator>();
            view.m_gemCountText = Make.Text("GemCount", gems.transform, "0");

            Make.Button("AddGems", screen, "+");
        }

        /// <summary>
        /// The online view holds the player's profile; the main menu's "Profile" sub-screen shows
        /// it as well.
        /// </summary>
        private static void BuildOnlineView(Transform screen) {
            GameObject online = Make.Object("OnlineView", screen);
            BuildProfile(online.transform);
            BuildProfile(ProfileSubScreen);
        }

        /// <summary>
        /// The profile: level badge, experience bar and the editable name.
        /// </summary>
        private static void BuildProfile(Transform parent) {
            GameObject profile = Make.Object("PlayerInfo", parent);
            UIPlayerInfoView info = profile.AddComponent<UIPlayerInfoView>();

            GameObject badge = Make.Object("LevelBadge", profile.transform);
            info.m_levelUpAnimator = badge.AddComponent<Animator>();
            info.m_levelText = Make.Text("Level", badge.transform, "1");

            UIProgressBar bar = Make.Add<UIProgressBar>("ExperienceBar", profile.transform);
            info.m_levelBar = bar;
            bar.m_fillImage = Make.Add<Image>("Fill", bar.transform);
            bar.m_fillImage.rectTransform.pivot = new Vector2(0f, 0.5f);

            info.m_playerNameField = Make.Field("ProfileName", profile.transform);
        }

        /// <summary>
        /// A view with one player carousel; pass and play adds the add and remove buttons.
        /// </summary>
        private static UIPlayerScrollViewController BuildPlayerList(string name, Transform screen, UIScrollType type, int poolSize, bool withButtons) {
            GameObject view = Make.Object(name, screen);
            UIScrollCarousel carousel = PresetupCarousel("Players", view.transform, 400f, PlayerItemPrefab(), poolSize, false);
            UIScrollPlayerItemHandler handler = carousel.gameObject.AddComponent<UIScrollPlayerItemHandler>();
            handler.m_postfixSaveKey = type.ToString().ToLower();

            UIPlayerScrollViewController controller = view.AddComponent<UIPlayerScrollViewController>();
            controller.m_scrollType = type;
            controller.m_scrollRect = carousel.GetComponent<ScrollRect>();

            if (withButtons) {
                controller.m_addPlayerButton = Make.Button("AddPlayer", view.transform, "+");
                controller.m_removePlayerButton = Make.Button("RemovePlayer", view.transform, "-");
            }

            return controller;
        }

        /// <summary>
        /// The player item the carousel copies into its pool: a button (child 0) over the visual
        /// (its child 0) holding the name field.
        /// </summary>
        private static GameObject PlayerItemPrefab() {
            GameObject item = PlayerLoop.CreatePrefab("PlayerItem");
            Sized(item, CAROUSEL_ITEM_WIDTH, CAROUSEL_ITEM_HEIGHT, 0f, 0f);
            item.AddComponent<UIPlayerItem>();

            UIButton button = Make.Button("PlayerButton", item.transform);
            Transform visual = Make.Add<Image>("Visual", button.transform).transform;
            Make.Field("PlayerName", visual);
            return item;
        }

        private static void BuildSkins(Transform screen) {
            GameObject skins = Make.Object("Skins", screen);
            UISkinCheckerController checker = skins.AddComponent<UISkinCheckerController>();

            checker.m_blockCarousel = PresetupCarousel("BrickSkins", skins.transform, -150f, null, 0, true);
            checker.m_blockCarousel.gameObject.AddComponent<UIScrollSkinHandler>();
            SkinItem(checker.m_blockCarousel, SkinManager.SkinType.Brick, "Wooden", "block_wooden", 0, true);
            SkinItem(checker.m_blockCarousel, SkinManager.SkinType.Brick, "Marble", "block_marble", 100, false);

            checker.m_locationCarousel = PresetupCarousel("LocationSkins", skins.transform, -450f, null, 0, true);
            checker.m_locationCarousel.gameObject.AddComponent<UIScrollSkinHandler>();
            SkinItem(checker.m_locationCarousel, SkinManager.SkinType.Location, "Pavilion", "loc_pavilion", 0, true);
            SkinItem(checker.m_locationCarousel, SkinManager.SkinType.Location, "Garden", "loc_garden", 150, false);
        }

        /// <summary>
        /// One skin item in a carousel's content: the skin button (named by its item id) over its
        /// visual, the selection mark and the price tag.
        /// </summary>
        private static void SkinItem(UIScrollCarousel carousel, SkinManager.SkinType type, string skinName, string itemId,
                                     int cost, bool isDefault) {
            Transform content = carousel.GetComponent<ScrollRect>().content;
            GameObject item = Make.Object("SkinItem", content);
            Sized(item, CAROUSEL_ITEM_WIDTH, CAROUSEL_ITEM_HEIGHT, 0f, 0f);

            UIButton button = Make.Button(itemId, item.transform);
            Make.Text("Visual", button.transform, skinName);

            UISkinItemButton skin = button.gameObject.AddComponent<UISkinItemButton>();
            skin.m_skinType = type;
            skin.m_skinName = skinName;
            skin.m_itemId = itemId;
            skin.m_cost = cost;
            skin.m_isDefaultOpened = isDefault;
            skin.m_lockedColor = ms_lockedColor;

            skin.m_selectedImage = Make.Add<Image>("Selected", button.transform);
            Make.Text("Mark", skin.m_selectedImage.transform, "selected");
            skin.m_selectedImage.gameObject.SetActive(false);

            Image priceTag = Make.Add<Image>("PriceTag", button.transform);
            skin.m_costText = Make.Text("Price", priceTag.transform, cost.ToString());
        }

        /// <summary>
        /// A horizontal carousel: the ScrollRect object one item wide, its viewport one item plus
        /// both indents wide with its left edge as origin, centred on the carousel, and the content
        /// inside the viewport from its left edge.
        /// </summary>
        private static UIScrollCarousel PresetupCarousel(string name, Transform parent, float y, GameObject itemPrefab,
                                                         int poolSize, bool initializeItems) {
            ScrollRect scroll = Make.Add<ScrollRect>(name, parent);
            Sized(scroll.gameObject, CAROUSEL_ITEM_WIDTH, CAROUSEL_ITEM_HEIGHT, 0f, y);
            scroll.horizontal = true;
            scroll.vertical = false;

            float viewWidth = CAROUSEL_ITEM_WIDTH + 2f * CAROUSEL_INDENT;
            RectTransform viewport = Sized(Make.Object("Viewport", scroll.transform), viewWidth, CAROUSEL_ITEM_HEIGHT, -viewWidth * 0.5f, 0f);
            viewport.pivot = new Vector2(0f, 0.5f);
            RectTransform content = Sized(Make.Object("Content", viewport), viewWidth, CAROUSEL_ITEM_HEIGHT, 0f, 0f);
            content.pivot = new Vector2(0f, 0.5f);
            scroll.viewport = viewport;
            scroll.content = content;

            UIScrollCarousel carousel = scroll.gameObject.AddComponent<UIScrollCarousel>();
            carousel.m_initializeItemsOnAwake = initializeItems;
            carousel.m_maxItemCount = poolSize;
            carousel.m_itemWidth = CAROUSEL_ITEM_WIDTH;
            carousel.m_itemMargin = CAROUSEL_ITEM_MARGIN;
            carousel.m_indent = CAROUSEL_INDENT;
            carousel.m_itemPrefab = itemPrefab;
            return carousel;
        }

        /// <summary>
        /// The "GemStore" popup: three gem packs, the rewarded video and a close button. The store
        /// checks for a ready video whenever the popup has opened.
        /// </summary>
        private static void BuildGemStore() {
            UIElement element = Make.Element("GemStore", PopupParent, visible: true);
            element.elementCategory = "Popup";
            element.gameObject.AddComponent<Canvas>();
            ms_gemStore = element.gameObject.AddComponent<UIPopup>();
            ms_gemStore.m_popupName = "GemStore";
            ms_gemStore.m_isAutoHandlingEscapePress = true;
            ms_gemStore.m_onlyOneInstance = true;

            Make.Text("Title", element.transform, "GEM STORE");
            UIGemStoreController store = element.gameObject.AddComponent<UIGemStoreController>();
            store.m_buttons = new UIPurchaseButton[] {
                GemPack(element.transform, "gems_small", "+100"),
                GemPack(element.transform, "gems_medium", "+550"),
                GemPack(element.transform, "gems_large", "+1200")
            };

            UIButton rewarded = Make.Button("RewardedVideo", element.transform, "FREE GEMS");
            store.m_rewardedButton = rewarded.gameObject.AddComponent<UIPurchaseButton>();
            rewarded.gameObject.AddComponent<UIButtonView>().m_labels = new GameObject[] { rewarded.transform.Find("Text").gameObject };
            rewarded.GetComponent<Button>().onClick.AddListener(() => store.OnPurchaseButtonClick(store.m_rewardedButton));

            UIPopup popup = ms_gemStore;
            Make.Button("CloseStore", element.transform, "CLOSE").GetComponent<Button>().onClick.AddListener(() => popup.Hide(false));

            element.OnInAnimationsFinish.AddListener(store.CheckAvailabilityRewardVideo);
        }

        private static UIPurchaseButton GemPack(Transform parent, string productId, string reward) {
            UIButton button = Make.Button(productId, parent);
            UIPurchaseButton pack = button.gameObject.AddComponent<UIPurchaseButton>();
            pack.m_productId = productId;
            pack.m_playFabProductId = productId;
            pack.m_priceLabel = Make.Text("Price", button.transform);
            pack.m_rewardLable = Make.Text("Reward", button.transform, reward);
            return pack;
        }

        private static RectTransform Sized(GameObject obj, float width, float height, float x, float y) {
            RectTransform rect = obj.transform as RectTransform ?? obj.AddComponent<RectTransform>();
            rect.sizeDelta = new Vector2(width, height);
            rect.localPosition = new Vector3(x, y, 0f);
            return rect;
        }
    }
}
