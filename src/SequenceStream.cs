/*
 * Turns a step sequence into a live mono 16-bit audio stream on an Android AudioTrack, and keeps
 * equalizer data and timing values for a display to read. Play sets up the track and buffers once,
 * queues the first step and starts a thread that runs MixBufferSequence until Pause clears the
 * playing flag. Each pass mixes eight blocks. Each block sums the sample or synthesizer audio of
 * the active steps, soft-clips the sum into shorts, advances the byte position, drops finished
 * steps, computes frequency peaks and queues new steps whose start position has been reached. The
 * mixing thread enqueues peak frames under a lock, and SyncEqualizerFrame, called from another
 * thread, dequeues them once the mix position is far enough ahead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;
using System.Diagnostics;
using Android.Media;
using Android.Runtime;
using SoundSynth;

namespace SequencerAndroid
{
    public class SequenceStream
    {
        #region Constants

        /// <summary>
        /// UpdateTempo accepts only tempos strictly between these bounds, so 30 and 180 themselves
        /// are rejected.
        /// </summary>
        private const int MIN_TEMPO = 30;
        private const int MAX_TEMPO = 180;
        /// <summary>
        /// Number of mixed blocks that the equalizer display lags behind the mixing position in
        /// SyncEqualizerFrame.
        /// </summary>
        private const int QUEUE_FRAMES = 13;

        #endregion

        #region Fields

        private uint _sampleBufferSize;
        private long _bufferSizeDuration;
        private long _currentTimeStamp;
        private SequenceStreamStep _activeStep;
        private MediaParsers.WaveFormatExtensible _waveFormat;
        private byte[] _shortBytes;
        private short[] _sampleBuffer;
        private bool _playing;
        private int _bufferCounter;
        private bool _initializedAudio;
        private bool _lockShiftBack;
        /// <summary>
        /// Index of the step that the next AddSampleBlock call will queue, moved on by
        /// GetNextStepIndex.
        /// </summary>
        private int _stepIndex;
        private int _audioBufferSize;
        private int _audioCacheSize;
        private int _audioOffsetSize;
        private int _audioTrackBufferSize;
        private int _bufferStart;
        private int _bufferEnd;
        private int _stepSizeMilliseconds;
        private int _stepSizeBytes;
        /// <summary>
        /// Total bytes mixed so far; MixBufferBlock adds one block's bytes per call, and it drives
        /// step flushing, step queuing and equalizer timing.
        /// </summary>
        private long _audioBufferPosition;
        /// <summary>
        /// Byte position of the equalizer frame last taken by SyncEqualizerFrame.
        /// </summary>
        private long _equalizerFramePosition;
        private long _nextStepMilliseconds;
        /// <summary>
        /// Byte position where the next queued step will start; AddSampleBlock passes it to each
        /// new SequenceStreamStep and then adds one step's size.
        /// </summary>
        private long _nextStepBytes;
        private float _sampleValue;
        private TimeSpan _audioTime;
        private TimeSpan _lastSequenceStartTime;
        private TimeSpan _runningTime;
        private TimeSpan _sampleTime;
        private TimeSpan _sequenceStartTime;
        private TimeSpan _startTime;
        private Sequence _sequence;
        private SequenceStreamState _state;
        private StreamSettings _settings;
        private MixingOptions _mixingOptions;
        private AudioTrack _audioTrack;
        private EqualizerFrame _currentEqualizerFrame;
        private byte[] _emptyWriteBuffer;
        private byte[] _mergedBuffer;
        private byte[] _filteredBuffer;
        private byte[] _writeBuffer;
        private byte[] _workingBuffer;
        private byte[] _frequencyPeaks;
        private float[] _channelSums;
        private double[] _fftBuffer;
        /// <summary>
        /// Steps currently sounding; AddSampleBlock adds to it, and FlushFinishedSamples removes
        /// steps once their end position has been mixed.
        /// </summary>
        private List<SequenceStreamStep> _activeStreamSteps;
        /// <summary>
        /// Frequency-peak frames tagged with their mix position, shared between the mixing thread
        /// and SyncEqualizerFrame and locked on itself.
        /// </summary>
        private Queue<EqualizerFrame> _equalizerQueue;
        private Thread _audioThread;

        #endregion

        #region Properties

        public bool Mute { get; set; }

        public bool NavigatedAwayWhilePlaying { get; set; }

        public int StepSizeMilliseconds
        {
            get { return _stepSizeMilliseconds; }
        }

        public TimeSpan AudioTime
        {
            get { return _audioTime; }
        }

        public TimeSpan LastSequenceStartTime
        {
            get { return _lastSequenceStartTime; }
        }

        public TimeSpan RunningTime
        {
            get { return _runningTime; }
        }

        public TimeSpan SequenceStartTime
        {
            get { return _sequenceStartTime; }
        }

        public TimeSpan StartTime
        {
            get { return _startTime; }
        }

        public MixingOptions MixingOptions
        {
            get { return _mixingOptions; }
            set { _mixingOptions = value; }
        }

        public Sequence Sequence
        {
            get { return _sequence; }
            set { _sequence = value; }
        }

        public SequenceStreamState State
        {
            get { return _state; }
        }

        public StreamSettings Settings
        {
            get { return _settings; }
        }

        /// <summary>
        /// Replaced on every mixed block by the mixing thread and again by SyncEqualizerFrame with
        /// the frame it dequeues.
        /// </summary>
        public byte[] FrequencyPeaks
        {
            get { return _frequencyPeaks; }
            set { _frequencyPeaks = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Fixes the stream format at 44.1 kHz, mono and 16-bit. Play's AudioTrack setup and all
        /// byte arithmetic assume these values.
        /// </summary>
        public SequenceStream()
        {
            _stepIndex = 0;
            _currentTimeStamp = 0;

            _settings = new StreamSettings();
            _settings.BitDepth = 16;
            _settings.ChannelCount = 1;
            _settings.SampleRate = 44100;
            _settings.SampleCount = _settings.ChannelCount * 1024;
            _settings.BufferSize = 1024;
            // 44100 samples × 1 channel × 16 bits / 8 gives 88200 bytes per second, so
            // BytesPerMillisecond is 88.2.
            _settings.ByteRate = _settings.SampleRate * _settings.ChannelCount * _settings.BitDepth / 8;
            _settings.BytesPerMillisecond = (double)_settings.ByteRate / 1000;
            _settings.BufferByteCount = 4608;

            _equalizerFramePosition = 0;
            _shortBytes = new byte[2];
            _mixingOptions = new MixingOptions();
            // Starts with 25 zeroed peaks, so a display reading before the first mix sees silence.
            _frequencyPeaks = new byte[25];

            for (int i = 0; i < 25; i++)
            {
                _frequencyPeaks[i] = 0x00;
            }
        }

        #endregion

        #region Tempo

        /// <summary>
        /// Out-of-range tempos are ignored without an error, and step sizes are recalculated only
        /// when the tempo changes.
        /// </summary>
        public void UpdateTempo(int tempo)
        {
            if (tempo > MIN_TEMPO && tempo < MAX_TEMPO)
            {
                _sequence.Tempo = tempo;
                CalculateTempoVariables();
            }
        }

        private void CalculateTempoVariables()
        {
            // A step is a quarter of a beat. At tempo 120 a beat is 500 ms, so a step is 125 ms,
            // which is 125 × 88.2 = 11025 bytes, and the offset is 2756 bytes.
            _stepSizeMilliseconds = (int)(((60.0 / _sequence.Tempo) * 1000.0) / 4.0);
            _stepSizeBytes = (int)(_stepSizeMilliseconds * _settings.BytesPerMillisecond);
            _audioOffsetSize = _stepSizeBytes / 4;
        }

        #endregion

        #region Update

        /// <summary>
        /// RunningTime advances only while playing, so it holds its value across a pause.
        /// </summary>
        public void Update(TimeSpan totalTime)
        {
            if (_state == SequenceStreamState.Playing)
            {
                _runningTime = totalTime - _startTime;
            }
        }

        #endregion

        #region Playback

        /// <summary>
        /// Does nothing unless the state is Paused. The first call builds the AudioTrack and every
        /// buffer. Later calls wait for the old mixing thread and restart playback. Buffer sizes
        /// derive from the track's minimum buffer size, floored at 7056 bytes. The step sizes used
        /// by AddSampleBlock and _workingBuffer come from CalculateTempoVariables, which only
        /// UpdateTempo calls.
        /// </summary>
        public void Play(TimeSpan startTime, bool reset = false)
        {
            if (_state == SequenceStreamState.Paused)
            {
                if (!_initializedAudio)
                {
                    // Mono and 16-bit here must agree with the StreamSettings values
                    // set in the constructor, since all byte math is based on them.
                    _audioTrackBufferSize = AudioTrack.GetMinBufferSize(_settings.SampleRate,
                        ChannelOut.Mono,
                        Android.Media.Encoding.Pcm16bit);

                    // minimum possible value
                    if (_audioTrackBufferSize < 7056)
                    {
                        _audioTrackBufferSize = 7056;
                    }

                    _audioTrack = new AudioTrack(Android.Media.Stream.Music,
                        _settings.SampleRate,
                        ChannelConfiguration.Mono,
                        Android.Media.Encoding.Pcm16bit,
                        _audioTrackBufferSize,
                        AudioTrackMode.Stream);

                    DateTime initializationStart = DateTime.Now;

                    InitializeWaveFormat();
                    _audioTime = new TimeSpan();
                    // Half a beat of bytes; at tempo 120 that is 88200 × 0.25 = 22050 bytes.
                    _settings.WriteBufferSize = (int)(_settings.ByteRate * ((60.0 / this._sequence.Tempo) / 2f));
                    _equalizerQueue = new Queue<EqualizerFrame>();

                    // one hundredth of a second
                    _sampleBufferSize = (uint)AlignUp(_waveFormat.AverageBytesPerSecond / 100, _waveFormat.BlockAlign);
                    _audioBufferSize = (int)_sampleBufferSize;
                    _bufferSizeDuration = _waveFormat.AudioDurationFromBufferSize((uint)_audioTrackBufferSize);
                    // One full track buffer in time: with 7056 bytes, 88200 / 7056 = 12.5 buffers
                    // per second, so each mixed buffer adds 80 ms to AudioTime.
                    _sampleTime = new TimeSpan((long)(((1000.0 / ((double)_settings.ByteRate / _audioTrackBufferSize)) * TimeSpan.TicksPerMillisecond)));

                    _sequenceStartTime = new TimeSpan();
                    // Holds one block of samples (an eighth of the sample buffer), which is what
                    // MixBufferBlock fills per call before computing peaks.
                    _fftBuffer = new double[_audioTrackBufferSize / 16];
                    _emptyWriteBuffer = new byte[_audioBufferSize];
                    _filteredBuffer = new byte[_audioBufferSize];
                    _mergedBuffer = new byte[_audioBufferSize];
                    _writeBuffer = new byte[_audioBufferSize];
                    _audioCacheSize = _audioTrackBufferSize / 16;
                    _workingBuffer = new byte[_stepSizeBytes * 16];

                    InitializeStream();
                    
                    DateTime initializationEnd = DateTime.Now;

                    // The setup time is added to the caller's start, so RunningTime does not count
                    // the time spent building buffers.
                    _startTime = startTime + (initializationEnd - initializationStart);
                    _channelSums = new float[_sequence.Channels.Count];

                    // The track is started before the mixing thread, so the thread's first Write
                    // goes to a playing track.
                    if (_audioTrack.PlayState != PlayState.Playing)
                    {
                        _audioTrack.Play();
                        _playing = true;
                    }

                    StartAudioThread();

                    _initializedAudio = true;
                }
                else
                {
                    // The mixing thread of the last play finishes its buffer first, so only one
                    // thread mixes at a time.
                    _audioThread.Join();

                    // If the playback head is behind the last marker set, it is moved up to that
                    // marker before playback resumes.
                    if (_audioTrack.PlaybackHeadPosition < _audioTrack.NotificationMarkerPosition)
                    {
                        _audioTrack.SetPlaybackHeadPosition(_audioTrack.NotificationMarkerPosition);
                    }

                    _audioTrack.Play();
                    _playing = true;

                    StartAudioThread();
                }

                _state = SequenceStreamState.Playing;
            }
        }

        /// <summary>
        /// A new thread is made on each play, since the previous one ends when Pause clears
        /// _playing.
        /// </summary>
        private void StartAudioThread()
        {
            System.Threading.ThreadStart audioThreadStarter = new System.Threading.ThreadStart(PlayThread);
            _audioThread = new System.Threading.Thread(audioThreadStarter);
            _audioThread.Start();
        }

        /// <summary>
        /// Mixes and writes one full buffer per loop and advances the timing counters. The blocking
        /// stream-mode Write paces the loop to playback speed. The loop ends only when _playing is
        /// false.
        /// </summary>
        private void PlayThread()
        {
            while (_playing == true)
            {
                MixBufferSequence(false);
                _currentTimeStamp += _bufferSizeDuration;
                _audioTime = _audioTime.Add(_sampleTime);
                _bufferCounter += 1;
            }
        }

        private bool IsPowerOfTwo(int value)
        {
            return (value & (value - 1)) == 0;
        }

        private void _audioTrack_MarkerReached(object sender, AudioTrack.MarkerReachedEventArgs e)
        {
            MixBufferSequence(true);
            _currentTimeStamp += _bufferSizeDuration;
            _audioTime = _audioTime.Add(_sampleTime);
            _bufferCounter += 1;
        }

        /// <summary>
        /// Pauses the playback of the thread.
        /// </summary>
        public void Pause()
        {
            // Only clears the flag, so the mixing thread finishes its current buffer before it
            // exits. The AudioTrack itself is not paused here.
            if (_state == SequenceStreamState.Playing)
            {
                _state = SequenceStreamState.Paused;
                _playing = false;
            }
        }

        /// <summary>
        /// The first step is queued up front. A queued step sounds from the next mixed block on,
        /// so each later step is queued once the write position reaches its start.
        /// </summary>
        public void InitializeStream()
        {
            _activeStreamSteps = new List<SequenceStreamStep>();

            // Queues the step at the current _stepIndex at _nextStepBytes and moves both on by one
            // step.
            AddSampleBlock();
        }

        // for slow waveshape processing
        // for x greater or less than +/- 5/4,
        // output sgn(x) * (63/64)

        // for x greater than -5/4 and less than +5/4
        // output 1.1x - 0.2x^3
        private float WaveshapeDistort(float input)
        {
            if (input <= -1.25f)
            {
                return -0.984375f;
            }
            if (input >= 1.25f)
            {
                return 0.984375f;
            }
            return (1.1f * input) - (0.2f * input * input * input);
        }

        /// <summary>
        /// The same soft-clip curve scaled by 32768: 1.1 × 32768 = 36044.8 and 0.2 × 32768 =
        /// 6553.6. Both ends meet at ±1.25 with ±32256, and the curve rises steadily inside that
        /// range, so the result always fits a short. For example, 0.5 gives 18022.4 − 819.2 =
        /// 17203.2.
        /// </summary>
        private static float WaveshapeDistortShort(float input)
        {
            if (input <= -1.25f)
            {
                return -32256f;
            }
            if (input >= 1.25f)
            {
                return 32256f;
            }

            return 36044.80f * input - 6553.60f * input * input * input;
        }

        /// <summary>
        /// Clears the channel's caches for shifts −12 to 12, resizes every active step on that
        /// channel to the current envelope length in bytes, and then refreshes the cache status.
        /// </summary>
        private void ClearSynthesizerCache(Channel channel)
        {
            for (int i = -12; i <= 12; i++)
            {
                channel.Synthesizer.ClearCache(i);
            }

            foreach (SequenceStreamStep step in _activeStreamSteps)
            {
                if (step.Channel == channel)
                {
                    // For example, a 500 ms envelope gives 500 × 88.2 = 44100 bytes.
                    int size = (int)(channel.Synthesizer.Envelope.Duration * _settings.BytesPerMillisecond);
                    step.UpdateStepSize(size);
                }
            }

            channel.Synthesizer.UpdateCacheStatus();
        }

        private class ChannelAccumulator
        {
            public double Count { get; set; }
            public double Value { get; set; }
        }

        /// <summary>
        /// This method of mixing single samples with low level 
        /// probably is too slow to be effective.
        /// </summary>
        private void MixBufferSequence(bool placeMarker)
        {
            // A new short buffer of half the track's byte size, one short per mono sample, so a
            // 7056-byte track gets 3528 samples.
            _sampleBuffer = new short[_audioTrackBufferSize / 2];

            try
            {
                // Eight blocks of a sixteenth of the track byte size each fill exactly the sample
                // buffer's half-size length.
                MixBufferBlock(0);
                MixBufferBlock(1);
                MixBufferBlock(2);
                MixBufferBlock(3);
                MixBufferBlock(4);
                MixBufferBlock(5);
                MixBufferBlock(6);
                MixBufferBlock(7);
            }
            catch (Exception ex)
            {
                // An exception stops the remaining blocks, but the buffer is still written, and
                // any part not yet mixed stays zero.
                Debug.WriteLine(ex.Message);
            }

            _audioTrack.Write(_sampleBuffer, 0, _sampleBuffer.Length);

            if (placeMarker == true)
            {
                // Bytes over two gives frames, since each frame is one 16-bit sample; subtracting
                // this buffer's length puts the marker at the frame where this buffer begins.
                int markerPosition = (int)(_audioBufferPosition / 2) - _sampleBuffer.Length;
                _audioTrack.SetNotificationMarkerPosition(markerPosition);
            }
        }

        /// <summary>
        /// Called from another thread. It moves the displayed peaks forward, frame by frame, until
        /// they trail the mix position by no more than QUEUE_FRAMES blocks, and it stops early when
        /// the queue is empty.
        /// </summary>
        public void SyncEqualizerFrame()
        {
            // dequeue when buffer position is ahead of the queue
            long diff = QUEUE_FRAMES * (_audioTrackBufferSize / 8);

            // For example, with a 7056-byte track a block is 882 bytes, so frames are taken while
            // the mix is more than 13 × 882 = 11466 bytes ahead.
            while (_audioBufferPosition - _equalizerFramePosition > diff)
            {
                // The mixing thread enqueues frames while this runs on the screen's thread.
                lock (_equalizerQueue)
                {
                    if (_equalizerQueue.Count > 0)
                    {
                        _currentEqualizerFrame = _equalizerQueue.Dequeue();
                        _frequencyPeaks = _currentEqualizerFrame.Buffer;
                        _equalizerFramePosition = _currentEqualizerFrame.BufferPosition;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        private void MixBufferBlock(int blockIndex)
        {
            // Block size in samples; with 7056 bytes it is 441 samples, which is 882 bytes and 10
            // ms at 44.1 kHz.
            int sampleCount = _audioTrackBufferSize / 16;
            int blockStart = blockIndex * sampleCount;
            int blockEnd = blockStart + sampleCount;

            // Works in three passes: choose each active step's source array, unblock caches that
            // were cleared, and then sum every source sample by sample.
            if (_activeStreamSteps.Count > 0)
            {
                List<StepSamplesFloat> cachedSamples = new List<StepSamplesFloat>();
                List<StepSamplesShort> rawAudioSamples = new List<StepSamplesShort>();

                for (int i = 0; i < _activeStreamSteps.Count; i++)
                {
                    _activeStep = _activeStreamSteps[i];

                    // Steps with no sample or on a muted channel add nothing. In solo mode, only
                    // steps on solo channels are mixed.
                    if (_activeStep.Step.Sample != null
                        && !_activeStep.Channel.Mute)
                    {
                        // if we are not in solo mode, perform the next step as normal,
                        // if we are in solo mode and the channel is set to solo as well - perform the step
                        if (!_activeStep.Channel.Parent.SoloMode ||
                            (_activeStep.Channel.Parent.SoloMode && _activeStep.Channel.Solo))
                        {
                            // In Auto mode the step's own volume is ignored, and only the channel
                            // volume applies.
                            if (_mixingOptions.VolumeAdjustmentMode == VolumeAdjustmentMode.Auto)
                            {
                                _activeStep.Volume = _activeStep.Channel.Volume;
                            }
                            else
                            {
                                _activeStep.Volume = _activeStep.Channel.Volume * _activeStep.Step.Volume;
                            }

                            // Maps short samples to roughly ±1 at full volume, so at volume 0.5 a
                            // sample of 16384 adds 0.25 to the sum.
                            _activeStep.FloatScale = _activeStep.Volume * (1.0f / 32768.0f);

                            // synthesizer-only
                            if (_activeStep.Channel.Synthesizer.CacheInvalidated)
                            {
                                // Cache clearing happens at most once per invalidation. BlockCache
                                // stays set until the unblock pass after every step has been
                                // collected.
                                ClearSynthesizerCache(_activeStep.Channel);
                                _activeStep.Channel.Synthesizer.BlockCache = true;
                            }
                            
                            // The lowpass filter belongs to the channel, so each step's saved
                            // state is loaded here and saved back after its source is chosen. This
                            // way, steps that share a channel each keep their own state between
                            // blocks.
                            _activeStep.Channel.FilterChain.LowpassFilter.SetState(
                                _activeStep.FilterState.LowpassValue0,
                                _activeStep.FilterState.LowpassValue1,
                                _activeStep.FilterState.LowpassValue2,
                                _activeStep.FilterState.LowpassValue3,
                                _activeStep.FilterState.LowpassBuffer0,
                                _activeStep.FilterState.LowpassBuffer1,
                                _activeStep.FilterState.LowpassBuffer2,
                                _activeStep.FilterState.LowpassBuffer3,
                                _activeStep.FilterState.LowpassBuffer4);

                            if (_activeStep.Channel.SoundMode == SoundMode.Sample)
                            {
                                // A modified step uses its loaded variant only when
                                // AddSampleBlock's preload has already put it in
                                // ModifiedSoundSamples; otherwise it plays the base sample.
                                if (_activeStep.Step.Modified == true
                                    && ModifiedSoundSamples.Samples.ContainsKey(_activeStep.Step.SampleKey) == true)
                                {
                                    rawAudioSamples.Add(
                                    new StepSamplesShort()
                                    {
                                        ActiveStep = _activeStep,
                                        Samples = ModifiedSoundSamples.Samples[_activeStep.Step.SampleKey].AudioData
                                    });
                                }
                                else
                                {
                                    rawAudioSamples.Add(
                                    new StepSamplesShort()
                                    {
                                        ActiveStep = _activeStep,
                                        Samples = _activeStreamSteps[i].Step.Sample.BaseAudioData
                                    });
                                }

                                rawAudioSamples[rawAudioSamples.Count - 1].BlockEnd
                                    = _activeStreamSteps[i].Step.Sample.BaseAudioData.Length;
                            }
                            else
                            {

                                // Synth steps read precomputed float audio. Here the LFO and the
                                // active oscillators are started at the step's current position,
                                // and the step's shift is copied into the oscillators.
                                int workingSampleIndex = _activeStep.SamplePosition;

                                // dynamic version

                                if (_activeStep.Channel.Synthesizer.Lfo1.Active == true)
                                {
                                    _activeStep.Channel.Synthesizer.Lfo1.InitializeIncrementalBlock(workingSampleIndex);
                                }

                                if (_activeStep.Channel.Synthesizer.Oscillator1.Active == true)
                                {
                                    // at any point, if the step modulation shift is changed, make sure the
                                    // envelope changes

                                    if (_activeStep.Channel.Synthesizer.Oscillator1.Shift != _activeStep.Step.Shift)
                                    {
                                        _activeStep.Channel.Synthesizer.Oscillator1.Shift = _activeStep.Step.Shift;
                                    }
                                    _activeStep.Channel.Synthesizer.Oscillator1.InitializeIncrementalBlock(workingSampleIndex);
                                }

                                if (_activeStep.Channel.Synthesizer.Oscillator2.Active == true)
                                {
                                    // at any point, if the step modulation shift is changed, make sure the
                                    // envelope changes

                                    if (_activeStep.Channel.Synthesizer.Oscillator2.Shift != _activeStep.Step.Shift)
                                    {
                                        _activeStep.Channel.Synthesizer.Oscillator2.Shift = _activeStep.Step.Shift;
                                    }
                                    _activeStep.Channel.Synthesizer.Oscillator2.InitializeIncrementalBlock(workingSampleIndex);
                                }

                                if (_activeStep.Channel.Synthesizer.Oscillator3.Active == true)
                                {
                                    // at any point, if the step modulation shift is changed, make sure the
                                    // envelope changes
                                    if (_activeStep.Channel.Synthesizer.Oscillator3.Shift != _activeStep.Step.Shift)
                                    {
                                        _activeStep.Channel.Synthesizer.Oscillator3.Shift = _activeStep.Step.Shift;
                                    }
                                    _activeStep.Channel.Synthesizer.Oscillator3.InitializeIncrementalBlock(workingSampleIndex);
                                }
                                
                                // Shift 0 reads the main audio cache, and any other shift reads
                                // the shifted cache for that value. A missing block is read only
                                // when the cache is incomplete or invalidated.
                                if (_activeStep.Step.Shift == 0)
                                {
                                    if (_activeStep.Channel.Synthesizer.AudioCache.Complete == false
                                        || _activeStep.Channel.Synthesizer.CacheInvalidated)
                                    {
                                        // read chunk from cache in background
                                        _bufferStart = _activeStep.SamplePosition;

                                        if (_bufferStart < _activeStep.Channel.Synthesizer.AudioCache.CacheLength)
                                        {
                                            // The requested range is inclusive, so start 0 with a
                                            // 441-sample block asks for samples 0 to 440.
                                            _bufferEnd = _bufferStart + sampleCount - 1;

                                            if (!_activeStep.Channel.Synthesizer.AudioCache.Contains(_bufferStart, _bufferEnd)
                                                || _activeStep.Channel.Synthesizer.CacheInvalidated)
                                            {
                                                _activeStep.Channel.Synthesizer.AudioCache.ReadBlock(_bufferStart, _bufferEnd, _activeStep.Channel);
                                            }
                                        }
                                    }

                                    cachedSamples.Add(new StepSamplesFloat()
                                        {
                                            ActiveStep = _activeStep,
                                            Samples = _activeStep.Channel.Synthesizer.AudioCache.AudioData
                                        }
                                    );
                                }
                                else
                                {
                                    // regenerate audio data based on current negative
                                    // index, in increments of _s

                                    _activeStep.Channel.Synthesizer.AddShiftedAudioData(_activeStep.Step.Shift);

                                    // The shifted-cache read happens only if an entry exists for
                                    // this shift.
                                    if (_activeStep.Channel.Synthesizer.ShiftedAudioCache.ContainsKey(_activeStep.Step.Shift) == true)
                                    {
                                        if (_activeStep.Channel.Synthesizer.ShiftedAudioCache[_activeStep.Step.Shift].Complete == false
                                            || _activeStep.Channel.Synthesizer.CacheInvalidated)
                                        {
                                            // read chunk from cache in background
                                            _bufferStart = _activeStep.SamplePosition;

                                            if (_bufferStart < _activeStep.Channel.Synthesizer.ShiftedAudioCache[_activeStep.Step.Shift].CacheLength)
                                            {
                                                _bufferEnd = _bufferStart + _audioCacheSize - 1;

                                                if (!_activeStep.Channel.Synthesizer.ShiftedAudioCache[_activeStep.Step.Shift].Contains(_bufferStart, _bufferEnd)
                                                    || _activeStep.Channel.Synthesizer.CacheInvalidated)
                                                {
                                                    _activeStep.Channel.Synthesizer.ShiftedAudioCache[_activeStep.Step.Shift].ReadBlock(_bufferStart, _bufferEnd, _activeStep.Channel);
                                                }
                                            }
                                        }
                                    }
                                    _activeStep.Channel.Synthesizer.AddShiftedAudioData(_activeStep.Step.Shift);

                                    cachedSamples.Add(new StepSamplesFloat()
                                    {
                                        ActiveStep = _activeStep,
                                        Samples = _activeStep.Channel.Synthesizer.ShiftedAudioCache[_activeStep.Step.Shift].AudioData
                                    }
                                        );
                                }

                                // The mix loop reads a synth source only below this limit.
                                cachedSamples[cachedSamples.Count - 1].BlockEnd
                                    = _activeStep.Channel.Synthesizer.AudioCache.CacheLength;
                            }

                            // backup filter chain state
                            _activeStep.FilterState.LowpassValue0 = _activeStep.Channel.FilterChain.LowpassFilter.Value0;
                            _activeStep.FilterState.LowpassValue1 = _activeStep.Channel.FilterChain.LowpassFilter.Value1;
                            _activeStep.FilterState.LowpassValue2 = _activeStep.Channel.FilterChain.LowpassFilter.Value2;
                            _activeStep.FilterState.LowpassValue3 = _activeStep.Channel.FilterChain.LowpassFilter.Value3;
                            _activeStep.FilterState.LowpassBuffer0 = _activeStep.Channel.FilterChain.LowpassFilter.Buffer0;
                            _activeStep.FilterState.LowpassBuffer1 = _activeStep.Channel.FilterChain.LowpassFilter.Buffer1;
                            _activeStep.FilterState.LowpassBuffer2 = _activeStep.Channel.FilterChain.LowpassFilter.Buffer2;
                            _activeStep.FilterState.LowpassBuffer3 = _activeStep.Channel.FilterChain.LowpassFilter.Buffer3;
                            _activeStep.FilterState.LowpassBuffer4 = _activeStep.Channel.FilterChain.LowpassFilter.Buffer4;
                        }
                    }
                }

                // Every active step's channel whose cache was cleared above is unblocked.
                foreach (SequenceStreamStep activeStep in _activeStreamSteps)
                {
                    _activeStep = activeStep;

                    if (_activeStep.Channel.Synthesizer.BlockCache == true)
                    {
                        _activeStep.Channel.Synthesizer.AudioCache.BlockCache(false);

                        for (int i = -12; i <= 12; i++)
                        {
                            if (_activeStep.Channel.Synthesizer.ShiftedAudioCache.ContainsKey(i) == true)
                            {
                                _activeStep.Channel.Synthesizer.ShiftedAudioCache[i].BlockCache(false);
                            }
                        }

                        _activeStep.Channel.Synthesizer.BlockCache = false;
                    }
                }

                // Sums one output sample at a time. Every source's SamplePosition moves on by one
                // per sample, even past the end of its data, so each step stays in line with the
                // timeline.
                for (int i = blockStart; i < blockEnd; i++)
                {
                    _sampleValue = 0;

                    // raw audio
                    for (int n = 0; n < rawAudioSamples.Count; n++)
                    {
                        _activeStep = rawAudioSamples[n].ActiveStep;

                        if (rawAudioSamples[n].Samples.Length > _activeStep.SamplePosition)
                        {
                            _sampleValue += rawAudioSamples[n].Samples[_activeStep.SamplePosition] * _activeStep.FloatScale;
                        }

                        // Raw sources are bounded by their own array length rather than by
                        // BlockEnd.
                        _activeStep.SamplePosition += 1;
                    }

                    // synthesized audio
                    for (int n = 0; n < cachedSamples.Count; n++)
                    {
                        _activeStep = cachedSamples[n].ActiveStep;

                        // only process as long as we are within the bounds of the synthesizer audio
                        // the loop can sometimes cover different sized arrays
                        if (cachedSamples[n].BlockEnd > _activeStep.SamplePosition)
                        {
                            _sampleValue += cachedSamples[n].Samples[_activeStep.SamplePosition] * _activeStep.Volume;
                        }

                        _activeStep.SamplePosition += 1;
                    }

                    if (Mute == false)
                    {
                        // The sum is soft-clipped into the short range, and the same value goes to
                        // the peak analysis buffer.
                        short shortFromFloat = (short)WaveshapeDistortShort(_sampleValue);

                        _sampleBuffer[i] = shortFromFloat;
                        _fftBuffer[i - blockStart] = shortFromFloat;
                    }
                    else
                    {
                        _sampleBuffer[i] = 0;
                    }
                }
            }
            else
            {
                // With no active steps the block and its analysis buffer are silence.
                for (int i = blockStart; i < blockEnd; i++)
                {
                    _sampleBuffer[i] = 0;
                    _fftBuffer[i - blockStart] = 0x00;
                }
            }

            // Advances by the block's bytes (two per sample), before the steps are flushed and
            // queued, so both use the new end-of-block position.
            _audioBufferPosition += sampleCount * 2;

            FlushFinishedSamples();
            
            // Peaks are worked out per block from the samples just mixed.
            _frequencyPeaks = PeakMeter.CalculateFrequenciesMonoDouble(_fftBuffer, _settings.SampleRate);

            // enqueue equalizer buffer for synchronization
            lock (_equalizerQueue)
            {
                // Each frame records the mix position it belongs to, which SyncEqualizerFrame
                // compares against.
                _equalizerQueue.Enqueue(new EqualizerFrame()
                    {
                        BufferPosition = _audioBufferPosition,
                        Buffer = _frequencyPeaks
                    }
                );
            }

            // add sample blocks as the buffer has gone through the queue
            while (_audioBufferPosition >= _nextStepBytes)
            {
                // This is a loop because one block can pass more than one step start when steps
                // are shorter than a block.
                AddSampleBlock();
            }
        }

        /// <summary>
        /// Drops steps whose end lies before the current mix position and moves the rest on by one
        /// block's bytes. Removal is done in a second pass because the list cannot change while
        /// foreach runs over it.
        /// </summary>
        private void FlushFinishedSamples()
        {
            List<SequenceStreamStep> steps = new List<SequenceStreamStep>();
            int blockSize = _audioTrackBufferSize / 8;

            foreach (SequenceStreamStep step in _activeStreamSteps)
            {
                if (step.EndPosition < _audioBufferPosition)
                {
                    steps.Add(step);
                }
                else
                {
                    step.BlockPosition += blockSize;
                }
            }

            foreach (SequenceStreamStep step in steps)
            {
                _activeStreamSteps.Remove(step);
            }
        }

        /// <summary>
        /// Queues, for each channel, the active step at _stepIndex so that it starts at
        /// _nextStepBytes. Then it moves the index and both next-step positions on by one step.
        /// </summary>
        private void AddSampleBlock()
        {
            int nextIndex = LookupNextStepIndex(_stepIndex);
            int secondIndex = LookupNextStepIndex(nextIndex);

            foreach (Channel channel in _sequence.Channels)
            {
                Step step = channel.GetStepAtIndex(_stepIndex);

                if (step != null)
                {
                    if (step.Active == true)
                    {
                        if (channel.SoundMode == SoundMode.Sample)
                        {
                            // The sample's short count times two gives its length in bytes.
                            SequenceStreamStep streamStep = new SequenceStreamStep(step, _nextStepBytes, step.Sample.BaseAudioData.Length * 2, channel);
                            _activeStreamSteps.Add(streamStep);
                        }
                        else if (channel.SoundMode == SoundMode.Synth)
                        {
                            // A synth step lasts as long as the envelope, in bytes, rather than
                            // one step.
                            int maxSize = (int)(channel.Synthesizer.Envelope.Duration * _settings.BytesPerMillisecond);
                            SequenceStreamStep streamStep = new SequenceStreamStep(step, _nextStepBytes, maxSize, channel);
                            _activeStreamSteps.Add(streamStep);
                        }
                    }

                    Step preLoadStep = channel.GetStepAtIndex(secondIndex);

                    // preload next sample - based on next step as popping / distortion
                    // is sometimes produced
                    if (preLoadStep != null && preLoadStep.Active == true)
                    {
                        // Loads the modified variant two steps ahead, so it is already in
                        // ModifiedSoundSamples when that step is mixed.
                        if (preLoadStep.Modified == true)
                        {
                            if (ModifiedSoundSamples.Samples.ContainsKey(preLoadStep.SampleKey) == false)
                            {
                                ModifiedSoundSamples.LoadSampleSemitone(preLoadStep.SampleKey, preLoadStep.Sample.Name, preLoadStep.Shift);
                            }
                        }
                    }
                }
            }

            // The index is moved on before the positions are, so GetNextStepIndex still sees the
            // start time of the step just queued.
            GetNextStepIndex();

            _nextStepMilliseconds += _stepSizeMilliseconds;
            _nextStepBytes += _stepSizeBytes;
        }

        /// <summary>
        /// Moves _stepIndex on, wrapping at TotalSteps or at the lock loop's end. It also updates
        /// the sequence start times used for timing.
        /// </summary>
        private void GetNextStepIndex()
        {
            bool lockActive = false;

            if (this.Sequence.LockLoop != null)
            {
                lockActive = this.Sequence.LockLoop.Active;
            }

            // With an active lock loop: indexes below its end count up; indexes past its end run
            // on to the sequence end and wrap to 0; the end index itself jumps back to the loop
            // start.
            if (lockActive == true)
            {
                if (_stepIndex < this.Sequence.LockLoop.EndStepIndex)
                {
                    _stepIndex += 1;
                }
                else if (_stepIndex > this.Sequence.LockLoop.EndStepIndex)
                {
                    if (_stepIndex < _sequence.TotalSteps - 1)
                    {
                        _stepIndex += 1;
                    }
                    else
                    {
                        _stepIndex = 0;
                        _lastSequenceStartTime = new TimeSpan(_sequenceStartTime.Ticks);
                    }
                }
                else // equal
                {
                    // Marks the jump so that the start time can be moved on once playback is two
                    // steps into the loop again.
                    _stepIndex = this.Sequence.LockLoop.StartStepIndex;
                    _lastSequenceStartTime = new TimeSpan(_sequenceStartTime.Ticks);
                    _lockShiftBack = true;
                }
            }
            else
            {
                if (_stepIndex < _sequence.TotalSteps - 1)
                {
                    _stepIndex += 1;
                }
                else
                {
                    _stepIndex = 0;
                    _lastSequenceStartTime = new TimeSpan(_sequenceStartTime.Ticks);
                }
            }

            if (lockActive == true)
            {
                // When the index becomes 1, the step just queued was step 0, and
                // _nextStepMilliseconds still holds its start, so that becomes the sequence start.
                if (_stepIndex == 1)
                {
                    _sequenceStartTime = new TimeSpan(_nextStepMilliseconds * TimeSpan.TicksPerMillisecond);
                    _lockShiftBack = false;
                }
                else if (_stepIndex == this.Sequence.LockLoop.StartStepIndex + 2
                    && _lockShiftBack == true)
                {
                    _lockShiftBack = false;

                    // Moves the start on by the loop length: loop 4 to 7 at 125 ms per step adds 4
                    // × 125 = 500 ms.
                    _sequenceStartTime = _sequenceStartTime.Add(new TimeSpan(
                        _stepSizeMilliseconds * (this.Sequence.LockLoop.EndStepIndex + 1 - this.Sequence.LockLoop.StartStepIndex) * TimeSpan.TicksPerMillisecond));
                }
            }
            else
            {
                if (_stepIndex == 1)
                {
                    _sequenceStartTime = new TimeSpan(_nextStepMilliseconds * TimeSpan.TicksPerMillisecond);
                }
            }
        }

        /// <summary>
        /// Gives the index that would follow, using the same rules as GetNextStepIndex but with no
        /// side effects; the two must change together.
        /// </summary>
        private int LookupNextStepIndex(int stepIndex)
        {
            int toReturn = stepIndex;

            bool lockActive = false;

            if (this.Sequence.LockLoop != null)
            {
                lockActive = this.Sequence.LockLoop.Active;
            }

            if (lockActive == true)
            {
                if (toReturn < this.Sequence.LockLoop.EndStepIndex)
                {
                    toReturn += 1;
                }
                else if (toReturn > this.Sequence.LockLoop.EndStepIndex)
                {
                    if (toReturn < _sequence.TotalSteps - 1)
                    {
                        toReturn += 1;
                    }
                    else
                    {
                        toReturn = 0;
                    }
                }
                else // equal
                {
                    toReturn = this.Sequence.LockLoop.StartStepIndex;
                }
            }
            else
            {
                if (toReturn < _sequence.TotalSteps - 1)
                {
                    toReturn += 1;
                }
                else
                {
                    toReturn = 0;
                }
            }

            return toReturn;
        }

        #endregion

        #region Buffer Math

        /// <summary>
        /// Fills the wave format from the stream settings: block align 1 × 2 = 2 bytes, and 88200
        /// bytes per second.
        /// </summary>
        private void InitializeWaveFormat()
        {
            _waveFormat = new MediaParsers.WaveFormatExtensible();
            _waveFormat.BitsPerSample = _settings.BitDepth;
            _waveFormat.Channels = _settings.ChannelCount;
            _waveFormat.BlockAlign = (short)(_settings.ChannelCount * (_settings.BitDepth / 8));
            // Format tag 1 is plain PCM.
            _waveFormat.FormatTag = 1;
            _waveFormat.SamplesPerSec = _settings.SampleRate;
            _waveFormat.AverageBytesPerSecond = _settings.ByteRate;
        }

        /// <summary>
        /// Rounds a up to a multiple of b, which must be positive: (882, 2) gives 882, and (883, 2)
        /// gives 884.
        /// </summary>
        private int AlignUp(int a, int b)
        {
            int c = a + b - 1;
            return c - c % b;
        }

        /// <summary>
        /// Pairs a step with the synth float array it reads from and the position limit for reading
        /// it.
        /// </summary>
        private class StepSamplesFloat
        {
            public int BlockEnd { get; set; }
            public float[] Samples { get; set; }
            public SequenceStreamStep ActiveStep { get; set; }
        }

        /// <summary>
        /// Pairs a step with the raw short sample array it reads from.
        /// </summary>
        private class StepSamplesShort
        {
            public int BlockEnd { get; set; }
            public short[] Samples { get; set; }
            public SequenceStreamStep ActiveStep { get; set; }
        }

        #endregion
    }
}
