using DoozyUI;
using UnityEngine;
using UnityEngine.UI;

namespace GameStart {
    /// <summary>
    /// The online part of the main scene: the NetworkManager with the views that sync play (the
    /// camera rig's and its own), the MultiplayerPrepare screen and its state.
    /// </summary>
    internal static partial class MainScene {
        private static Text ms_onlineStateText;
        private static UIButton ms_onlineCancelButton;

        /// <summary>
        /// Control of the game is the ownership of both views; the camera rig's comes first.
        /// </summary>
        static partial void BuildNetwork() {
            PhotonView rigView = CameraRig.gameObject.AddComponent<PhotonView>();
            rigView.synchronization = ViewSynchronization.Unreliable;
            rigView.ObservedComponents.Add(CameraRig.GetComponent<CameraController>());

            GameObject network = Make.Object("NetworkManager", Managers);
            PhotonView view = network.AddComponent<PhotonView>();
            view.synchronization = ViewSynchronization.Unreliable;

            NetworkManager manager = network.AddComponent<NetworkManager>();
            manager.m_photonViews = new PhotonView[] { rigView, view };
            view.ObservedComponents.Add(network.AddComponent<SelectAndDragBrickSynchronizer>());
        }

        static partial void BuildOnlineScreens() {
            UIElement screen = Make.Element("MultiplayerPrepare", Canvas);
            ms_onlineStateText = Make.Text("StateText", screen.transform);
            ms_onlineCancelButton = Make.Button("Cancel", screen.transform, "CANCEL");
        }

        /// <summary>
        /// Cancel is wired in code as the inspector would; the state's own click handler is empty.
        /// Play follows without a fade: the master fades in itself while the location loads.
        /// </summary>
        static partial void BuildOnlineStates() {
            MultiplayerPrepareState state = Make.State<MultiplayerPrepareState>("MultiplayerPrepare", "MultiplayerPrepare");
            state.m_stateText = ms_onlineStateText;
            state.m_buttonCancel = ms_onlineCancelButton;
            ms_onlineCancelButton.GetComponent<Button>().onClick.AddListener(state.Cancel);

            Make.Change(state.gameObject, "Play", "Play", false);
        }
    }
}
