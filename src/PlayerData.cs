using System;
using Velralix.Common;

/// <summary>
/// The player's own data: name, experience with the level drawn from it, gems, the no-ads flag and
/// whether the brief was shown. Read from SaveSystem once it has loaded and written back into it
/// whenever SaveSystem is about to save.
/// </summary>
public class PlayerData : Singleton<PlayerData> {
    private const string PLAYER_NAME_KEY = "player_name";
    private const string EXPERIENCE_KEY = "player_exp";
    private const string MONEY_KEY = "player_money";
    private const string AD_DISABLED_KEY = "ad_disabled";
    private const string WAS_SHOWN_BRIEF_KEY = "was_shown_brief";

    /// <summary>
    /// Experience that level 1 needs to reach level 2; each further level needs this much more
    /// than the one before (level n to n + 1 takes n times this).
    /// </summary>
    private const int EXPERIENCE_STEP = 100;

    public static event Action OnInitialized = delegate { };
    public static event Action OnMoneyChanged = delegate { };
    public static event Action OnAdDeisabledChanged = delegate { };

    public string m_defaultPlayerName = "Player";

    private string m_playerName;
    private int m_experience;
    private int m_moneyCount;
    private bool m_adDisabled;
    private bool m_wasShownBrief;

    public string PlayerName {
        get { return m_playerName; }
        set { m_playerName = value; }
    }

    public int Experience {
        get { return m_experience; }
        set { m_experience = value; }
    }

    public int Level => GetLevelByExperience(m_experience);

    /// <summary>
    /// How far the experience has come from the start of the current level to the next, 0..1.
    /// </summary>
    public float PercentageExpInLevel {
        get {
            int level = Level;
            long levelStart = GetExperienceForLevel(level);
            return (float)(m_experience - levelStart) / ((long)level * EXPERIENCE_STEP);
        }
    }

    public int MoneyCout {
        get { return m_moneyCount; }
        set {
            m_moneyCount = value;
            OnMoneyChanged();
        }
    }

    public bool AdDisabled {
        get { return m_adDisabled; }
        set {
            m_adDisabled = value;
            OnAdDeisabledChanged();
        }
    }

    public bool WasShownBrief {
        get { return m_wasShownBrief; }
        set { m_wasShownBrief = value; }
    }

    private void Awake() {
        SaveSystem.OnLoaded += OnSaveSystemLoaded;
        SaveSystem.OnWillSave += OnSaveSystemWillSave;

        // SaveSystem loads in its own Awake, which may have run before this one.
        if (SaveSystem.Instance.IsLoaded) {
            OnSaveSystemLoaded();
        }
    }

    /// <summary>
    /// Raised here rather than on load, so that every listener subscribed in its Awake hears it.
    /// </summary>
    private void Start() {
        OnInitialized();
    }

    private void OnDestroy() {
        SaveSystem.OnLoaded -= OnSaveSystemLoaded;
        SaveSystem.OnWillSave -= OnSaveSystemWillSave;
    }

    /// <summary>
    /// Takes the cost from the gems when there are enough; otherwise nothing changes.
    /// </summary>
    public bool PerformPayment(int cost) {
        if (cost > m_moneyCount) {
            return false;
        }

        MoneyCout = m_moneyCount - cost;
        return true;
    }

    /// <summary>
    /// The level rule: level 1 from 0 experience, and level n + 1 once the experience reaches
    /// GetExperienceForLevel(n + 1).
    /// </summary>
    public static int GetLevelByExperience(int experience) {
        int level = 1;

        while (experience >= GetExperienceForLevel(level + 1)) {
            level++;
        }

        return level;
    }

    /// <summary>
    /// Total experience at which the level starts: 0, 100, 300, 600, ... for levels 1, 2, 3, 4.
    /// </summary>
    private static long GetExperienceForLevel(int level) {
        return (long)EXPERIENCE_STEP * level * (level - 1) / 2;
    }

    private void OnSaveSystemLoaded() {
        m_playerName = SaveSystem.Get(PLAYER_NAME_KEY, m_defaultPlayerName);
        m_experience = SaveSystem.Get(EXPERIENCE_KEY, 0);
        m_wasShownBrief = SaveSystem.Get(WAS_SHOWN_BRIEF_KEY, false);

        MoneyCout = SaveSystem.Get(MONEY_KEY, 0);
        AdDisabled = SaveSystem.Get(AD_DISABLED_KEY, false);
    }

    private void OnSaveSystemWillSave() {
        SaveSystem.Set(PLAYER_NAME_KEY, m_playerName ?? string.Empty);
        SaveSystem.Set(EXPERIENCE_KEY, m_experience);
        SaveSystem.Set(MONEY_KEY, m_moneyCount);
        SaveSystem.Set(AD_DISABLED_KEY, m_adDisabled);
        SaveSystem.Set(WAS_SHOWN_BRIEF_KEY, m_wasShownBrief);
    }
}
