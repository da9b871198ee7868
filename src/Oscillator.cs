using System;

namespace SequencerAndroid
{
    /// <remarks>
    /// //// Sauce http://www.musicdsp.org/archive.php?classid=1#124
    /// Quote (musicdsp dude): I found this on an optimization mailing list I frequent. 
    /// It was referenced as "sinf/cosf without lookup tables", but the true name may 
    /// be totally different.
    /// The idea with using this, is that each time you calculate a value, you also 
    /// calculate the next value, which will be exactly 1 sample later. See this idea 
    /// for what it's worth - I just put it here, as I thought it was clever (and cheap).
    /// </remarks>
    public class Oscillator
    {
        const double TWO_PI = Math.PI * 2;

        private bool _active;
        private int _shift;
        private double _alphaCoefficient;
        private double _betaCoefficient;
        private double _angle;
        private double _detune;
        private double _frequency;
        private double _nextCosine;
        private double _nextSine;
        private double _incrementalCosine;
        private double _incrementalSawtooth;
        private double _incrementalSine;
        private double _incrementalTriangular;
        private double _sampleRate;
        private double _sawtoothStep;        
        private double _stepsPerCycle;
        private double _thetaIncrement;
        private double _tunedFrequency;
        private string _name;
        private WaveType _waveType;

        public bool Active
        {
            get { return _active; }
            set { _active = value; }
        }

        public int Shift
        {
            get { return _shift; }
            set { SetShift(value); }
        }

        /// <summary>
        /// The detuning amount applied to the frequency representing +1/- 100 cents (which is semitone).
        /// </summary>
        public double Detune
        {
            get { return _detune; }
            set { SetDetune(value); }
        }

        /// <summary>
        /// The base frequency for this oscillator.
        /// </summary>
        public double Frequency
        {
            get { return _frequency; }
            set { SetFrequency(value); }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public WaveType WaveType
        {
            get { return _waveType; }
            set { SetWaveType(value); }
        }

        /// <summary>
        /// Constructs an oscillator without settings, ie., Frequency = 130.81 and WaveType = Sine.
        /// </summary>
        public Oscillator(string name)
        {
            _active = false;
            _name = name;
            _frequency = 130.81;
            _sampleRate = 44100.0;
            CalculateTunedFrequency();
            _waveType = WaveType.Sine;
        }

        private void SetDetune(double value)
        {
            _detune = value;
            CalculateTunedFrequency();
        }

        private void SetFrequency(double value)
        {
            _frequency = value;
            CalculateTunedFrequency();
        }

        private void SetShift(int value)
        {
            _shift = value;
            CalculateTunedFrequency();
        }

        private void CalculateTunedFrequency()
        {
            if (_detune == 0)
            {
                _tunedFrequency = _frequency;
            }
            else
            {
                // Detune is in cents: 100 cents gives a factor of 2^(1/12), about 1.0595.
                _tunedFrequency = _frequency * Math.Pow(2.0, (_detune / 1200.0));
            }

            if (_shift != 0)
            {
                // Shift is in semitones: +12 doubles the frequency.
                _tunedFrequency *= (Math.Pow(2.0, _shift / 12.0));
            }
            // Radians per second; multiplied by a time in seconds to get the phase.
            _angle = TWO_PI * _tunedFrequency;
        }

        private void SetWaveType(WaveType value)
        {
            _waveType = value;
        }

        /// <summary>
        /// Initialize this oscillator for incremental value generation.
        /// </summary>
        /// <param name="startIndex"></param>
        public void InitializeIncrementalBlock(int startIndex)
        {
            // See top for credit.
            // Quote: The number of steps are dependent on the frequency, and the number of samples in the discrete 
            // domain we're storing it - or 2 sample rate divided by frequency.
            _stepsPerCycle = _sampleRate / _tunedFrequency;
            _thetaIncrement = TWO_PI / _stepsPerCycle;
            // The sawtooth climbs 2.0 in one cycle, from -1 to 1.
            _sawtoothStep = 2.0 / _stepsPerCycle;

            if (startIndex < 1)
            {
                _incrementalCosine = Math.Cos(_angle * 0);
                _incrementalSine = Math.Sin(_angle * 0);
                _incrementalSawtooth = -1.0;
                _incrementalTriangular = -1.0;
            }
            else
            {
                // Generate the sines and cosines for the new starting block.
                double time = startIndex / _sampleRate;
                _incrementalCosine = Math.Cos(_angle * time);
                _incrementalSine = Math.Sin(_angle * time);

                // Half a cycle later than Sawtooth, which crosses zero at time 0, so a later
                // block goes on from the -1 that a block at index 0 starts with.
                _incrementalSawtooth = Sawtooth(time + 0.5 / _tunedFrequency);
                // The triangle is derived from the sawtooth, so the two share one phase.
                _incrementalTriangular = Triangular(time);
            }

            // Rotation coefficients: alpha is 1 - cos(theta) and beta is sin(theta), so each call
            // rotates the cosine and sine pair by one sample.
            _betaCoefficient = Math.Sin(_thetaIncrement);
            _alphaCoefficient = Math.Sin(_thetaIncrement / 2.0);
            _alphaCoefficient = 2.0 * _alphaCoefficient * _alphaCoefficient;
            
        }

        /// <summary>
        /// Calculates the next sine value.
        /// </summary>
        /// <returns></returns>
        public double GetNextSine()
        {
            _nextCosine = _alphaCoefficient * _incrementalCosine + _betaCoefficient * _incrementalSine;
            _nextSine = _alphaCoefficient * _incrementalSine - _betaCoefficient * _incrementalCosine;
            _incrementalCosine -= _nextCosine;
            _incrementalSine -= _nextSine;
            // Rounding errors build up over long runs; reinitializing a block restarts from exact
            // values.
            return _incrementalSine;
        }

        /// <summary>
        /// Calculates the next incremental wave.  Samples must be read sequentuially (like a stream reader).
        /// </summary>
        /// <returns></returns>
        public double GetNextIncrementalValue()
        {
            double output;
            switch (_waveType)
            {
                case WaveType.None:
                    output = 0.0;
                    break;
                case WaveType.Sine:
                    // Sine, square and triangle each advance shared state, so only one wave type
                    // may be read per sample.
                    output = GetNextSine();
                    break;
                case WaveType.Sawtooth:
                    output = GetNextSawtooth();
                    break;
                case WaveType.Square:
                    output = GetNextSquare();
                    break;
                case WaveType.Triangular:
                    output = GetNextTriangular();
                    break;
                default:
                    output = 0.0;
                    break;
            }
            return output;
        }

        private double GetNextSawtooth()
        {
            _incrementalSawtooth += _sawtoothStep;
            if (_incrementalSawtooth > 1.0)
            {
                // Wraps from above 1 back toward -1.
                _incrementalSawtooth += -2.0;
            }
            return _incrementalSawtooth;
        }

        public double GetNextTriangular()
        {
            // Folds the sawtooth into a triangle between -1 and 1.
            return Math.Abs(GetNextSawtooth()) * 2.0 - 1.0;
        }

        private double GetNextSquare()
        {
            return GetNextSine() >= 0 ? 1.0 : -1.0;
        }

        public double GetNextValue(double time)
        {
            double output;
            switch (_waveType)
            {
                case WaveType.None:
                    output = 0.0;
                    break;
                case WaveType.Sine:
                    output = Sine(time);
                    break;
                case WaveType.Sawtooth:
                    output = Sawtooth(time);
                    break;
                case WaveType.Square:
                    output = Square(time);
                    break;
                case WaveType.Triangular:
                    output = Triangular(time);
                    break;
                default:
                    output = 0.0;
                    break;
            }
            return output;
        }

        public double Sine(double time)
        {
            return Math.Sin(_angle * time);
        }

        public double Square(double time)
        {
            return Sine(time) >= 0 ? 1.0 : -1.0; 
        }

        public double Sawtooth(double time)
        {
            // Gives -1..1 with the zero crossing at the start of each cycle.
            return 2f * (time * _tunedFrequency - Math.Floor(time * _tunedFrequency + 0.5));
        }

        public double Triangular(double time)
        {
            return Math.Abs(Sawtooth(time)) * 2.0 - 1.0; 
        }
    }
}
