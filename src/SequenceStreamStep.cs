/*
 * Tracks where one step's audio sits in the output stream, in bytes, together with its playback
 * volume, scale and filter state. Sample counts and positions are half the byte values, at two
 * bytes per sample.
 */
namespace SequencerAndroid
{
    public class SequenceStreamStep
    {
        private int _blockPosition;
        private int _sampleCount;
        private int _samplePosition;
        private long _startPosition;
        private long _endPosition;
        private Step _step;
        private Channel _channel;

        public bool Started { get; set; }

        public int BlockPosition
        {
            get { return _blockPosition; }
            set { SetBlockPosition(value); }
        }

        public int SamplePosition
        {
            get { return _samplePosition; }
            set { _samplePosition = value; }
        }

        public int SampleCount
        {
            get { return _sampleCount; }
        }

        public long StartPosition
        {
            get { return _startPosition; }
        }

        public long EndPosition
        {
            get { return _endPosition; }
        }

        public float Volume { get; set; }

        public float FloatScale { get; set; }

        public FilterState FilterState { get; set; }

        public Step Step
        {
            get { return _step; }
        }

        public Channel Channel
        {
            get { return _channel; }
        }

        /// <summary>
        /// Posiiton = buffer offset in bytecount
        /// </summary>
        /// <param name="step"></param>
        /// <param name="startPosition"></param>
        public SequenceStreamStep(Step step, long startPosition, int size, Channel channel)
        {
            _blockPosition = 0;
            _step = step;
            _channel = channel;
            // Assigning Shift runs Step.SetShift, which recomputes the step's Pitch and SampleKey
            // from its current Sample.
            _step.Shift = step.Shift;
            _startPosition = startPosition;
            // The end is inclusive: an 8820-byte step starting at 0 ends at byte 8819 and holds
            // 4410 samples.
            _endPosition = _startPosition + size - 1;
            _sampleCount = size / 2;
            this.FilterState = new FilterState();
        }

        public void UpdateStepSize(int size)
        {
            // Only the end moves; SampleCount keeps its value from construction.
            _endPosition = _startPosition + size - 1;
        }

        private void SetBlockPosition(int value)
        {
            _blockPosition = value;
            // Byte 101 maps to sample 50; setting SamplePosition directly leaves BlockPosition
            // unchanged.
            _samplePosition = _blockPosition / 2;
        }
    }
}
