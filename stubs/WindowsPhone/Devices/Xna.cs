// Stand-in for XNA on the phone: the framework dispatcher, the app's files, sound effects, the music player and the microphone.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows.Threading;
using Microsoft.Xna.Framework.Audio;

namespace Microsoft.Xna.Framework
{
    public static class FrameworkDispatcher
    {
        public static void Update()
        {
            Microphone.Default.Update();
        }
    }

    public static class TitleContainer
    {
        public static Stream OpenStream(string name)
        {
            return File.OpenRead(WindowsPhone.Devices.AppFile(name));
        }
    }
}

namespace Microsoft.Xna.Framework.Audio
{
    public enum MicrophoneState
    {
        Started,
        Stopped
    }

    public sealed class Microphone
    {
        public static readonly Microphone Default = new Microphone();

        private readonly object _lock = new object();
        private readonly Stopwatch _clock = new Stopwatch();
        private byte[] _sound = new byte[0];
        private int _position;
        private long _buffersRaised;
        // Each handler with the UI thread that added it: an app hears only its own, as each app
        // on the phone has a process of its own.
        private readonly List<KeyValuePair<Dispatcher, EventHandler<EventArgs>>> _handlers = new List<KeyValuePair<Dispatcher, EventHandler<EventArgs>>>();

        private Microphone()
        {
            BufferDuration = TimeSpan.FromSeconds(1);
            State = MicrophoneState.Stopped;
        }

        public event EventHandler<EventArgs> BufferReady
        {
            add { _handlers.Add(new KeyValuePair<Dispatcher, EventHandler<EventArgs>>(Dispatcher.Current, value)); }
            remove { _handlers.RemoveAll(handler => handler.Value == value); }
        }

        public int SampleRate
        {
            get { return 16000; }
        }

        /// <summary>
        /// The setter takes any duration here. XNA throws ArgumentOutOfRangeException for anything
        /// outside 100 to 1000 milliseconds or not a multiple of 10 milliseconds.
        /// </summary>
        public TimeSpan BufferDuration { get; set; }
        public MicrophoneState State { get; private set; }

        public int GetSampleSizeInBytes(TimeSpan duration)
        {
            return (int)(duration.Ticks * 32000 / TimeSpan.TicksPerSecond) & ~1;
        }

        public void Start()
        {
            _buffersRaised = 0;
            _clock.Restart();
            State = MicrophoneState.Started;
        }

        public void Stop()
        {
            State = MicrophoneState.Stopped;
        }

        // The next samples of the host's sound, then silence.
        public int GetData(byte[] buffer)
        {
            lock (_lock)
            {
                int count = Math.Max(0, Math.Min(buffer.Length, _sound.Length - _position));
                Array.Copy(_sound, _position, buffer, 0, count);
                Array.Clear(buffer, count, buffer.Length - count);
                _position += count;
            }
            return buffer.Length;
        }

        internal void Feed(byte[] sound)
        {
            lock (_lock)
            {
                _sound = sound;
                _position = 0;
            }
        }

        // One BufferReady for each full BufferDuration elapsed since Start.
        internal void Update()
        {
            while (State == MicrophoneState.Started && _buffersRaised < _clock.Elapsed.Ticks / BufferDuration.Ticks)
            {
                _buffersRaised++;
                foreach (KeyValuePair<Dispatcher, EventHandler<EventArgs>> handler in _handlers.ToArray())
                {
                    if (handler.Key == Dispatcher.Current)
                    {
                        handler.Value(this, EventArgs.Empty);
                    }
                }
            }
        }
    }

    public class SoundEffect
    {
        private readonly string _name;

        private SoundEffect(string name)
        {
            _name = name;
        }

        public static float MasterVolume { get; set; } = 1;

        public static SoundEffect FromStream(Stream stream)
        {
            WindowsPhone.Devices.ReadWav(stream);
            FileStream file = stream as FileStream;
            return new SoundEffect(file != null ? Path.GetFileName(file.Name) : "played");
        }

        public bool Play(float volume, float pitch, float pan)
        {
            // Pitch and pan are ignored, MasterVolume is not applied and nothing sounds. True is
            // returned every time, where XNA returns false when too many instances are already
            // playing.
            WindowsPhone.Phone.Report("SoundEffect " + _name + " volume " + volume.ToString("0.00", CultureInfo.InvariantCulture));
            return true;
        }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public static class MediaPlayer
    {
        public static bool GameHasControl
        {
            get { return !WindowsPhone.Devices.MusicPlaying; }
        }

        public static void Pause()
        {
            WindowsPhone.Devices.MusicPlaying = false;
            WindowsPhone.Phone.Report("MediaPlayer paused");
        }

        public static void Resume()
        {
            WindowsPhone.Devices.MusicPlaying = true;
            WindowsPhone.Phone.Report("MediaPlayer resumed");
        }
    }
}
