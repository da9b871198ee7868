// Stand-in for Android's AudioTrack (Android.Media): a device that plays to a WAV file,
// 16-bit mono at the track's rate, path from SEQUENCER_AUDIO_OUT (default audio-out.wav in the
// working directory). Write blocks while more than one buffer is ahead of the play head, and the
// play head moves in real time, so audio runs as on a device.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Android.Media
{
    public enum ChannelOut { Mono = 4 }
    public enum ChannelConfiguration { Mono = 2 }
    public enum Encoding { Pcm16bit = 2 }
    public enum Stream { Music = 3 }
    public enum AudioTrackMode { Stream = 1 }
    public enum PlayState { Stopped = 1, Paused = 2, Playing = 3 }

    public class AudioTrack
    {
        const int HEADER_SIZE = 44;

        readonly object _lock = new object();
        readonly int _sampleRate;
        readonly int _bufferFrames;
        readonly FileStream _file;
        readonly Stopwatch _clock = new Stopwatch();
        long _framesWritten;
        long _clockBaseFrames;

        public static string OutputPath
        {
            get { return Environment.GetEnvironmentVariable("SEQUENCER_AUDIO_OUT") ?? "audio-out.wav"; }
        }

        public PlayState PlayState { get; private set; } = PlayState.Stopped;
        public int NotificationMarkerPosition { get; private set; }

        /// <summary>Frames the device has played so far.</summary>
        public int PlaybackHeadPosition
        {
            get { lock (_lock) { return (int)PlayedFrames(); } }
        }

        public AudioTrack(Stream streamType, int sampleRateInHz, ChannelConfiguration channelConfig, Encoding audioFormat, int bufferSizeInBytes, AudioTrackMode mode)
        {
            _sampleRate = sampleRateInHz;
            _bufferFrames = bufferSizeInBytes / 2;
            _file = new FileStream(OutputPath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
            WriteHeader();
        }

        public static int GetMinBufferSize(int sampleRateInHz, ChannelOut channelConfig, Encoding audioFormat)
        {
            // A device's usual minimum: about 40 ms of 16-bit mono audio.
            return sampleRateInHz / 25 * 2;
        }

        public void Play()
        {
            lock (_lock)
            {
                _clockBaseFrames = PlayedFrames();
                _clock.Restart();
                PlayState = PlayState.Playing;
            }
        }

        public void SetPlaybackHeadPosition(int positionInFrames)
        {
            lock (_lock)
            {
                _clockBaseFrames = Math.Min(positionInFrames, _framesWritten);
                _clock.Restart();
            }
        }

        public void SetNotificationMarkerPosition(int markerInFrames)
        {
            NotificationMarkerPosition = markerInFrames;
        }

        /// <summary>Appends the samples to the file, then waits while the play head is more than
        /// a buffer behind.</summary>
        public int Write(short[] audioData, int offsetInShorts, int sizeInShorts)
        {
            var bytes = new byte[sizeInShorts * 2];
            Buffer.BlockCopy(audioData, offsetInShorts * 2, bytes, 0, bytes.Length);
            lock (_lock)
            {
                if (PlayedFrames() >= _framesWritten)
                {
                    // An underrun: the device waited with nothing to play, so its clock restarts here.
                    _clockBaseFrames = _framesWritten;
                    _clock.Restart();
                }
                _file.Seek(0, SeekOrigin.End);
                _file.Write(bytes, 0, bytes.Length);
                _framesWritten += sizeInShorts;
                WriteHeader();
            }
            while (true)
            {
                long ahead;
                lock (_lock) { ahead = _framesWritten - PlayedFrames(); }
                if (ahead <= _bufferFrames || PlayState != PlayState.Playing)
                {
                    break;
                }
                Thread.Sleep(Math.Max(1, (int)((ahead - _bufferFrames) * 1000 / _sampleRate)));
            }
            return sizeInShorts;
        }

        long PlayedFrames()
        {
            if (PlayState != PlayState.Playing)
            {
                return Math.Min(_clockBaseFrames, _framesWritten);
            }
            return Math.Min(_framesWritten, _clockBaseFrames + _clock.ElapsedTicks * _sampleRate / Stopwatch.Frequency);
        }

        void WriteHeader()
        {
            long dataBytes = _framesWritten * 2;
            var header = new BinaryWriter(new MemoryStream());
            header.Write("RIFF"u8.ToArray());
            header.Write((int)(HEADER_SIZE - 8 + dataBytes));
            header.Write("WAVEfmt "u8.ToArray());
            header.Write(16);
            header.Write((short)1);
            header.Write((short)1);
            header.Write(_sampleRate);
            header.Write(_sampleRate * 2);
            header.Write((short)2);
            header.Write((short)16);
            header.Write("data"u8.ToArray());
            header.Write((int)dataBytes);
            _file.Seek(0, SeekOrigin.Begin);
            _file.Write(((MemoryStream)header.BaseStream).ToArray(), 0, HEADER_SIZE);
            _file.Flush();
        }

        public class MarkerReachedEventArgs : EventArgs { }
    }
}
