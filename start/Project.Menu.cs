using DoozyUI;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

namespace GameStart {
    /// <summary>
    /// The menu part's assets: the placeholder audio mixer that SFXController loads from the audio
    /// folder and AudioController is given, and the popup prefabs UIPopupManager loads. The other
    /// parts add their own resources through the hooks called at the end.
    /// </summary>
    internal static partial class Project {
        /// <summary>
        /// UIPopupManager.m_popupPrefabsPath; every popup prefab is registered under it.
        /// </summary>
        public const string POPUPS_PATH = "Popups/";

        public static AudioMixer Mixer;
        public static AudioMixerGroup MusicGroup;
        public static AudioMixerGroup SfxGroup;
        public static AudioMixerGroup TowerSfxGroup;
        public static AudioMixerSnapshot AllSounding;
        public static AudioMixerSnapshot AllMuted;
        public static AudioMixerSnapshot SfxSounding;
        public static AudioMixerSnapshot MusicSounding;

        static partial void RegisterResources() {
            Mixer = new AudioMixer();
            Mixer.name = "Main Mixer";
            Mixer.AddGroup("Master");
            MusicGroup = Mixer.AddGroup("Master/Music");
            SfxGroup = Mixer.AddGroup("Master/SFX");
            TowerSfxGroup = Mixer.AddGroup("Master/Tower-SFX");
            AllSounding = Mixer.AddSnapshot("AllSounding");
            AllMuted = Mixer.AddSnapshot("AllMuted");
            SfxSounding = Mixer.AddSnapshot("SFXSounding");
            MusicSounding = Mixer.AddSnapshot("MusicSounding");
            // A folder placeholder: the mixer answers the path SFXController asks for.
            Resources.Register("Audio/", Mixer);

            Resources.Register(POPUPS_PATH + "OneButton", MakePopup("OneButton", "ButtonOk").gameObject);
            Resources.Register(POPUPS_PATH + "TwoButtons", MakePopup("TwoButtons", "ButtonLeft", "ButtonRight").gameObject);

            RegisterPresetupResources();
            RegisterPlayResources();
            RegisterOnlineResources();
        }

        static partial void RegisterPresetupResources();
        static partial void RegisterPlayResources();
        static partial void RegisterOnlineResources();

        /// <summary>
        /// A popup prefab (not yet registered): Canvas, UIElement and UIPopup on the root, a
        /// "MessageText" and one button with a label a name, in that order.
        /// </summary>
        public static UIPopup MakePopup(string name, params string[] buttonNames) {
            GameObject root = PlayerLoop.CreatePrefab(name);
            root.AddComponent<Canvas>();

            UIElement element = root.AddComponent<UIElement>();
            element.elementName = name;
            element.elementCategory = "Popup";

            UIPopup popup = root.AddComponent<UIPopup>();
            popup.m_popupName = name;
            popup.m_initCallbackButtonsWhenStart = true;

            Make.Text("MessageText", root.transform);

            foreach (string buttonName in buttonNames) {
                Make.Button(buttonName, root.transform, "");
            }

            return popup;
        }
    }
}
