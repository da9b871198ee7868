/*
 * Produces a low frequency modulation signal from a wrapped wave table oscillator, scaled by
 * Amount and held at zero for a delay counted in samples. InitializeIncrementalBlock places a
 * block's start relative to the end of the delay and sets the oscillator's starting position to
 * match. GetNextIncrementalValue then advances one sample per call. A negative _sampleIndex means
 * the delay is still running, and once it reaches zero the output fades in over 41 samples.
 */
namespace SequencerAndroid
{
    /// <summary>
    /// Generates a low frequency oscillant.  Used in LFO.
    /// </summary>
    public class LowFrequencyOscillator
    {
        /// <summary>
        /// After the delay, output is scaled by _sampleIndex / 41, reaching full Amount at sample
        /// 41.
        /// </summary>
        private const int FADE_IN_SAMPLES = 41;
        public const int MIN_DELAY = 0;
        public const int MAX_DELAY = 88200; //2 seconds of sample at frequency 44100.
        public const double MIN_AMOUNT = 0.0;
        public const double MAX_AMOUNT = 1.0;
        public const double MIN_RATE = 0.1;
        public const double MAX_RATE = 20.0;

        private bool _delayed;
        private int _delay;
        /// <summary>
        /// Samples since the delay ended; negative while still delayed.
        /// </summary>
        private int _sampleIndex;
        private double _amount;
        private double _fadeStep;
        private double _output;
        private double _rate;
        private LfoTarget _target;
        private WaveTableOscillator _oscillator;

        public bool Active
        {
            get { return _oscillator.Active; }
            set { _oscillator.Active = value; }
        }

        public bool Delayed
        {
            get { return _delayed; }
        }

        public int Delay
        {
            get { return _delay; }
            set { SetDelay(value); }
        }

        public int SampleIndex
        {
            get { return _sampleIndex; }
        }

        public double Amount
        {
            get { return _amount; }
            set { SetAmount(value); }
        }

        public double Output
        {
            get { return _output; }
        }
        
        public double Rate
        {
            get { return _rate; }
            set { SetRate(value); }
        }

        public string Name { get; set; }

        public WaveType WaveType
        {
            get { return _oscillator.WaveType; }
            set { _oscillator.WaveType = value; }
        }

        public LfoTarget Target
        {
            get { return _target; }
            set { _target = value; }
        }

        public WaveTableOscillator Oscillator
        {
            get { return _oscillator; }
        }

        public LowFrequencyOscillator(string name)
        {
            Name = name;
            _delay = MIN_DELAY;
            _target = LfoTarget.Pitch;
            _oscillator = new WaveTableOscillator(name);
            // Amount starts at 0, so every output is zero until Amount is set.
            _fadeStep = 1.0 / FADE_IN_SAMPLES;
        }

        private void SetDelay(int value)
        {
            int previousDelay = _delay;
            _delay = value;
            if (_delay < 0)
            {
                _delay = 0;
            }
            else if (_delay > MAX_DELAY)
            {
                _delay = MAX_DELAY;
            }
            // Moves the current position by the change in the clamped delay, so a longer delay
            // puts playback back into the delayed part.
            _sampleIndex -= previousDelay - _delay;
            // Delayed follows the sign of the adjusted index; the oscillator's position is not
            // touched here.
            _delayed = _sampleIndex < 0;
        }

        private void SetAmount(double value)
        {
            _amount = value;
            if (_amount < MIN_AMOUNT)
            {
                _amount = MIN_AMOUNT;
            }
            else if (_amount > MAX_AMOUNT)
            {
                _amount = MAX_AMOUNT;
            }
        }

        private void SetRate(double value)
        {
            _rate = value;
            if (_rate < MIN_RATE)
            {
                _rate = MIN_RATE;
            }
            else if (_rate > MAX_RATE)
            {
                _rate = MAX_RATE;
            }
            // The clamped rate becomes the wrapped oscillator's Frequency.
            _oscillator.Frequency = _rate;
        }

        /// <summary>
        /// Must run before a block's GetNextIncrementalValue calls. With a delay of 88200 and
        /// startIndex 44100, _sampleIndex becomes −44100, the oscillator starts at its index 0 and
        /// output stays zero for 44100 samples.
        /// </summary>
        public void InitializeIncrementalBlock(int startIndex)
        {
            _sampleIndex = startIndex - _delay;

            if (_sampleIndex >= 0)
            {
                _oscillator.InitializeIncrementalBlock(_sampleIndex);
                _delayed = false;
            }
            else
            {
                _oscillator.InitializeIncrementalBlock(0);
                _delayed = true;
            }
        }

        public double GetNextIncrementalValue()
        {
            // While delayed the oscillator is not advanced, so its first value after the delay
            // comes from its index 0.
            if (_sampleIndex >= 0)
            {
                if (_sampleIndex < FADE_IN_SAMPLES)
                {
                    // At _sampleIndex 20 this is 20 / 41 ≈ 0.49 of Amount times the wave; at index
                    // 0 it is zero.
                    _output = _amount * (_sampleIndex * _fadeStep) * _oscillator.GetNextIncrementalValue();
                }
                else
                {
                    _output = _amount * _oscillator.GetNextIncrementalValue();
                }
                _sampleIndex++;
            }
            else
            {
                _output = 0;
                _sampleIndex++;
            }
            return _output;
        }
    }
}
