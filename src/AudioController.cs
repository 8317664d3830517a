/*
 * Stores separate mute flags for music and sound effects in PlayerPrefs and applies them by moving
 * the audio mixer to one of four snapshots. Awake loads the saved flags and Start applies them
 * with an almost instant transition. SetMuteSFX and SetMuteMusic each change one flag and save it,
 * then pick the snapshot from both flags together. Because of this, the other flag must already be
 * current before either setter is called.
 */
using UnityEngine;
using UnityEngine.Audio;
using Velralix.Common;

/// <summary>
/// Singleton for handling global game audio mixing.
/// </summary>
public class AudioController : Singleton<AudioController>
{
    // Own variables

    //  Constant

    private const string TOGGLE_SOUND_SAVEKEY = "sound_muted";
    private const string TOGGLE_MUSIC_SAVEKEY = "music_muted";

    // Public

    [Header("Variables")]
    public AudioMixerGroup m_musicMixer;
    public AudioMixerGroup m_sfxMixer;

    public AudioMixerSnapshot m_allSoundingSnapshot;
    public AudioMixerSnapshot m_allMutedSnapshot;
    public AudioMixerSnapshot m_sfxSoundingSnapshot;
    public AudioMixerSnapshot m_musicSoundingSnapshot;

    // Private

    private bool m_isMusicMuted;
    private bool m_isSFXMuted;
    public AudioMixerSnapshot m_currSnapshot;

    // Properties
    public bool IsMusicMuted => m_isMusicMuted; 
    public bool IsSFXMuted => m_isSFXMuted;

    #region Unity methods

    private void Awake()
    {
        // A stored value of 1 means muted. A missing key (default 0) or any other number loads as
        // unmuted.
        m_isSFXMuted = PlayerPrefs.GetInt(TOGGLE_SOUND_SAVEKEY, 0) == 1 ? true : false;
        m_isMusicMuted = PlayerPrefs.GetInt(TOGGLE_MUSIC_SAVEKEY, 0) == 1 ? true : false;

    }

    void Start()
    {
        // Set correct volumes based on init setting toggles
        SetMuteSFX(m_isSFXMuted, 0.0001f);
        SetMuteMusic(m_isMusicMuted, 0.0001f);
    }

    #endregion

    public void SetMuteSFX(bool muted, float transitionDuration)
    {
        m_isSFXMuted = muted;
        // The choice is saved right away, so the setting survives a restart even when the
        // transition is cut short.
        PlayerPrefs.SetInt(TOGGLE_SOUND_SAVEKEY, m_isSFXMuted ? 1 : 0);

        // Set correct snapshot
        if (m_isSFXMuted)     // Muting game
        {
            // Four cases: music muted and SFX muted gives all muted; SFX muted only gives music
            // sounding; music muted only gives SFX sounding; neither muted gives all sounding.
            m_currSnapshot = m_isMusicMuted ? m_allMutedSnapshot : m_musicSoundingSnapshot;
        }
        else                       // Desiring to unmute
        {
            m_currSnapshot = m_isMusicMuted ? m_sfxSoundingSnapshot : m_allSoundingSnapshot;
        }

        // Each snapshot must be assigned in the inspector, because TransitionTo is called on the
        // chosen one.
        m_currSnapshot.TransitionTo(transitionDuration);
    }

    public void SetMuteMusic(bool muted, float transitionDuration)
    {
        m_isMusicMuted = muted;
        PlayerPrefs.SetInt(TOGGLE_MUSIC_SAVEKEY, m_isMusicMuted ? 1 : 0);

        // Set correct snapshot
        if (m_isMusicMuted)     // Muting game
        {
            m_currSnapshot = m_isSFXMuted ? m_allMutedSnapshot : m_sfxSoundingSnapshot;
        }
        else                       // Desiring to unmute
        {
            m_currSnapshot = m_isSFXMuted ? m_musicSoundingSnapshot : m_allSoundingSnapshot;
        }

        m_currSnapshot.TransitionTo(transitionDuration);
    }
}
