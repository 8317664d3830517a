// Stand-in for the ad mediation service (plain): initialises at once; no ad is ever ready, so every
// fetch reports PrepareFailure and every show does nothing. Requests are recorded in Requests.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Velralix.AdMediation {
    public enum AdType {
        Banner,
        Interstitial,
        Incentivized
    }

    public enum AdEvent {
        Prepared,
        PrepareFailure,
        Hide,
        IncentivizedComplete
    }

    public class AdNetworkAdapter {
        public string m_networkName;
    }

    public class AdMediator {
        private readonly AdType m_adType;

        public AdMediator(AdType adType) {
            m_adType = adType;
        }

        public bool IsReadyToShow {
            get { return false; }
        }

        public void Fetch() {
            AdMediationSystem.Fetch(m_adType, null);
        }
    }

    public class AdMediationSystem : MonoBehaviour {
        public string m_projectName;

        public static event Action OnInitializeComplete = () => { };
        public static event Action<AdNetworkAdapter, AdType, AdEvent> OnAdNetworkEvent = (a, b, c) => { };

        /// <summary>Not vendor API: every request as "Initialize", "Fetch Banner", "Show Interstitial",
        /// "Hide Banner"..., for tests to read.</summary>
        public static readonly List<string> Requests = new List<string>();

        private static AdMediationSystem ms_instance;
        private static readonly AdNetworkAdapter ms_network = new AdNetworkAdapter { m_networkName = "none" };
        private readonly Dictionary<AdType, AdMediator> m_mediators = new Dictionary<AdType, AdMediator>();

        public static AdMediationSystem Instance {
            get {
                if (ms_instance == null) {
                    ms_instance = FindObjectOfType<AdMediationSystem>();
                }
                return ms_instance;
            }
        }

        public void Initialize() {
            Requests.Add("Initialize");
            OnInitializeComplete();
        }

        public AdMediator GetMediator(AdType adType) {
            AdMediator mediator;
            if (!m_mediators.TryGetValue(adType, out mediator)) {
                mediator = new AdMediator(adType);
                m_mediators[adType] = mediator;
            }
            return mediator;
        }

        public static void Fetch(AdType adType, string placement) {
            Requests.Add("Fetch " + adType);
            OnAdNetworkEvent(ms_network, adType, AdEvent.PrepareFailure);
        }

        public static void Show(AdType adType, string placement) {
            Requests.Add("Show " + adType);
        }

        public static void Hide(AdType adType) {
            Requests.Add("Hide " + adType);
        }
    }
}
