// Stand-in for Unity's AudioClip and AudioSource: no speaker, so playback is timed on the unscaled clock and printed.
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>A sound's description: its length in seconds (from the WAV header).</summary>
    public sealed class AudioClip : Object
    {
        AudioClip(string name, float length) { this.name = name; this.length = length; }

        public float length { get; }

        /// <summary>Reads a RIFF/WAVE header: length = data bytes / byte rate. Null when it is not a WAV.</summary>
        internal static AudioClip FromWav(string name, byte[] bytes)
        {
            if (bytes == null || bytes.Length < 12 || Tag(bytes, 0) != "RIFF" || Tag(bytes, 8) != "WAVE") return null;
            int byteRate = 0;
            long dataBytes = -1;
            for (int at = 12; at + 8 <= bytes.Length;)
            {
                string id = Tag(bytes, at);
                long size = System.BitConverter.ToUInt32(bytes, at + 4);
                if (id == "fmt " && at + 20 <= bytes.Length) byteRate = System.BitConverter.ToInt32(bytes, at + 16);
                else if (id == "data") { dataBytes = System.Math.Min(size, bytes.Length - at - 8L); break; }
                at += 8 + (int)size + (int)(size & 1);
            }
            if (byteRate <= 0 || dataBytes < 0) return null;
            return new AudioClip(name, (float)((double)dataBytes / byteRate));
        }

        static string Tag(byte[] b, int at) => at + 4 <= b.Length ? System.Text.Encoding.ASCII.GetString(b, at, 4) : "";
    }

    /// <summary>
    /// Plays a clip in simulated time: isPlaying holds from Play until the clip's length has passed on the unscaled
    /// clock (forever when looping), paused time not counted. Each play, one-shot, pause and stop prints one line.
    /// </summary>
    public sealed class AudioSource : Behaviour
    {
        AudioClip playing;          // the clip Play started, while it plays or is paused
        float startedAt, pausedAt;  // unscaled times
        bool paused;
        bool isMuted;
        float vol = 1f;
        readonly List<(AudioClip clip, float until)> oneShots = new List<(AudioClip, float)>();

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public int priority { get; set; } = 128;
        public float spatialBlend { get; set; }
        public float volume { get => vol; set => vol = Mathf.Clamp01(value); }

        /// <summary>Muting while a clip plays prints the change; the clip keeps playing silently, as in Unity.</summary>
        public bool mute
        {
            get => isMuted;
            set
            {
                if (isMuted == value) return;
                isMuted = value;
                if (Sounding) Host.Print($"audio {(value ? "mute" : "unmute")} {ClipName(playing)} on {name}");
            }
        }

        float Elapsed => (paused ? pausedAt : Time.unscaledTime) - startedAt;
        bool Sounding => playing != null && !paused && (loop || Elapsed < playing.length);

        /// <summary>True while a clip started by Play is playing and not paused, until its length passes (unless looping).</summary>
        public bool isPlaying => isActiveAndEnabled && Sounding;

        public void Play()
        {
            if (!CanPlay()) return;
            if (clip == null) return;
            playing = clip; paused = false; startedAt = Time.unscaledTime;
            Host.Print($"audio play {ClipName(clip)} on {name} ({(loop ? "loop, " : "")}{Level(vol)})");
        }

        public void Stop()
        {
            Prune();
            var stopped = new List<string>();
            if (playing != null && (paused || Sounding)) stopped.Add(ClipName(playing));
            foreach (var s in oneShots) if (!stopped.Contains(ClipName(s.clip))) stopped.Add(ClipName(s.clip));
            playing = null; paused = false; oneShots.Clear();
            if (stopped.Count > 0) Host.Print($"audio stop {string.Join(", ", stopped)} on {name}");
        }

        public void Pause()
        {
            if (!Sounding) return;
            paused = true; pausedAt = Time.unscaledTime;
            Host.Print($"audio pause {ClipName(playing)} on {name}");
        }

        /// <summary>Resumes a paused clip where it stopped; without one, does nothing.</summary>
        public void UnPause()
        {
            if (!paused || playing == null) return;
            paused = false; startedAt += Time.unscaledTime - pausedAt;
            Host.Print($"audio unpause {ClipName(playing)} on {name}");
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) { Debug.LogWarning("PlayOneShot was called with a null AudioClip."); return; }
            if (!CanPlay()) return;
            Prune();
            oneShots.Add((clip, Time.unscaledTime + clip.length));
            Host.Print($"audio oneshot {ClipName(clip)} on {name} ({Level(vol * volumeScale)})");
        }

        bool CanPlay()
        {
            if (isActiveAndEnabled) return true;
            Debug.LogWarning("Can not play a disabled audio source");
            return false;
        }

        void Prune() => oneShots.RemoveAll(s => s.until <= Time.unscaledTime);

        string Level(float v) => isMuted || v <= 0f ? "muted" : "volume " + v.ToString("0.00", CultureInfo.InvariantCulture);

        static string ClipName(AudioClip c) => c == null ? "(none)" : c.name == "" ? "(unnamed clip)" : c.name;

        void OnEnable()
        {
            if (playOnAwake && clip != null) Play();
        }

        /// <summary>A disabled source falls silent (no line printed: disabling is not a request to stop).</summary>
        void OnDisable()
        {
            playing = null; paused = false; oneShots.Clear();
        }
    }
}
