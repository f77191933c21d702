// Stand-in for Unity's engine (UnityEngine): AudioClip read from .wav headers and AudioSource play state (no sound).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        internal static AudioClip FromWav(string file)
        {
            AudioClip c = new AudioClip();
            c.name = Path.GetFileNameWithoutExtension(file);
            try
            {
                using (BinaryReader r = new BinaryReader(File.OpenRead(file)))
                {
                    r.ReadBytes(12);
                    int byteRate = 0;
                    while (r.BaseStream.Position + 8 <= r.BaseStream.Length)
                    {
                        string id = new string(r.ReadChars(4));
                        int size = r.ReadInt32();
                        long next = r.BaseStream.Position + size + (size & 1);
                        if (id == "fmt ")
                        {
                            r.ReadBytes(8);
                            byteRate = r.ReadInt32();
                        }
                        else if (id == "data")
                        {
                            long bytes = Math.Min(size, r.BaseStream.Length - r.BaseStream.Position);
                            // A clip's length here comes only from the data chunk size divided by
                            // the byte rate in the fmt chunk. No sound is decoded. A file that
                            // fails to parse still returns a clip, with length 0, and logs a
                            // warning. A missing data chunk also gives length 0.
                            c.length = byteRate > 0 ? (float)bytes / byteRate : 0f;
                            break;
                        }
                        r.BaseStream.Position = next;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("Could not read audio clip " + file + ": " + e.Message);
            }
            return c;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        internal static readonly List<AudioSource> s_All = new List<AudioSource>();

        private bool m_Playing;
        private bool m_Paused;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float time { get; set; }

        public bool isPlaying { get { return m_Playing && !m_Paused; } }

        public void Play()
        {
            // Playing without a clip, or on a disabled or inactive source, returns silently here,
            // unlike Unity, which logs a warning for a disabled source.
            if (clip == null || !isActiveAndEnabled)
            {
                return;
            }
            m_Playing = true;
            m_Paused = false;
            time = 0f;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
            time = 0f;
        }

        public void Pause()
        {
            if (m_Playing)
            {
                m_Paused = true;
            }
        }

        public void UnPause() { m_Paused = false; }

        // Plays on a throwaway object at the position, removed once the clip has run its length.
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if (clip == null)
            {
                return;
            }
            GameObject holder = new GameObject("One shot audio");
            holder.transform.position = position;
            AudioSource source = holder.AddComponent<AudioSource>();
            source.clip = clip;
            source.volume = volume;
            source.Play();
            Object.Destroy(holder, clip.length);
        }

        internal void Tick(float dt)
        {
            if (m_Destroyed || !isActiveAndEnabled)
            {
                return;
            }
            // Playback time follows the scaled delta passed in by the Host, unlike Unity, where
            // audio is unaffected by Time.timeScale. A negative pitch still moves time forward
            // here, unlike Unity, which plays the clip in reverse.
            float step = dt * Math.Abs(pitch);
            if (!m_Playing || m_Paused || clip == null)
            {
                return;
            }
            time += step;
            if (time >= clip.length)
            {
                if (loop && clip.length > 0f)
                {
                    time %= clip.length;
                }
                else
                {
                    m_Playing = false;
                    time = 0f;
                }
            }
        }

        internal override void EngineEnable()
        {
            if (playOnAwake && clip != null)
            {
                m_Playing = true;
                m_Paused = false;
                time = 0f;
            }
        }

        internal override void EngineDisable()
        {
            m_Playing = false;
            m_Paused = false;
        }

        internal override void Register() { s_All.Add(this); }

        internal override void Unregister() { s_All.Remove(this); }
    }
}

namespace UnityEngine.Audio
{
    internal static class AudioPlaceholder
    {
    }
}
