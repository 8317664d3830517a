// Stand-in for the Unity engine (plain): AudioSource, AudioClip (no sound is made; a source counts as
// playing from Play until its delay and clip length have passed in unscaled time), and
// UnityEngine.Audio's mixer, groups and snapshots (the mixer remembers the snapshot it went to last).
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine {
    public sealed class AudioClip : Object {
        private float m_length;

        public float length {
            get { return m_length; }
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) {
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.m_length = frequency > 0 ? (float)lengthSamples / frequency : 0f;
            return clip;
        }
    }

    public sealed class AudioSource : Behaviour {
        [SerializeField] private AudioClip m_clip;
        [SerializeField] private float m_pitch = 1f;
        [SerializeField] private AudioMixerGroup m_outputAudioMixerGroup;
        [SerializeField] private bool m_playOnAwake = true;
        private bool m_playing;
        private float m_endTime;

        public AudioClip clip {
            get { return m_clip; }
            set { m_clip = value; }
        }

        public float pitch {
            get { return m_pitch; }
            set { m_pitch = value; }
        }

        public AudioMixerGroup outputAudioMixerGroup {
            get { return m_outputAudioMixerGroup; }
            set { m_outputAudioMixerGroup = value; }
        }

        // Kept only: a source never starts by itself here.
        public bool playOnAwake {
            get { return m_playOnAwake; }
            set { m_playOnAwake = value; }
        }

        public bool isPlaying {
            get { return m_playing && Time.unscaledTime < m_endTime; }
        }

        public void Play() {
            PlayDelayed(0f);
        }

        public void PlayDelayed(float delay) {
            if (m_clip == null || !isActiveAndEnabled) {
                return;
            }
            m_playing = true;
            m_endTime = Time.unscaledTime + Math.Max(0f, delay) + m_clip.length;
        }

        internal override void OnActiveChanged(bool activeInHierarchy) {
            if (!activeInHierarchy) {
                m_playing = false;
            }
        }
    }
}

namespace UnityEngine.Audio {
    public class AudioMixer : Object {
        private readonly List<AudioMixerGroup> m_groups = new List<AudioMixerGroup>();
        private readonly List<AudioMixerSnapshot> m_snapshots = new List<AudioMixerSnapshot>();

        // Not Unity API: the snapshot this mixer transitioned to last.
        public AudioMixerSnapshot CurrentSnapshot { get; internal set; }

        // Not Unity API: builds a placeholder mixer. The path is "Master/Child/...", the last part the name.
        public AudioMixerGroup AddGroup(string path) {
            AudioMixerGroup group = new AudioMixerGroup();
            group.m_path = path;
            int slash = path.LastIndexOf('/');
            group.name = slash < 0 ? path : path.Substring(slash + 1);
            m_groups.Add(group);
            return group;
        }

        // Not Unity API: adds a snapshot belonging to this mixer.
        public AudioMixerSnapshot AddSnapshot(string name) {
            AudioMixerSnapshot snapshot = new AudioMixerSnapshot();
            snapshot.name = name;
            snapshot.audioMixer = this;
            m_snapshots.Add(snapshot);
            return snapshot;
        }

        // Groups whose path holds subPath starting at a path part ("SFX" finds "Master/SFX" and "Master/SFX/Hits").
        public AudioMixerGroup[] FindMatchingGroups(string subPath) {
            List<AudioMixerGroup> found = new List<AudioMixerGroup>();
            foreach (AudioMixerGroup group in m_groups) {
                if (("/" + group.m_path).IndexOf("/" + subPath, StringComparison.OrdinalIgnoreCase) >= 0) {
                    found.Add(group);
                }
            }
            return found.ToArray();
        }
    }

    public class AudioMixerGroup : Object {
        internal string m_path = "";
    }

    public class AudioMixerSnapshot : Object {
        public AudioMixer audioMixer { get; internal set; }

        public void TransitionTo(float timeToReach) {
            if (audioMixer != null) {
                audioMixer.CurrentSnapshot = this;
            }
        }
    }
}
