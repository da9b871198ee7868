/*
 * Produces a chorus by mixing each input sample with up to five delayed copies of recent input,
 * each read at a delay that a sine or triangle table sweeps over time. Initialize fills static
 * per-voice tables once for all instances at 44100 Hz. Start then allocates the ring buffer from
 * the static _maxSamples, so Initialize must run first. Next handles one sample at a time, reading
 * every voice's tap before writing the dry input into the ring. Drain plays out what remains in
 * the ring by feeding zeros.
 */
using System;
using System.Collections.Generic;

namespace SequencerAndroid
{
	public class ChorusFilter : Filter
	{
		private const int DEFAULT_CHORUS_COUNT = 5;
		private const int MAX_CHORUS = 7;
		private const double TWO_PI = 2.0 * Math.PI;
		private bool _initializedParameters;
		private int _bufferOffset;
		private int _counter;
		private int _chorusCount;
		private int _fadeOut;
		/// <summary>
		/// Per-voice read position in that voice's lookup table, advanced one step per sample and
		/// wrapped at the voice's table length.
		/// </summary>
		private int[] _phase;
		/// <summary>
		/// Ring buffer of dry input, _maxSamples long, with _counter as the slot written next.
		/// </summary>
		private double[] _chorusBuffer;

		/// <summary>
		/// The static tables below are shared by every instance and filled once by Initialize; the
		/// arrays are sized for seven voices but only the first five entries are set.
		/// </summary>
		private static bool _initialized = false;
		private static int _maxSamples;
		private static int[] _depthSamples;
		private static int[] _samples;
		private static int[] _length;
		private static double[] _decayValues;
		private static double[] _delayValues;
		private static double[] _depthValues;
		private static double[] _speedValues;
		private static ModulationType[] _modulation;
		private static List<double[]> _lookupTables;
		public int ChorusCount { get { return _chorusCount; } set { SetChorusCount(value); } }
		public double InputGain { get; set; }
		public double OutputGain { get; set; }
		public ModulationType ModulationType { get; set; }

		public ChorusFilter()
		{
			InputGain = 1.0;
			OutputGain = 0.6;
			_chorusCount = DEFAULT_CHORUS_COUNT;
			_filterType = FilterType.Chorus;
			_initializedParameters = false;
			_phase = new int[MAX_CHORUS];
		}

		public static void Initialize()
		{
			if (!_initialized) {
				int sampleRate = 44100;
				int i;
				
				_depthSamples = new int[MAX_CHORUS];
				_length = new int[MAX_CHORUS];
				_samples = new int[MAX_CHORUS];
				_modulation = new ModulationType[MAX_CHORUS];
				
				_lookupTables = new List<double[]>();
				_decayValues = new double[MAX_CHORUS];
				_delayValues = new double[MAX_CHORUS];
				_depthValues = new double[MAX_CHORUS];
				_speedValues = new double[MAX_CHORUS];
				
				_delayValues[0] = 79.0;
				_decayValues[0] = 0.40;
				_speedValues[0] = 1.25;
				_depthValues[0] = 3.0;
				_modulation[0] = ModulationType.Triangle;
				
				_delayValues[1] = 53.0;
				_decayValues[1] = 0.32;
				_speedValues[1] = 2.4;
				_depthValues[1] = 4.30;
				_modulation[1] = ModulationType.Triangle;
				
				_delayValues[2] = 23.0;
				_decayValues[2] = 0.30;
				_speedValues[2] = 3.3;
				_depthValues[2] = 5.30;
				_modulation[2] = ModulationType.Sine;
				
				_delayValues[3] = 71.0;
				_decayValues[3] = 0.30;
				_speedValues[3] = 0.700;
				_depthValues[3] = 5.30;
				_modulation[3] = ModulationType.Sine;
				
				_delayValues[4] = 43.0;
				_decayValues[4] = 0.30;
				_speedValues[4] = 0.3;
				_depthValues[4] = 5.30;
				_modulation[4] = ModulationType.Sine;
				
				for (i = 0; i < DEFAULT_CHORUS_COUNT; i++) {
					// Voice 0 at 44100 Hz: (79 + 3) ms gives 3616 samples, the 3 ms depth gives
					// 132 samples, and a 1.25 Hz sweep gives a 35280-entry table, so its delay
					// sweeps between 3351 and 3615 samples.
					_samples[i] = (int)((_delayValues[i] + _depthValues[i]) * sampleRate / 1000);
					_depthSamples[i] = (int)(_depthValues[i] * sampleRate / 1000);
					_length[i] = (int)(sampleRate / _speedValues[i]);
					_lookupTables.Add(new double[_length[i]]);
					// Both kinds of voice sweep within the last 2*depth samples below their full
					// delay.
					if (_modulation[i] == ModulationType.Sine) {
						_lookupTables[i] = Filter.GenerateLookupTable(ModulationType.Sine, 
						                                              _length[i], _samples[i] - 1 - 2*_depthSamples[i], 
						                                              _samples[i] - 1, 0);
					} else {
						_lookupTables[i] = Filter.GenerateLookupTable(ModulationType.Triangle, 
						                                              _length[i], _samples[i] - 1 - 2*_depthSamples[i], 
						                                              _samples[i] - 1, 3 * TWO_PI);
					}
					
					// _maxSamples ends as the longest voice, 3616 for voice 0, so every table
					// value stays below it and the ring index in Next stays non-negative.
					if (_samples[i] > _maxSamples)
						_maxSamples =_samples[i];
				}
				
				_initialized = true;
			}
		}

		/// <summary>
		/// Only five voices have tables, so a count above five falls back to the default.
		/// </summary>
		private void SetChorusCount(int value)
		{
			// Negative values also fall back to five, while zero is accepted and turns the filter
			// off.
			if (value > -1 && value <= DEFAULT_CHORUS_COUNT) {
				_chorusCount = value;
			} else {
				_chorusCount = DEFAULT_CHORUS_COUNT;
			}

			_active = _chorusCount > 0;
		}
		
		public override bool Start()
		{
			bool retValue = true;
			
			// Allocation runs only on the first Start, so later Start calls keep the ring
			// contents, counter and phases.
			if (!_initializedParameters) {
				_settingsWarning = false;
				double decay = 1.0;
				for (int i = 0; i < _chorusCount; i++) {
					decay += _decayValues[i];
				}
				
				double totalGain = InputGain*decay;
				double oneOverOutput = 1.0 / OutputGain;
				
				// The ring length comes from the static _maxSamples, which is zero until
				// Initialize has run.
				_chorusBuffer = new double[_maxSamples];
				
				_counter = 0;
				
				// Drain emits this many samples, one full ring, before it reports that the tail is
				// done.
				_fadeOut = _maxSamples;
				
				_initializedParameters = true;
			}
			
			_active = true;
			
			return retValue;
		}
		private void Flow(double[] ibuf, ref double[] obuf, int isamp, int osamp)
		{
			{
				int count;
				double input, output;
				// Processes only as many samples as the shorter of the two buffers holds.
				for (count = 0; count < (isamp > osamp ? osamp : isamp); count++) {
					input = ibuf[count];
					// This path scales the dry signal by InputGain, while Next does not; the ring
					// still stores the unscaled input.
					output = input * InputGain;
					
					for (int k = 0; k < _chorusCount; k++)
						output += _chorusBuffer[(int)(_maxSamples + _counter - _lookupTables[k][_phase[k]]) % _maxSamples] * _decayValues[k];
					
					output *= OutputGain;
					obuf[count] = output;
					_chorusBuffer[_counter] = input;
					_counter = (_counter + 1) % _maxSamples;
					for (int k = 0; k < _chorusCount; k++)
						_phase[k] = (_phase[k] + 1) % _length[k];
				}
			}
		}

		public override double Next(double input)
		{
			// Next reads _chorusBuffer, so Start must have run before the filter is active; when
			// inactive the sample passes through unchanged.
			if (_active) {
				_output = input;
				
				// Adding _maxSamples keeps the subtraction below positive, so the modulo gives a
				// valid ring index; with the counter at 0 and a table value of 3351.4 the index is
				// (int)264.6 = 264.
				_bufferOffset = _maxSamples + _counter;
				
				for (int k = 0; k < _chorusCount; k++) {
					// Each voice adds the input from a table-given number of samples ago, weighted
					// by its decay, then steps its phase; with all five voices the weights sum to
					// 1.62 on top of the dry signal.
					_output += _chorusBuffer[(int)(_bufferOffset - _lookupTables[k][_phase[k]]) % _maxSamples] * _decayValues[k];
					_phase[k] = (_phase[k] + 1) % _length[k];
				}
				
				_output *= OutputGain;
				// The current input is stored only after every tap is read, so no voice hears this
				// sample in the same call.
				_chorusBuffer[_counter] = input;
				_counter = (_counter + 1) % _maxSamples;
			} else {
				_output = input;
			}
			
			return _output;
		}

		private bool Drain(ref double[] obuf, int osamp)
		{
			bool retValue = false;
			double input = 0, output = 0;
			
			int count = 0;
			// Zero input means only the stored tail sounds; output stops at osamp samples or when
			// _fadeOut, counted down across calls, reaches zero.
			while ((count < osamp) && (count < _fadeOut))
			{
				output = input;
				for (int k = 0; k < _chorusCount; k++)
					output += _chorusBuffer[(int)(_maxSamples + _counter - _lookupTables[k][_phase[k]]) % _maxSamples] * _decayValues[k];
				
				output *= OutputGain;
				obuf[count] = output;
				_chorusBuffer[_counter] = input;
				_counter = (_counter + 1) % _maxSamples;
				for (int k = 0; k < _chorusCount; k++)
					_phase[k] = (_phase[k] + 1) % _length[k];
				count++;
				_fadeOut--;
			}
			osamp = count;
			// Returns true while tail samples remain for a further call.
			if (_fadeOut == 0)
				retValue = false;
			else
				retValue = true;
			
			return retValue;
		}

		public override bool Stop()
		{
			// Only the flag is cleared; the ring and phases stay, so Next passes input through and
			// a later Start resumes from them.
			_active = false;
			return true;
		}
	}
}
