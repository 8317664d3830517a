/*
 * Plays win and lose jingles on three audio sources assigned in the inspector. It also lazily
 * loads the main audio mixer from Resources and exposes that mixer's SFX group. Awake reads
 * SFXMixerGroup once, so the lookups happen at startup rather than on first use.
 */
using Velralix.Common;
using UnityEngine;
using UnityEngine.Audio;
using DG.Tweening;

public class SFXController : Singleton<SFXController>
{
    public AudioSource m_majorSource;
    public AudioSource m_minorSource;
    public AudioSource m_applauseSource;
    public AudioMixerGroup m_mixerGroup;

    private AudioMixer m_mixer;
    private AudioMixerGroup m_sfxMixerGroup;

    public AudioMixer Mixer
    {
        get
        {
            if (m_mixer == null)
            {
                m_mixer = Resources.Load("Audio/Table Tower - Main Mixer") as AudioMixer;
            }

            return m_mixer;
        }
    }

    public AudioMixerGroup SFXMixerGroup
    {
        get
        {
            if (m_sfxMixerGroup == null)
            {
                string sfxMixerName = "Tower-SFX";

                // Assumes at least one group matches, because FindMatchingGroups returns an empty
                // array otherwise and index 0 would throw.
                m_sfxMixerGroup = Mixer.FindMatchingGroups(sfxMixerName)[0];
            }

            return m_sfxMixerGroup;
        }
    }

    private void Awake()
    {
        AudioMixerGroup mixerGroup = SFXMixerGroup;
    }

    public void PlayGameWon()
    {
        // The win sequence layers the major jingle at 0.37 s and applause at 0.8 s, while the lose
        // sequence plays only the minor jingle at the same 0.37 s delay.
        m_majorSource.PlayDelayed(0.37f);
        m_applauseSource.PlayDelayed(0.8f);
    }

    public void PlayGameLose()
    {
        m_minorSource.PlayDelayed(0.37f);
    }
}
