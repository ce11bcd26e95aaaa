// Stand-in for Unity's audio: AudioSource playback position and spectrum, AudioClip sample data, Microphone fed by the host, mixer state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FFTWindow { Rectangular, Triangle, Hamming, Hanning, Blackman, BlackmanHarris }

    public sealed class AudioClip : Object
    {
        private float[] data = new float[0];
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency > 0 ? samples / (float)frequency : 0f; } }
        internal Microphone.Recording recording; // set while a microphone records into this clip

        private AudioClip() { }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0 || channels <= 0 || frequency <= 0) throw new ArgumentException("AudioClip.Create: length, channels and frequency must be positive");
            var clip = new AudioClip { samples = lengthSamples, channels = channels, frequency = frequency };
            clip.name = name;
            clip.data = new float[lengthSamples * channels];
            return clip;
        }

        internal float Sample(int frame, int channel) { return data[frame * channels + channel]; }
        internal void Write(int frame, float value) { for (int c = 0; c < channels; c++) data[frame * channels + c] = value; }
    }

    public class AudioSource : Behaviour
    {
        private float vol = 1f, pit = 1f;
        private double position; // play position in sample frames of the clip
        public AudioClip clip;
        public bool loop;
        public bool mute;
        public float maxDistance = 500f;
        public bool isPlaying { get; private set; }
        public AudioClip lastOneShot { get; private set; } // for the host: the clip of the latest PlayOneShot
        public float lastOneShotVolume { get; private set; }

        public float volume { get { return vol; } set { vol = Mathf.Clamp01(value); } }
        public float pitch { get { return pit; } set { pit = Mathf.Clamp(value, -3f, 3f); } }

        // A playing microphone clip is heard live, at the recording's write position.
        private double Position { get { return isPlaying && clip != null && clip.recording != null ? clip.recording.writePos : position; } }

        public void Play()
        {
            if (clip == null) return;
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            if (isPlaying) position = 0; // a playing source starts again at 0
            isPlaying = true;
            if (clip.recording != null) position = clip.recording.writePos;
        }

        public void Stop() { isPlaying = false; position = 0; }

        public void PlayOneShot(AudioClip oneShot) { PlayOneShot(oneShot, 1f); }
        public void PlayOneShot(AudioClip oneShot, float volumeScale)
        {
            if (oneShot == null || !isActiveAndEnabled) return;
            // Only records the clip and its volume for the host, so nothing is heard and
            // isPlaying, the spectrum and the play position stay as they are, whereas Unity plays
            // the one-shot over the source's own sound.
            lastOneShot = oneShot;
            lastOneShotVolume = volumeScale;
        }

        internal override void EngineUpdate(float deltaTime)
        {
            if (!isPlaying || clip == null) return;
            if (clip.recording != null) { position = clip.recording.writePos; return; } // plays the microphone live
            position += (double)deltaTime * pit * clip.frequency;
            if (position >= clip.samples || position < 0)
            {
                if (loop) { position %= clip.samples; if (position < 0) position += clip.samples; }
                else Stop();
            }
        }

        // Magnitude spectrum of the 2N clip samples ending at the play position (N = samples.Length, a power
        // of two): bin k covers k * (frequency / 2) / N Hz; each value is |FFT| / 2N times the volume, so a
        // sine of amplitude A gives about A / 2 in its bin. Silent when stopped or muted.
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            int n = samples.Length;
            if (n < 64 || n > 8192 || (n & (n - 1)) != 0) { Debug.LogError("GetSpectrumData: the number of samples must be a power of two between 64 and 8192"); return; }
            Array.Clear(samples, 0, n);
            if (!isPlaying || clip == null || mute) return;
            int m = 2 * n, total = clip.samples, ch = Mathf.Clamp(channel, 0, clip.channels - 1);
            bool wraps = loop || clip.recording != null;
            int end = (int)Math.Floor(Position);
            var re = new double[m];
            var im = new double[m];
            for (int i = 0; i < m; i++)
            {
                int idx = end - m + i;
                if (idx < 0 || idx >= total)
                {
                    if (!wraps) continue;
                    idx %= total; if (idx < 0) idx += total;
                }
                re[i] = clip.Sample(idx, ch) * Window(window, i, m);
            }
            Fft(re, im);
            for (int k = 0; k < n; k++) samples[k] = (float)(Math.Sqrt(re[k] * re[k] + im[k] * im[k]) / m * vol);
        }

        private static double Window(FFTWindow w, int i, int m)
        {
            double x = 2 * Math.PI * i / (m - 1);
            switch (w)
            {
                case FFTWindow.Triangle: return 1 - Math.Abs(2.0 * i / (m - 1) - 1);
                case FFTWindow.Hamming: return 0.54 - 0.46 * Math.Cos(x);
                case FFTWindow.Hanning: return 0.5 - 0.5 * Math.Cos(x);
                case FFTWindow.Blackman: return 0.42 - 0.5 * Math.Cos(x) + 0.08 * Math.Cos(2 * x);
                case FFTWindow.BlackmanHarris: return 0.35875 - 0.48829 * Math.Cos(x) + 0.14128 * Math.Cos(2 * x) - 0.01168 * Math.Cos(3 * x);
                default: return 1;
            }
        }

        // In-place iterative radix-2 FFT; the length is a power of two.
        private static void Fft(double[] re, double[] im)
        {
            int n = re.Length;
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1) j ^= bit;
                j ^= bit;
                if (i < j) { double t = re[i]; re[i] = re[j]; re[j] = t; t = im[i]; im[i] = im[j]; im[j] = t; }
            }
            for (int len = 2; len <= n; len <<= 1)
            {
                double ang = -2 * Math.PI / len, wr = Math.Cos(ang), wi = Math.Sin(ang);
                for (int s = 0; s < n; s += len)
                {
                    double cr = 1, ci = 0;
                    for (int k = 0; k < len / 2; k++)
                    {
                        int a = s + k, b = a + len / 2;
                        double tr = re[b] * cr - im[b] * ci, ti = re[b] * ci + im[b] * cr;
                        re[b] = re[a] - tr; im[b] = im[a] - ti;
                        re[a] += tr; im[a] += ti;
                        double ncr = cr * wr - ci * wi; ci = cr * wi + ci * wr; cr = ncr;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Has no members and changes no sound, whereas Unity's AudioLowPassFilter cuts the high
    /// frequencies of the source's output at its cutoffFrequency.
    /// </summary>
    public class AudioLowPassFilter : Behaviour
    {
    }

    // Devices and their sound come from the host (Host.SetMicrophoneDevices, Host.FeedMicrophone). Fed samples
    // wait in a queue until a recording takes them, frequency * deltaTime per frame (silence when empty).
    public static class Microphone
    {
        internal class Recording
        {
            public string device;
            public AudioClip clip;
            public bool loop;
            public int writePos;
            public double pending;
        }

        internal static readonly List<string> deviceList = new List<string>();
        internal static readonly Queue<float> heard = new Queue<float>();
        internal static readonly List<Recording> recordings = new List<Recording>();

        public static string[] devices { get { return deviceList.ToArray(); } }

        private static string Resolve(string deviceName)
        {
            if (string.IsNullOrEmpty(deviceName)) return deviceList.Count > 0 ? deviceList[0] : null;
            return deviceList.Contains(deviceName) ? deviceName : null;
        }

        private static Recording Find(string deviceName)
        {
            string d = Resolve(deviceName);
            return d == null ? null : recordings.Find(r => r.device == d);
        }

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            string d = Resolve(deviceName);
            if (d == null) { Debug.LogError("Microphone.Start: no such microphone device"); return null; }
            if (lengthSec <= 0 || frequency <= 0) { Debug.LogError("Microphone.Start: length and frequency must be positive"); return null; }
            End(d);
            var rec = new Recording { device = d, loop = loop, clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false) };
            rec.clip.recording = rec;
            recordings.Add(rec);
            return rec.clip;
        }

        public static void End(string deviceName)
        {
            Recording rec = Find(deviceName);
            if (rec == null) return;
            rec.clip.recording = null;
            recordings.Remove(rec);
        }

        internal static void Advance(float deltaTime)
        {
            foreach (Recording rec in recordings.ToArray())
            {
                rec.pending += (double)deltaTime * rec.clip.frequency;
                int count = (int)rec.pending;
                rec.pending -= count;
                for (int i = 0; i < count; i++)
                {
                    rec.clip.Write(rec.writePos, heard.Count > 0 ? heard.Dequeue() : 0f);
                    if (++rec.writePos >= rec.clip.samples)
                    {
                        if (rec.loop) rec.writePos = 0;
                        else { End(rec.device); break; }
                    }
                }
            }
        }

        internal static void ResetState() { deviceList.Clear(); heard.Clear(); foreach (Recording r in recordings) r.clip.recording = null; recordings.Clear(); }
    }

    public static partial class Host
    {
        // Replaces the microphone device list (first = default); recordings of devices that are gone stop.
        public static void SetMicrophoneDevices(params string[] names)
        {
            Microphone.deviceList.Clear();
            if (names != null) Microphone.deviceList.AddRange(names);
            foreach (Microphone.Recording r in Microphone.recordings.ToArray())
                if (!Microphone.deviceList.Contains(r.device)) { r.clip.recording = null; Microphone.recordings.Remove(r); }
        }

        // Appends sound the microphone hears; recordings write it into their clip as frames pass.
        public static void FeedMicrophone(float[] samples) { if (samples != null) foreach (float s in samples) Microphone.heard.Enqueue(s); }

        static partial void AudioFrame(float deltaTime) { Microphone.Advance(deltaTime); }
        static partial void ResetAudio() { Microphone.ResetState(); }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        internal readonly List<AudioMixerSnapshot> snapshotList = new List<AudioMixerSnapshot>();
        // The latest transition: the snapshots, their weights and the time to reach them.
        public AudioMixerSnapshot[] transitionSnapshots { get; private set; }
        public float[] transitionWeights { get; private set; }
        public float transitionTime { get; private set; }

        public AudioMixer(string name = "AudioMixer") { this.name = name; }

        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach)
        {
            // Only records the transition, whereas Unity blends the mixer's parameters towards the
            // weighted snapshots over timeToReach seconds.
            transitionSnapshots = (AudioMixerSnapshot[])snapshots.Clone();
            transitionWeights = (float[])weights.Clone();
            transitionTime = timeToReach;
        }
    }

    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer { get; private set; }

        public AudioMixerSnapshot(AudioMixer mixer, string name)
        {
            this.name = name;
            audioMixer = mixer;
            if (mixer != null) mixer.snapshotList.Add(this);
        }
    }
}
