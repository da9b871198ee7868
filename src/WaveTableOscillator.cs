/*
 * Builds a static set of single-cycle lookup tables, one per wave type, and plays them back one
 * sample at a time with linear interpolation, two optional extra detuned unison voices and
 * optional frequency modulation from a LowFrequencyOscillator. The static Initialize has to run
 * first. It fixes the 44100 sample rate that tuning depends on and fills the tables, many by
 * sampling Oscillator instances and the rest by formula. It then closes each table with a copy of
 * its first entry and stores a running-sum table used to integrate a modulator's shape. An
 * instance binds a table through the WaveType setter, and Frequency, Detune and Shift recompute
 * three per-voice phase increments. Playback calls InitializeIncrementalBlock with an absolute
 * sample index to place each phase, then GetNextIncrementalValue once per sample.
 */
using System;
using System.Collections.Generic;

namespace SequencerAndroid
{
    /// <summary>
    /// Each instance keeps its own phase, tuning and modulation state, while the tables it reads
    /// are static and shared by every instance; _activeTable holds a reference to one of them.
    /// </summary>
    public class WaveTableOscillator
    {
        // INSTANCE FIELDS

        private const double TWO_PI = 2.0 * Math.PI;
        /// <summary>
        /// Number of steps in one cycle of every table; the arrays themselves hold one more entry
        /// for wrap-around interpolation.
        /// </summary>
        private const int WAVE_TABLE_SIZE = 4096;
        
        bool _active;
        /// <summary>
        /// When set, FrequencyModulationOscillator must be non-null before
        /// InitializeIncrementalBlock or GetNextIncrementalValue runs, since both dereference it.
        /// </summary>
        bool _frequencyModulation;
        /// <summary>
        /// When set, GetNextIncrementalValue adds the two detuned voices. Their frequencies are
        /// computed whether or not this is set, so toggling it needs no retuning.
        /// </summary>
        bool _unison;

        int _modulationWaveTableIndex;
        int _lookupIndex;
        int _shift;
        int _waveTableEndIndex;
        /// <summary>
        /// Integer added to every table position before the modulo, so that the (int) cast
        /// truncates a positive number. The 256 whole tables keep positions positive for
        /// phase-plus-offset values down to about -257 cycles. The extra WAVE_TABLE_SIZE - 1 shifts
        /// the resulting index one entry back modulo the table size.
        /// </summary>
        int _waveTableIndexPadding;

        /// <summary>
        /// Cycles advanced per output sample, the reciprocal of _samplesPerCycle; the two unison
        /// fields below hold the same for the detuned voices.
        /// </summary>
        double _basePhaseIncrement;
        double _basePhaseIncrementUnison1;
        double _basePhaseIncrementUnison2;
        double _cycles;
        double _cyclesUnison1;
        double _cyclesUnison2;
        double _detune;
        double _frequency;
        double _lookupValue;
        double _modulatedPhaseIncrement;
        double _modulatedPhaseIncrementUnison1;
        double _modulatedPhaseIncrementUnison2;
        /// <summary>
        /// Set only by CalculateModulationOffset and kept as fields; see that method for how each
        /// of these modulation values is derived.
        /// </summary>
        double _modulationEndIndex;
        /// <summary>
        /// Phase deviation in cycles, added to the accumulator only at lookup time. It is seeded by
        /// CalculateModulationOffset and then accumulated sample by sample in
        /// GetNextIncrementalValue.
        /// </summary>
        double _modulationOffset;
        double _modulationOffsetUnison1;
        double _modulationOffsetUnison2;
        double _modulationPhase;
        double _modulationPhaseStartIndex;
        double _modulationScaledArea;
        /// <summary>
        /// Last sample produced; with unison on it is the sum of three voices divided by 1.5.
        /// </summary>
        double _output;
        /// <summary>
        /// Phase in cycles. Only InitializeIncrementalBlock reduces it to its fractional part;
        /// GetNextIncrementalValue keeps adding to it, and the modulo on the table position handles
        /// values above one.
        /// </summary>
        double _phaseAccumulator;
        double _phaseAccumulatorUnison1;
        double _phaseAccumulatorUnison2;
        double _samplesPerCycle;
        double _samplesPerCycleUnison1;
        double _samplesPerCycleUnison2;
        double _tunedFrequency;
        double _tunedFrequencyUnison1;
        double _tunedFrequencyUnison2;
        /// <summary>
        /// Double copy of WAVE_TABLE_SIZE used to turn a phase in cycles into a table position.
        /// </summary>
        double _waveTableSize;

        string _name;

        /// <summary>
        /// Set once Initialize has run, so later calls leave the existing tables, areas and sample
        /// rate untouched.
        /// </summary>
        static bool _initialized;
        /// <summary>
        /// WAVE_TABLE_SIZE + 1. The extra final entry duplicates entry 0, so interpolation from the
        /// last index can read index + 1 without wrapping.
        /// </summary>
        static int _paddedWaveTableSize;
        /// <summary>
        /// Zero until Initialize runs. CalculateTunedFrequency divides it by the tuned frequency,
        /// so an instance built before Initialize gets zero samples per cycle and an infinite phase
        /// increment.
        /// </summary>
        static double _sampleRate;
        
        /// <summary>
        /// Frequency at which one generator cycle spans exactly one table length; multiples of it
        /// put that many cycles in a table.
        /// </summary>
        static double _tableGeneratorFrequency;

        Random _random;

        /// <summary>
        /// Per wave type, the running sum of the table entries (see CalculateArea), used to
        /// integrate a modulator's waveform over part of a cycle.
        /// </summary>
        static Dictionary<WaveType, double[]> _waveTableAreas;
        /// <summary>
        /// Per wave type, one array of _paddedWaveTableSize entries: the shape over WAVE_TABLE_SIZE
        /// steps plus the wrap entry.
        /// </summary>
        static Dictionary<WaveType, double[]> _waveTables;

        WaveType _waveType;
        /// <summary>
        /// Source of frequency modulation. Its SampleIndex, Delayed, Output, Amount, WaveType and
        /// Oscillator.SamplesPerCycle are read here, but nothing in this class advances it.
        /// </summary>
        LowFrequencyOscillator _frequencyModulationOscillator;

        /// <summary>
        /// Null until the WaveType setter runs, even though the constructor sets _waveType to Sine;
        /// GetNextIncrementalValue indexes it directly.
        /// </summary>
        double[] _activeTable;

        // PROPERTIES

        public bool Active
        {
            get { return _active; }
            set { _active = value; }
        }

        public bool FrequencyModulation
        {
            get { return _frequencyModulation; }
            set { _frequencyModulation = value; }
        }

        public bool Unison
        {
            get { return _unison; }
            set { _unison = value; }
        }

        /// <summary>
        /// Transposition in semitones, applied to all three voices; the setter recomputes tuning
        /// only when the value changes.
        /// </summary>
        public int Shift
        {
            get { return _shift; }
            set { SetShift( value ); }
        }

        /// <summary>
        /// Detune in cents, 1200 per octave. It also selects the unison spread in GetNewDetunes.
        /// </summary>
        public double Detune
        {
            get { return _detune; }
            set { SetDetune( value ); }
        }

        /// <summary>
        /// Base frequency in Hz before detune and shift are applied.
        /// </summary>
        public double Frequency
        {
            get { return _frequency; }
            set { SetFrequency( value ); }
        }

        public double Output
        {
            get { return _output; }
        }

        /// <summary>
        /// Samples per cycle of the main voice at the tuned frequency, that is, after detune and
        /// shift.
        /// </summary>
        public double SamplesPerCycle { get { return _samplesPerCycle; } }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public WaveType WaveType
        {
            get { return _waveType; }
            // Assigning even the current value reloads _activeTable, which is how the default Sine
            // table gets bound after construction.
            set { SetWaveType( value ); }
        }

        public LowFrequencyOscillator FrequencyModulationOscillator
        {
            get { return _frequencyModulationOscillator; }
            set { _frequencyModulationOscillator = value; }
        }
        
        /// <summary>
        /// Both dictionaries are static, shared by every instance, and null until Initialize runs.
        /// </summary>
        public static Dictionary<WaveType, double[]> WaveTableAreas { get { return _waveTableAreas; } }
        public static Dictionary<WaveType, double[]> WaveTables { get { return _waveTables; } }

        // CONSTRUCTORS

        public WaveTableOscillator( string name )
        {
            // Initialize must already have run, because CalculateTunedFrequency at the end reads
            // the static sample rate.
            _active = false;
            _unison = false;

            _name = name;

            _frequency = 130.81;
            _waveType = WaveType.Sine;
            _random = new Random();
            _waveTableSize = WAVE_TABLE_SIZE;
            // 4095, used only to build the padding below.
            _waveTableEndIndex = WAVE_TABLE_SIZE - 1;
            // 4096 * 256 + 4095 = 1052671, which is 257 * 4096 - 1.
            _waveTableIndexPadding = WAVE_TABLE_SIZE * 256 + _waveTableEndIndex;

            // Derives increments from the default frequency so the instance has valid tuning
            // before any setter is used.
            CalculateTunedFrequency();
        }

        // METHODS

        private void SetWaveType( WaveType value )
        {
            // The comparison only guards the assignment; the table lookup below runs either way.
            if ( _waveType != value )
            {
                _waveType = value;
            }

            // If the type has no generated table, the previous _activeTable stays bound while
            // _waveType reports the new type. The dictionary must exist, so Initialize has to run
            // first.
            if ( _waveTables.ContainsKey( _waveType ) )
            {
                _activeTable = _waveTables[_waveType];
            }
        }
        
        /// <summary>
        /// Only a changed value triggers retuning; SetShift and SetFrequency follow the same rule.
        /// </summary>
        private void SetDetune( double value )
        {
            if ( _detune != value )
            {
                _detune = value;
                CalculateTunedFrequency();
            }
        }

        private void SetShift( int value )
        {
            if ( _shift != value )
            {
                _shift = value;
                CalculateTunedFrequency();
            }
        }

        /// <summary>
        /// Derives the three voice frequencies from _frequency, _detune and _shift, then their
        /// samples per cycle and increments, and resets each modulated increment to its base value.
        /// Example with 130.81 Hz, detune 0 and shift 0: the unison voices sit at +12 and -12
        /// cents, about 131.72 Hz and 129.91 Hz. The main voice takes 44100 / 130.81 ≈ 337.1
        /// samples per cycle, an increment of about 0.002966 cycles per sample.
        /// </summary>
        private void CalculateTunedFrequency()
        {
            // Always two values in cents, and both already include _detune.
            List<double> detunes = GetNewDetunes( 2 );
            double detune1 = detunes[0];
            double detune2 = detunes[1];

            if ( _detune == 0 )
            {
                _tunedFrequency = _frequency;
                _tunedFrequencyUnison1 = _frequency * Math.Pow( 2, ( detune1 / 1200.0 ) );
                _tunedFrequencyUnison2 = _frequency * Math.Pow( 2, ( detune2 / 1200.0 ) );
            }
            else
            {
                // Cents to a frequency ratio is 2^(cents / 1200). For example, 10 cents gives
                // about 1.00579, so 130.81 Hz becomes about 131.57 Hz.
                _tunedFrequency = _frequency * Math.Pow( 2, ( _detune / 1200.0 ) );
                // The unison detunes already include the main detune.
                _tunedFrequencyUnison1 = _frequency * Math.Pow( 2, detune1 / 1200.0 );
                _tunedFrequencyUnison2 = _frequency * Math.Pow( 2, detune2 / 1200.0 );
            }

            // Shift is in semitones, 2^(shift / 12): a shift of 12 doubles all three frequencies
            // and -12 halves them.
            if ( _shift != 0 )
            {
                _tunedFrequency *= Math.Pow( 2, ( _shift / 12.0 ) );
                _tunedFrequencyUnison1 *= Math.Pow( 2, ( _shift / 12.0 ) );
                _tunedFrequencyUnison2 *= Math.Pow( 2, ( _shift / 12.0 ) );
            }

            // A tuned frequency of 0 gives infinite samples per cycle and a zero increment, so
            // that voice stops advancing.
            _samplesPerCycle = ( _sampleRate / _tunedFrequency );
            _basePhaseIncrement = 1.0 / _samplesPerCycle;
            _modulatedPhaseIncrement = _basePhaseIncrement;

            _samplesPerCycleUnison1 = ( _sampleRate / _tunedFrequencyUnison1 );
            _basePhaseIncrementUnison1 = 1.0 / _samplesPerCycleUnison1;
            _modulatedPhaseIncrementUnison1 = _basePhaseIncrementUnison1;

            _samplesPerCycleUnison2 = ( _sampleRate / _tunedFrequencyUnison2 );
            _basePhaseIncrementUnison2 = 1.0 / _samplesPerCycleUnison2;
            _modulatedPhaseIncrementUnison2 = _basePhaseIncrementUnison2;
        }

        /// <summary>
        /// Chooses the two unison detunes in cents from _detune. Above +3 cents both lie 12 and 24
        /// cents below it. Below -3 both lie 12 and 24 cents above it. In between, including
        /// exactly ±3, they straddle it at +12 and -12. For _detune 10 that gives -2 and -14 cents;
        /// for -10 it gives -2 and +14.
        /// </summary>
        private List<double> GetNewDetunes( int detuneCount )
        {
            List<double> list = new List<double>();

            if ( _detune > 3 )
            {
                list.Add( _detune - 12.0 );
                list.Add( _detune - 24.0 );
            }
            else if ( _detune < -3 )
            {
                list.Add( _detune + 12.0 );
                list.Add( _detune + 24.0 );
            }
            else
            {
                list.Add( _detune + 12.0 );
                list.Add( _detune - 12.0 );
            }

            return list;
        }

        // STATIC METHODS

        public static void Initialize()
        {
            // Must run before any instance is built or given a wave type. Each wave type may be
            // added only once, because Dictionary.Add throws on a duplicate key.
            if ( !_initialized )
            {
                _sampleRate = 44100.0;
                // One spare entry per table for the wrap copy made at the end of this method.
                _paddedWaveTableSize = WAVE_TABLE_SIZE + 1;
                // 44100 / 4096 ≈ 10.77 Hz, whose period at this sample rate is exactly 4096
                // samples. A generator at this frequency puts one cycle across the table, at twice
                // it two cycles, and at 1/1.5 of it two thirds of a cycle.
                _tableGeneratorFrequency = _sampleRate / WAVE_TABLE_SIZE;
                _waveTableAreas = new Dictionary<WaveType, double[]>();
                _waveTables = new Dictionary<WaveType, double[]>();

                InitializeSawtooth();
                InitializeSine();
                InitializeSquare();
                InitializePulse();
                InitializeAlternatingSawSquare();
                InitializeAngular();
                InitializeLog();
                InitializeInverseLog();
                InitializeThirdLog();
                InitializeSampleAndHold();
                
                InitializeSineHarmonics();
                InitializeSineBitcrushed();
                InitializeSinePlusDoubleSine();
                InitializeThreeSine();
                InitializeTwoSineTanh();
                InitializeTwoSineIncreasing();
                InitializeSquareSineSaw();                
                InitializeTriangular();                
                
                InitializeSineHalfDelayed();
                InitializeSineDoubleInvertedCenter();
                InitializeSquareDoubleSloped();
                InitializeSineInvertedCenter();
                InitializeSineDistorted();
                InitializeSineTremoloDecay();
                InitializeSineInvertedDistorted();
                InitializeSawtoothDoubleInvertedIncreasing();
                
                // Runs after every generator, so each table ends with a copy of entry 0 before its
                // area is computed, whichever index range its loop filled.
                foreach ( WaveType key in _waveTables.Keys )
                {
                    // Entry WAVE_TABLE_SIZE mirrors entry 0, so interpolating from index 4095
                    // blends toward the start of the table.
                    _waveTables[key][_waveTables[key].Length - 1] = _waveTables[key][0];
                    _waveTableAreas.Add( key, CalculateArea( _waveTables[key] ) );
                }

                _initialized = true;
            }
        }

        /// <summary>
        /// Sums sines at 1, 3, 5 and 7 times the table frequency with amplitudes 1, 1/3, 1/5 and
        /// 1/7, the odd-harmonic series of a square wave cut off after the seventh harmonic.
        /// </summary>
        private static void InitializeSineHarmonics()
        {
            double[] table = new double[_paddedWaveTableSize];

            Oscillator sineOscillator = new Oscillator( "Sine" );
            sineOscillator.Frequency = _tableGeneratorFrequency;
            sineOscillator.WaveType = WaveType.Sine;
            sineOscillator.InitializeIncrementalBlock( 0 );

            Oscillator thirdOscillator = new Oscillator( "Third" );
            thirdOscillator.Frequency = _tableGeneratorFrequency * 3;
            thirdOscillator.WaveType = WaveType.Sine;
            thirdOscillator.InitializeIncrementalBlock( 0 );
            double thirdScale = 1.0 / 3.0;

            Oscillator fifthOscillator = new Oscillator( "Fifth" );
            fifthOscillator.Frequency = _tableGeneratorFrequency * 5;
            fifthOscillator.WaveType = WaveType.Sine;
            fifthOscillator.InitializeIncrementalBlock( 0 );
            double fifthScale = 0.2;

            Oscillator seventhOscillator = new Oscillator( "Seventh" );
            seventhOscillator.Frequency = _tableGeneratorFrequency * 7;
            seventhOscillator.WaveType = WaveType.Sine;
            seventhOscillator.InitializeIncrementalBlock( 0 );
            double seventhScale = 1.0 / 7.0;

            // All four generators are stepped once per entry, which keeps them in phase with each
            // other.
            for ( int i = 0; i < WAVE_TABLE_SIZE; i++ )
            {
                table[i] = sineOscillator.GetNextIncrementalValue() +
                           thirdScale * thirdOscillator.GetNextIncrementalValue() +
                           fifthScale * fifthOscillator.GetNextIncrementalValue() +
                           seventhScale * seventhOscillator.GetNextIncrementalValue();
            }

            _waveTables.Add( WaveType.SineHarmonics, table );
        }

        /// <summary>
        /// 0.75 times the sum of a sine and a half-amplitude sine at twice the frequency.
        /// </summary>
        private static void InitializeSinePlusDoubleSine()
        {
            double[] table = new double[_paddedWaveTableSize];

            Oscillator sineOscillator = new Oscillator( "Sine" );
            sineOscillator.Frequency = _tableGeneratorFrequency;
            sineOscillator.WaveType = WaveType.Sine;
            sineOscillator.InitializeIncrementalBlock( 0 );
            double sineScale = 0.5;

            Oscillator doubleOscillator = new Oscillator( "Second" );
            doubleOscillator.Frequency = _tableGeneratorFrequency * 2;
            doubleOscillator.WaveType = WaveType.Sine;
            doubleOscillator.InitializeIncrementalBlock( 0 );
            double doubleScale = 0.75;

            // This loop fills indices 1 to WAVE_TABLE_SIZE, so entry 0 stays 0 and the value
            // written at the last index is later replaced by entry 0 in Initialize.
            for ( int i = 1; i <= WAVE_TABLE_SIZE; i++ )
            {
                table[i] = doubleScale * ( sineOscillator.GetNextIncrementalValue() +
                                           sineScale * doubleOscillator.GetNextIncrementalValue() );
            }

            _waveTables.Add( WaveType.SinePlusDoubleSine, table );
        }

        /// <summary>
        /// Multiplies two sines and shapes the product with a tanh envelope that rises across the
        /// table.
        /// </summary>
        private static void InitializeTwoSineTanh()
        {
            double[] table = new double[_paddedWaveTableSize];

            Oscillator firstOscillator = new Oscillator( "Sine" );
            firstOscillator.Frequency = _tableGeneratorFrequency * 0.75;
            firstOscillator.WaveType = WaveType.Sine;
            firstOscillator.InitializeIncrementalBlock( 0 );

            Oscillator secondOscillator = new Oscillator( "Second" );
            secondOscillator.Frequency = _tableGeneratorFrequency * 3;
            secondOscillator.WaveType = WaveType.Sine;
            secondOscillator.InitializeIncrementalBlock( 0 );
            // The step is pi / 2048 per entry, so x runs from 0 up to 4095 * pi / 2048, just under
            // 2 pi. tanh(x) therefore rises from 0 to nearly 1, passing about 0.76 at x = 1, near
            // entry 653.
            double sineScale = Math.PI / ( WAVE_TABLE_SIZE / 2.0 );
            double x = 0;

            for ( int i = 1; i <= WAVE_TABLE_SIZE; i++ )
            {
                // The sines run at 0.75 and 3 times the table frequency; at 0.75 the slower one
                // does not complete a whole cycle within the table.
                table[i] = Math.Tanh( x ) * ( firstOscillator.GetNextIncrementalValue() *
                                              secondOscillator.GetNextIncrementalValue() );
                x += sineScale;
            }

            _waveTables.Add( WaveType.TwoSineTanh, table );
        }

        /// <summary>
        /// Both generators run at three times the table frequency; one is scaled by a ramp and the
        /// other by a fixed 0.3.
        /// </summary>
        private static void InitializeTwoSineIncreasing()
        {
            double[] table = new double[_paddedWaveTableSize];

            Oscillator firstOscillator = new Oscillator( "Sine" );
            firstOscillator.Frequency = _tableGeneratorFrequency * 3;
            firstOscillator.WaveType = WaveType.Sine;
            firstOscillator.InitializeIncrementalBlock( 0 );

            Oscillator secondOscillator = new Oscillator( "Second" );
            secondOscillator.Frequency = _tableGeneratorFrequency * 3;
            secondOscillator.WaveType = WaveType.Sine;
            secondOscillator.InitializeIncrementalBlock( 0 );
            // x ramps from 0 by 1/4096 per entry, so the first generator's share grows from
            // nothing to nearly full strength over the table.
            double increaseScale = 1.0 / WAVE_TABLE_SIZE;
            double x = 0;

            for ( int i = 1; i <= WAVE_TABLE_SIZE; i++ )
            {
                table[i] = ( x * firstOscillator.GetNextIncrementalValue() ) + ( .3 * secondOscillator.GetNextIncrementalValue() );
                x += increaseScale;
            }

            _waveTables.Add( WaveType.TwoSineIncreasing, table );
        }

        /// <summary>
        /// Splits the table into thirds: a square, then a sine, then a sawtooth. All three
        /// generators run at 2/3 of the table frequency, 6144 samples per cycle. Each is stepped on
        /// every entry, so each segment continues from where its generator would be at that
        /// position.
        /// </summary>
        private static void InitializeSquareSineSaw()
        {
            double[] table = new double[_paddedWaveTableSize];
            double frequencyScale = 2.0 / 3.0;

            Oscillator sineOscillator = new Oscillator( "Sine" );
            sineOscillator.Frequency = _tableGeneratorFrequency * frequencyScale;
            sineOscillator.WaveType = WaveType.Sine;
            sineOscillator.InitializeIncrementalBlock( 0 );

            Oscillator squareOscillator = new Oscillator( "Square" );
            squareOscillator.Frequency = _tableGeneratorFrequency * frequencyScale;
            squareOscillator.WaveType = WaveType.Square;
            squareOscillator.InitializeIncrementalBlock( 0 );

            Oscillator sawOscillator = new Oscillator( "Saw" );
            sawOscillator.Frequency = _tableGeneratorFrequency * frequencyScale;
            sawOscillator.WaveType = WaveType.Sawtooth;
            sawOscillator.InitializeIncrementalBlock( 0 );

            // (int)(4096 / 3.0) = 1365, so the boundaries fall at 1365 and 2730. With the loop
            // starting at 1, the last segment, 2730 to 4096, is the longest.
            int thirdSectionOffset = (int)(WAVE_TABLE_SIZE / 3.0);
            int lastSectionOffset = thirdSectionOffset * 2;

            for ( int i = 1; i <= WAVE_TABLE_SIZE; i++ )
            {
                if ( i < thirdSectionOffset )
                {
                    table[i] = squareOscillator.GetNextIncrementalValue();
                    sineOscillator.GetNextIncrementalValue();
                    sawOscillator.GetNextIncrementalValue();
                }
                else if ( i < lastSectionOffset )
                {
                    table[i] = sineOscillator.GetNextIncrementalValue();
                    squareOscillator.GetNextIncrementalValue();
                    sawOscillator.GetNextIncrementalValue();
                }
                else
                {
                    table[i] = sawOscillator.GetNextIncrementalValue();
                    squareOscillator.GetNextIncrementalValue();
                    sineOscillator.GetNextIncrementalValue();
                }
            }

            _waveTables.Add( WaveType.SquareSineSaw, table );
        }

        /// <summary>
        /// 0.6 times the product of sines at 2 and 3 times the table frequency, plus a sine at 4.5
        /// times; the 4.5 multiple ends the table halfway through a cycle of that sine.
        /// </summary>
        private static void InitializeThreeSine()
        {
            double[] table = new double[_paddedWaveTableSize];

            Oscillator firstSineOscillator = new Oscillator( "Sine" );
            firstSineOscillator.Frequency = _tableGeneratorFrequency * 2;
            firstSineOscillator.WaveType = WaveType.Sine;
            firstSineOscillator.InitializeIncrementalBlock( 0 );

            Oscillator secondSineOscillator = new Oscillator( "Second" );
            secondSineOscillator.Frequency = _tableGeneratorFrequency * 3;
            secondSineOscillator.WaveType = WaveType.Sine;
            secondSineOscillator.InitializeIncrementalBlock( 0 );

            Oscillator thirdSineOscillator = new Oscillator( "Third" );
            thirdSineOscillator.Frequency = _tableGeneratorFrequency * 4.5;
            thirdSineOscillator.WaveType = WaveType.Sine;
            thirdSineOscillator.InitializeIncrementalBlock( 0 );
            double amplitudeScale = 0.6;

            for ( int i = 0; i < WAVE_TABLE_SIZE; i++ )
            {
                table[i] = amplitudeScale * ( firstSineOscillator.GetNextIncrementalValue() *
                                              secondSineOscillator.GetNextIncrementalValue() +
                                              thirdSineOscillator.GetNextIncrementalValue() );
            }

            _waveTables.Add( WaveType.ThreeSine, table );
        }

        /// <summary>
        /// A short sloped high section followed by a long low section.
        /// </summary>
        private static void InitializePulse()
        {
            double[] table = new double[_paddedWaveTableSize];

            // 4096 / 8 = 512 high entries.
            int thresholdIndex = (int)( (double)WAVE_TABLE_SIZE / 8 );
            double x = 1.0;
            // x falls by 1/2560 per entry, so over the 512 high entries it drops from 1 to about
            // 0.80. After the 0.7 scale the high part slopes from 0.7 to about 0.56, and the rest
            // holds at -0.7.
            double increaseScale = -1.0 / 2560.0;
            double amplitudeScale = 0.7;

            for ( int i = 0; i < WAVE_TABLE_SIZE; i++ )
            {
                table[i] = amplitudeScale * ( i < thresholdIndex ? x : -1.0 );
                x += increaseScale;
            }

            _waveTables.Add( WaveType.Pulse, table );
        }

        /// <summary>
        /// Alternates bands of a rising ramp and a half-table step.
        /// </summary>
        private static void InitializeAlternatingSawSquare()
        {
            double[] table = new double[_paddedWaveTableSize];

            // (int)(4096 / 15.0) = 273, the width of each band.
            int transitionIndex = (int)( WAVE_TABLE_SIZE / 15.0 );
            int saturationIndex = WAVE_TABLE_SIZE / 2;
            double increaseScale = 1.0 / 2048.0;
            double squareValue = -1.0;
            double sawValue = -1.0;
            double amplitudeScale = 0.8;

            bool switchToSquare = false;

            for ( int i = 0; i < WAVE_TABLE_SIZE; i++ )
            {
                // Uses the flag and values computed in the previous pass, so each band starts one
                // entry late. Entry 0 uses the initial sawValue of -1, giving -0.8.
                table[i] = amplitudeScale * ( switchToSquare ? squareValue : sawValue );

                // Even-numbered bands (i / 273) select squareValue, a ramp, and odd ones select
                // sawValue, a step. For i = 300, 300 / 273 = 1, so entry 301 takes sawValue.
                switchToSquare = ( ( ( i / transitionIndex ) % 2 ) == 0 );
                // sawValue is -1 through the first half of the table and +1 from then on.
                sawValue = ( i < saturationIndex ? -1.0 : 1.0 );                
                // squareValue climbs from -1 by 1/2048 per entry, so entry i reads -1 + i / 2048,
                // about 0.9995 at entry 4095.
                squareValue += increaseScale;
            }

            _waveTables.Add( WaveType.AlternatingSawSquare, table );
        }
        
        /// <summary>
        /// Piecewise-linear shape: rise from 0 to 1 over the first quarter, a slow fall to about
        /// 0.667, a jump to about -0.667, a slow fall to about -1, then a rise back toward 0.
        /// </summary>
        private static void InitializeAngular()
        {
            double[] table = new double[_paddedWaveTableSize];

            int stateOneIndex = WAVE_TABLE_SIZE / 4;
            int stateTwoIndex = stateOneIndex * 2;
            int stateThreeIndex = stateOneIndex * 3;

            double positiveIncrement = ( 1.0 / stateOneIndex );
            // A third of the slope of positiveIncrement, so across one quarter the value moves by
            // about 0.333.
            double negativeIncrement = 0.3333333 / stateOneIndex;
            int state = 0;

            for ( int i = 0; i < WAVE_TABLE_SIZE; i++ )
            {
                switch ( state )
                {
                    case 0:
                        table[i] = positiveIncrement * i;
                        break;
                    case 1:
                        table[i] = 1.0 - negativeIncrement * ( i - stateOneIndex );
                        break;
                    case 2:
                        // The jump from about +0.667 to -0.667 happens between entries 2048 and
                        // 2049. This segment reaches about -1.0 at 3072, and the last quarter
                        // rises back to about -0.001 at 4095 before the wrap entry returns to 0.
                        table[i] = -0.666666 - negativeIncrement * ( i - stateTwoIndex );
                        break;
                    case 3:
                        table[i] = -1.0 + positiveIncrement * ( i - stateThreeIndex );
                        break;
                }

                // State is updated after the write, so entry i uses (i - 1) / 1024. Entry 1024 is
                // still in state 0 and gets exactly 1.0, and entry 1025 starts the slow descent.
                state = i / stateOneIndex;
            }

            _waveTables.Add( WaveType.Angular, table );
        }

        private static void InitializeLog()
        {
            double[] table = new double[_paddedWaveTableSize];

            int firstHalfStopIndex = 2048;
            // Dividing by log10(2048) normalizes the first half, which rises from 0 at entry 1 to
            // about 0.99993 at entry 2047.
            double scale = Math.Log10( 2048 );

            // Starting at 1 avoids log10(0), which is negative infinity; entry 0 keeps its default
            // 0.
            for ( int i = 1; i < WAVE_TABLE_SIZE; i++ )
            {
                if ( i < firstHalfStopIndex )
                {
                    table[i] = ( Math.Log10( i ) / scale );
                }
                else
                {
                    // The second half is the first half negated, so entry 2048 mirrors entry 0 and
                    // is 0.
                    table[i] = -table[i - firstHalfStopIndex];
                }
            }

            _waveTables.Add( WaveType.Log, table );
        }

        /// <summary>
        /// Same layout as the log table, but each first-half value is 1 minus the normalized log,
        /// falling from 1 at entry 1 to near 0 at entry 2047. Entry 0 stays 0 because the loop
        /// starts at 1.
        /// </summary>
        private static void InitializeInverseLog()
        {
            double[] table = new double[_paddedWaveTableSize];
            
            int firstHalfStopIndex = 2048;
            double scale = Math.Log10( 2048 );
            
            for ( int i = 1; i < WAVE_TABLE_SIZE; i++ )
            {
                if ( i < firstHalfStopIndex )
                {
                    table[i] = 1.0 - ( Math.Log10( i ) / scale );
                }
                else
                {
                    table[i] = -table[i - firstHalfStopIndex];
                }
            }

            _waveTables.Add( WaveType.InverseLog, table );
        }

        private static void InitializeThirdLog()
        {
            double[] table = new double[_paddedWaveTableSize];

            // 1365 is about a third of the table. After the 0.8 scale, the normalized log rises
            // over entries 1 to 1364 to just under 0.8.
            int stopIndex = 1365;
            double scale = Math.Log10( stopIndex );
            double amplitudeScale = 0.8;

            for ( int i = 1; i < WAVE_TABLE_SIZE; i++ )
            {
                if ( i < stopIndex )
                {
                    table[i] = amplitudeScale * ( Math.Log10( i ) / scale );
                }
                else
                {
                    // The remaining two thirds hold a constant -0.8.
                    table[i] = amplitudeScale * -1.0;
                }
            }

            _waveTables.Add( WaveType.ThirdLog, table );
        }

        /// <summary>
        /// Sixteen fixed steps held for equal stretches, giving a stepped pattern that repeats with
        /// every cycle.
        /// </summary>
        private static void InitializeSampleAndHold()
        {
            double[] table = new double[_paddedWaveTableSize];

            List<double> sequence = new List<double>();
            sequence.Add( 1.0 );
            sequence.Add( 2.0 );
            sequence.Add( 4.0 );
            sequence.Add( 8.0 );
            sequence.Add( -3.0 );
            sequence.Add( -5.0 );
            sequence.Add( 7.0 );
            sequence.Add( 1.0 );
            sequence.Add( -6.0 );
            sequence.Add( 8.0 );
            sequence.Add( 5.0 );
            sequence.Add( 3.0 );
            sequence.Add( -4.0 );
            sequence.Add( -8.0 );
            sequence.Add( -7.0 );
            sequence.Add( 0.0 );

            // Dividing by 8 maps the fixed steps into -1 to 1.
            for ( int i = 0; i < sequence.Count; i++ )
            {
                sequence[i] /= 8.0;
            }

            int index = 0;
            // 4096 / 16 = 256 entries per step.
            int sectorSize = WAVE_TABLE_SIZE / sequence.Count;
            double amplitudeScale = 0.8;

            for ( int i = 0; i < WAVE_TABLE_SIZE; i++ )
            {
                // i / 256 stays within 0 to 15 because 16 * 256 equals the table size exactly.
                // With a sequence length that does not divide 4096, the last entries could index
                // past the list; for 15 steps, 4095 / 273 = 15.
                index = i / sectorSize;
                table[i] = amplitudeScale * sequence[index];
            }

            _waveTables.Add( WaveType.SampleAndHold, table );
        }
        
        /// <summary>
        /// Folded sawtooth cycles whose volume rises in eight equal steps.
        /// </summary>
        private static void InitializeSawtoothDoubleInvertedIncreasing()
        {
            double[] table = new double[_paddedWaveTableSize];

            int frequencyScale = 8;
            int newWaveTableSizeOffset = WAVE_TABLE_SIZE / frequencyScale;
            int incrementThreshold = newWaveTableSizeOffset;
            double volumeIncreaseScale = 1.0 / frequencyScale;
            double volumeScale = volumeIncreaseScale;

            Oscillator sawOscillator = new Oscillator( "Sawtooth" );
            // 8 / 2 is integer division giving 4, so four sawtooth cycles span the table; Math.Abs
            // then folds each to a single polarity.
            sawOscillator.Frequency = _tableGeneratorFrequency * ( frequencyScale / 2 );
            sawOscillator.WaveType = WaveType.Sawtooth;
            sawOscillator.InitializeIncrementalBlock( 0 );

            for ( int i = 0; i < WAVE_TABLE_SIZE; i++ )
            {
                table[i] = volumeScale * Math.Abs( sawOscillator.GetNextIncrementalValue() );
                
                // The step is applied after the write: entry 512 still uses 1/8 and entry 513
                // onward uses 2/8. After seven steps, at 512, 1024 and so on up to 3584, the last
                // block reaches full scale, 8/8.
                if ( i >= incrementThreshold )
                {
                    incrementThreshold += newWaveTableSizeOffset;
                    volumeScale += volumeIncreaseScale;
                }
            }
            
            _waveTables.Add( WaveType.SawtoothDoubleInvertedIncreasing, table );
        }

        /// <summary>
        /// A sine with a slow, fading offset added to it.
        /// </summary>
        private static void InitializeSineTremoloDecay()
        {
            double[] table = new double[_paddedWaveTableSize];
            
            Oscillator sineOscillator = new Oscillator( "Sine" );
            sineOscillator.Frequency = _tableGeneratorFrequency;
            sineOscillator.WaveType = WaveType.Sine;
            sineOscillator.InitializeIncrementalBlock( 0 );

            // x falls from 0.5 by 0.5 / 4096 per entry, ending at about 0.0001.
            double scale = ( -1.0 * 0.5 ) / WAVE_TABLE_SIZE;
            double sineValue = 0.0;
            double x = 0.5;
            Oscillator tremoloOscillator = new Oscillator( "Sine" );
            // One eighth of the table frequency, so only an eighth of a tremolo cycle fits in the
            // table.
            tremoloOscillator.Frequency = _tableGeneratorFrequency / 8.0;
            tremoloOscillator.WaveType = WaveType.Sine;
            tremoloOscillator.InitializeIncrementalBlock( 0 );
            
            for ( int i = 0; i < WAVE_TABLE_SIZE; i++ )
            {
                sineValue = sineOscillator.GetNextIncrementalValue();
                // If the tremolo output stays within -1 and 1, tremolo - 1 lies between -2 and 0,
                // so the added term only pulls values down, by at most 2x.
                table[i] = sineValue + x * ( tremoloOscillator.GetNextIncrementalValue() - 1.0 );
                x += scale;
            }

            _waveTables.Add( WaveType.SineTremoloDecay, table );
        }

        /// <summary>
        /// Samples above 0.65 in magnitude are replaced by ±0.984375 (984375 / 1000000) with the
        /// sample's sign, flattening the peaks while the rest of the sine passes through.
        /// </summary>
        private static void InitializeSineDistorted()
        {
            double[] table = new double[_paddedWaveTableSize];

            double sineThreshold = 0.65;
            double distortionValue = 984375 / 1000000.0;

            Oscillator sineOscillator = new Oscillator( "Sine" );
            sineOscillator.Frequency = _tableGeneratorFrequency;
            sineOscillator.WaveType = WaveType.Sine;
            sineOscillator.InitializeIncrementalBlock( 0 );

            double value = 0.0;

            for ( int i = 0; i < WAVE_TABLE_SIZE; i++ )
            {
                value = sineOscillator.GetNextIncrementalValue();
                if ( Math.Abs( value ) > sineThreshold )
                {
                    if ( value > 0 )
                    {
                        value = distortionValue;
                    }
                    else
                    {
                        value = -1.0 * distortionValue;
                    }
                }
                table[i] = value;
            }

            _waveTables.Add( WaveType.SineDistorted, table );
        }

        /// <summary>
        /// Like SineDistorted, but each clipped stretch is replaced by 0.7 * 0.984375 = 0.6890625
        /// with the opposite sign, so the peaks fold over.
        /// </summary>
        private static void InitializeSineInvertedDistorted()
        {
            double[] table = new double[_paddedWaveTableSize];

            double sineThreshold = 0.65;
            double distortionValue = 984375 / 1000000.0;

            Oscillator sineOscillator = new Oscillator( "Sine" );
            sineOscillator.Frequency = _tableGeneratorFrequency;
            sineOscillator.WaveType = WaveType.Sine;
            sineOscillator.InitializeIncrementalBlock( 0 );

            double value = 0.0;

            for ( int i = 0; i < WAVE_TABLE_SIZE; i++ )
            {
                value = sineOscillator.GetNextIncrementalValue();
                if ( Math.Abs( value ) > sineThreshold )
                {
                    if ( value > 0 )
                    {
                        value = -1.0 * distortionValue * 0.7;
                    }
                    else
                    {
                        value = distortionValue * 0.7;
                    }
                }
                table[i] = value;
            }

            _waveTables.Add( WaveType.SineInvertedDistorted, table );
        }

        /// <summary>
        /// Entries 1024 to 3071 are negated and scaled by 0.6; the outer quarters pass through
        /// unchanged.
        /// </summary>
        private static void InitializeSineInvertedCenter()
        {
            double[] table = new double[_paddedWaveTableSize];
            
            Oscillator sineOscillator = new Oscillator( "Sine" );
            sineOscillator.Frequency = _tableGeneratorFrequency;
            sineOscillator.WaveType = WaveType.Sine;
            sineOscillator.InitializeIncrementalBlock( 0 );
            
            int quarterSize = (int)( WAVE_TABLE_SIZE / 4.0 );
            int lowerBound = quarterSize;
            int upperBound = quarterSize * 3;
            double value = 0.0;
            double amplitudeScale = 0.6;

            for ( int i = 0; i < WAVE_TABLE_SIZE; i++ )
            {
                value = sineOscillator.GetNextIncrementalValue();
                if ( i >= lowerBound && i < upperBound )
                {
                    value = -1.0 * value * amplitudeScale;
                }
                table[i] = value;
            }

            _waveTables.Add( WaveType.SineInvertedCenter, table );
        }

        /// <summary>
        /// A square at twice the table frequency under an amplitude that falls linearly.
        /// </summary>
        private static void InitializeSquareDoubleSloped()
        {
            double[] table = new double[_paddedWaveTableSize];

            Oscillator squareOscillator = new Oscillator( "Square" );
            squareOscillator.Frequency = _tableGeneratorFrequency * 2;
            squareOscillator.WaveType = WaveType.Square;
            squareOscillator.InitializeIncrementalBlock( 0 );

            double amplitudeScale = 1.0;
            // The amplitude falls from 1 at entry 0 to 1/4096 at entry 4095.
            double decreaseScale = -1.0 / WAVE_TABLE_SIZE;

            for ( int i = 0; i < WAVE_TABLE_SIZE; i++ )
            {
                table[i] = amplitudeScale * squareOscillator.GetNextIncrementalValue();
                amplitudeScale += decreaseScale;
            }

            _waveTables.Add( WaveType.SquareDoubleSloped, table );
        }

        /// <summary>
        /// A sine at twice the table frequency with entries 1024 to 3071 negated.
        /// </summary>
        private static void InitializeSineDoubleInvertedCenter()
        {
            double[] table = new double[_paddedWaveTableSize];

            Oscillator sineOscillator = new Oscillator( "Sine" );
            sineOscillator.Frequency = _tableGeneratorFrequency * 2;
            sineOscillator.WaveType = WaveType.Sine;
            sineOscillator.InitializeIncrementalBlock( 0 );

            double value = 0.0;
            int quarterSize = (int)( WAVE_TABLE_SIZE / 4.0 );
            int lowerBound = quarterSize;
            int upperBound = quarterSize * 3;

            for ( int i = 0; i < WAVE_TABLE_SIZE; i++ )
            {
                value = sineOscillator.GetNextIncrementalValue();
                if ( i >= lowerBound && i < upperBound )
                {
                    value = -1.0 * value;
                }
                table[i] = value;
            }

            _waveTables.Add( WaveType.SineDoubleInvertedCenter, table );
        }

        /// <summary>
        /// The generator only steps inside entries 1024 to 3071, so those 2048 entries hold its
        /// first 2048 samples, half of a 4096-sample cycle. Both outer quarters are zero.
        /// </summary>
        private static void InitializeSineHalfDelayed()
        {
            double[] table = new double[_paddedWaveTableSize];
            
            Oscillator sineOscillator = new Oscillator( "Sine" );
            sineOscillator.Frequency = _tableGeneratorFrequency;
            sineOscillator.WaveType = WaveType.Sine;
            sineOscillator.InitializeIncrementalBlock( 0 );
            
            int quarterSize = (int)( WAVE_TABLE_SIZE / 4.0 );
            int lowerBound = quarterSize;
            int upperBound = quarterSize * 3;
            
            for ( int i = 0; i < WAVE_TABLE_SIZE; i++ )
            {
                if ( i >= lowerBound && i < upperBound )
                {
                    table[i] = sineOscillator.GetNextIncrementalValue();
                }
                else
                {
                    table[i] = 0.0;
                }
            }
            
            _waveTables.Add( WaveType.SineHalfDelayed, table );
        }

        /// <summary>
        /// At 1/1.5 of the table frequency a cycle lasts 6144 samples, so the table holds the first
        /// two thirds of a sawtooth cycle rather than a whole one.
        /// </summary>
        private static void InitializeSawtooth()
        {
            double[] table = new double[_paddedWaveTableSize];

            Oscillator sawtoothOscillator = new Oscillator( "Sawtooth" );
            sawtoothOscillator.Frequency = _tableGeneratorFrequency / 1.5;
            sawtoothOscillator.WaveType = WaveType.Sawtooth;
            sawtoothOscillator.InitializeIncrementalBlock( 0 );

            for ( int i = 0; i < WAVE_TABLE_SIZE; i++ )
            {
                table[i] = sawtoothOscillator.GetNextIncrementalValue();
            }

            _waveTables.Add( WaveType.Sawtooth, table );
        }

        /// <summary>
        /// Running sum: result[i] is table[0] + ... + table[i], in table units. The wrap entry is
        /// left at 0 because the loop stops before it. CalculateModulationOffset reads one value
        /// from here and scales it by samples per table step.
        /// </summary>
        private static double[] CalculateArea( double[] table )
        {
            double area = 0.0;
            double[] result = new double[table.Length];

            for ( int i = 0; i < WAVE_TABLE_SIZE; i++ )
            {
                area += table[i];
                result[i] = area;
            }
            
            return result;
        }

        /// <summary>
        /// One cycle of the generator's sine across the table.
        /// </summary>
        private static void InitializeSine()
        {
            double[] table = new double[_paddedWaveTableSize];
            
            Oscillator sineOscillator = new Oscillator( "Sine" );
            sineOscillator.Frequency = _tableGeneratorFrequency;
            sineOscillator.WaveType = WaveType.Sine;
            sineOscillator.InitializeIncrementalBlock( 0 );
            
            for ( int i = 0; i < WAVE_TABLE_SIZE; i++ )
            {
                table[i] = sineOscillator.GetNextIncrementalValue();
            }
            
            _waveTables.Add( WaveType.Sine, table );
        }

        private static void InitializeSineBitcrushed()
        {
            double[] table = new double[_paddedWaveTableSize];

            Oscillator sineOscillator = new Oscillator( "Sine" );
            sineOscillator.Frequency = _tableGeneratorFrequency;
            sineOscillator.WaveType = WaveType.Sine;
            sineOscillator.InitializeIncrementalBlock( 0 );

            double crushLevel = 4.0;

            for ( int i = 0; i < WAVE_TABLE_SIZE; i++ )
            {
                // Rounding value * 4 to an integer and dividing by 4 snaps each sample to a
                // multiple of 0.25: 0.37 becomes 0.25 and 0.4 becomes 0.5. Exact halves go to the
                // even integer under Math.Round's default, so 0.125 becomes 0.
                table[i] = Math.Round( sineOscillator.GetNextIncrementalValue() * crushLevel ) / crushLevel;
            }

            _waveTables.Add( WaveType.SineBitcrushed, table );
        }

        /// <summary>
        /// One cycle of the generator's square across the table.
        /// </summary>
        private static void InitializeSquare()
        {
            double[] table = new double[_paddedWaveTableSize];

            Oscillator squareOscillator = new Oscillator( "Square" );
            squareOscillator.Frequency = _tableGeneratorFrequency;
            squareOscillator.WaveType = WaveType.Square;
            squareOscillator.InitializeIncrementalBlock( 0 );

            for ( int i = 0; i < WAVE_TABLE_SIZE; i++ )
            {
                table[i] = squareOscillator.GetNextIncrementalValue();
            }

            _waveTables.Add( WaveType.Square, table );
        }

        /// <summary>
        /// One cycle of the generator's triangular wave across the table.
        /// </summary>
        private static void InitializeTriangular()
        {
            double[] table = new double[_paddedWaveTableSize];

            Oscillator triangularOscillator = new Oscillator( "Triangular" );
            triangularOscillator.Frequency = _tableGeneratorFrequency;
            triangularOscillator.WaveType = WaveType.Triangular;
            triangularOscillator.InitializeIncrementalBlock( 0 );

            for ( int i = 0; i < WAVE_TABLE_SIZE; i++ )
            {
                table[i] = triangularOscillator.GetNextIncrementalValue();
            }

            _waveTables.Add( WaveType.Triangular, table );
        }

        /// <summary>
        /// Frequency, Detune and Shift all lead into CalculateTunedFrequency, which also resets the
        /// modulated increments to their base values.
        /// </summary>
        private void SetFrequency( double value )
        {
            if ( _frequency != value )
            {
                _frequency = value;
                CalculateTunedFrequency();
            }
        }
        
        /// <summary>
        /// Places every voice at the phase it would have after startIndex samples from phase zero,
        /// so playback can resume mid-stream. At 337.13 samples per cycle, startIndex 1000 gives
        /// 2.966 cycles and a phase of about 0.966. With modulation on, it also reseeds the
        /// modulation offset from the modulator's own SampleIndex.
        /// </summary>
        public void InitializeIncrementalBlock( int startIndex )
        {
            if ( _frequencyModulation )
            {
                CalculateModulationOffset( _frequencyModulationOscillator.SampleIndex );
                if ( _unison )
                {
                    // Dividing out _basePhaseIncrement turns the main offset back into the bare
                    // integral times Amount, and each voice's increment rescales it, so each voice
                    // deviates in proportion to its own frequency. These offsets are recomputed
                    // only when _unison is already set.
                    _modulationOffsetUnison1 = ( _modulationOffset / _basePhaseIncrement ) * _basePhaseIncrementUnison1;
                    _modulationOffsetUnison2 = ( _modulationOffset / _basePhaseIncrement ) * _basePhaseIncrementUnison2;
                }
            }

            // The modulation offset plays no part here; it is added separately at lookup time.
            _cycles = ( startIndex / _samplesPerCycle );
            _phaseAccumulator = _cycles - Math.Floor( _cycles );

            _cyclesUnison1 = ( startIndex / _samplesPerCycleUnison1 );
            _phaseAccumulatorUnison1 = _cyclesUnison1 - Math.Floor( _cyclesUnison1 );

            _cyclesUnison2 = ( startIndex / _samplesPerCycleUnison2 );
            _phaseAccumulatorUnison2 = _cyclesUnison2 - Math.Floor( _cyclesUnison2 );
        }

        /// <summary>
        /// Integrates the modulator's waveform from the start of its current cycle up to startIndex
        /// and turns the result into a phase offset in cycles. Example with 4410 samples per
        /// modulator cycle and startIndex 10000: the cycle began at 8820, 1180 samples have
        /// elapsed, and the phase is about 0.2676. The table index is floor(0.2676 * 4096) = 1095,
        /// and the area there is scaled by 4410 / 4096 ≈ 1.077 before multiplying by
        /// _basePhaseIncrement and Amount.
        /// </summary>
        private void CalculateModulationOffset( int startIndex )
        {
            _modulationPhaseStartIndex = Math.Floor( startIndex / _frequencyModulationOscillator.Oscillator.SamplesPerCycle ) * _frequencyModulationOscillator.Oscillator.SamplesPerCycle;
            _modulationEndIndex = startIndex - _modulationPhaseStartIndex;
            _modulationPhase = _modulationEndIndex / _frequencyModulationOscillator.Oscillator.SamplesPerCycle;
            _modulationWaveTableIndex = (int)Math.Floor( _modulationPhase * WAVE_TABLE_SIZE );
            // The modulator's WaveType must have an entry in WaveTableAreas, or the dictionary
            // lookup throws.
            _modulationScaledArea = WaveTableAreas[_frequencyModulationOscillator.WaveType][_modulationWaveTableIndex] * ( _frequencyModulationOscillator.Oscillator.SamplesPerCycle / WAVE_TABLE_SIZE );
            _modulationOffset = _modulationScaledArea * _basePhaseIncrement * _frequencyModulationOscillator.Amount;
        }

        /// <summary>
        /// Produces one sample. It updates the modulation offsets, advances each voice's phase by
        /// its base increment, and reads the active table with linear interpolation at phase plus
        /// offset. The modulator is only read here, so anything that changes its Output between
        /// samples happens outside this method.
        /// </summary>
        public double GetNextIncrementalValue()
        {
            if ( _frequencyModulation )
            {
                // A delayed modulator contributes nothing and clears the accumulated offsets, so
                // modulation restarts from zero deviation once the delay ends.
                if ( !_frequencyModulationOscillator.Delayed )
                {
                    // Each sample adds the base increment times the modulator's current Output, so
                    // the offset is a running integral of the modulator scaled to this voice's
                    // pitch. For Output 0.5 and an increment of 0.002966, it grows by about
                    // 0.001483 cycles per sample.
                    _modulatedPhaseIncrement = _basePhaseIncrement * _frequencyModulationOscillator.Output;
                    _modulationOffset += _modulatedPhaseIncrement;

                    if ( _unison )
                    {
                        _modulatedPhaseIncrementUnison1 = _basePhaseIncrementUnison1 * _frequencyModulationOscillator.Output;
                        _modulationOffsetUnison1 += _modulatedPhaseIncrementUnison1;

                        _modulatedPhaseIncrementUnison2 = _basePhaseIncrementUnison2 * _frequencyModulationOscillator.Output;
                        _modulationOffsetUnison2 += _modulatedPhaseIncrementUnison2;
                    }
                }
                else
                {
                    _modulationOffset = 0.0;
                    _modulationOffsetUnison1 = 0.0;
                    _modulationOffsetUnison2 = 0.0;
                }
            }
            else
            {
                // Without modulation the offsets are zeroed on every sample.
                _modulationOffset = 0.0;
                _modulationOffsetUnison1 = 0.0;
                _modulationOffsetUnison2 = 0.0;
            }

            // The accumulator gets only the base increment; modulation reaches the phase solely
            // through the offset added at lookup.
            _phaseAccumulator += _basePhaseIncrement;
            // Example: phase 0.25 with no offset gives 1024 + 1052671 = 1053695, and 1053695 %
            // 4096 = 1023, so the read starts at entry 1023.
            _lookupValue = ( _phaseAccumulator + _modulationOffset ) * _waveTableSize + _waveTableIndexPadding;
            _lookupIndex = (int)( _lookupValue ) % WAVE_TABLE_SIZE;
            // Linear interpolation between the entry and the next one. _lookupIndex tops out at
            // 4095, so index + 1 reaches at most the wrap entry 4096. The fraction comes from
            // _lookupValue, which the integer padding leaves unchanged.
            _output = _activeTable[_lookupIndex] + ( _activeTable[_lookupIndex + 1] - _activeTable[_lookupIndex] ) *
                      ( _lookupValue - (int)( _lookupValue ) );

            // The unison voices reuse _lookupValue and _lookupIndex as scratch and add their
            // samples to _output.
            if ( _unison )
            {
                _phaseAccumulatorUnison1 += _basePhaseIncrementUnison1;
                _lookupValue = ( _phaseAccumulatorUnison1 + _modulationOffsetUnison1 ) * _waveTableSize + _waveTableIndexPadding;
                _lookupIndex = (int)( _lookupValue ) % WAVE_TABLE_SIZE;
                _output += _activeTable[_lookupIndex] + ( _activeTable[_lookupIndex + 1] -
                                                          _activeTable[_lookupIndex] ) *
                           ( _lookupValue - (int)( _lookupValue ) );

                _phaseAccumulatorUnison2 += _basePhaseIncrementUnison2;
                _lookupValue = ( _phaseAccumulatorUnison2 + _modulationOffsetUnison2 ) * _waveTableSize + _waveTableIndexPadding;
                _lookupIndex = (int)( _lookupValue ) % WAVE_TABLE_SIZE;
                _output += _activeTable[_lookupIndex] + ( _activeTable[_lookupIndex + 1] -
                                                          _activeTable[_lookupIndex] ) *
                           ( _lookupValue - (int)( _lookupValue ) );

                // Three summed voices divided by 1.5: if all three read 1.0 the result is 2.0, so
                // unison output can reach twice a single voice's peak.
                _output /= 1.5;
            }

            return _output;
        }
    }
}
