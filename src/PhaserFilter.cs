/*
 * Implements a phaser as a feedback delay line whose read position is swept by a precomputed
 * modulation table. Start validates the settings, sizes the circular buffer from Delay and
 * SampleRate, and builds the table. Next then processes one sample at a time, writing each result
 * back into the buffer and advancing the write index and the phase.
 */
using System;
namespace SequencerAndroid
{
	
	public class PhaserFilter : Filter
	{
		private const double MIN_DECAY = 0;
		private const double MIN_DELAY = 0;
		private const double MIN_SPEED = 0.10f;
		
		private const double MAX_DECAY = 1;
		private const double MAX_DELAY = 5;
		private const double MAX_SPEED = 2;
		
		private int _counter;
		private int _fadeOut;
		private int _length;
		private int _maxSamples;
		
		private double[] _buffer;
		private double[] _lookupTable;
		
		public int Phase { get; set; }
		public double Decay { get; set; }
		public double Delay { get; set; }
		public double InputGain { get; set; }
		public double OutputGain { get; set; }
		public double Speed { get; set; }
		public ModulationType Modulation { get; set; }
		
		public PhaserFilter ()
		{
			_filterType = FilterType.Phaser;
			
			//Good defaults for settings
			Decay = 0.5;
			Delay = 5;
			Speed = 0.5;
			InputGain = 0.95;
			OutputGain = 0.85;
		}
		
		public override bool Start ()
		{
			bool valueOk = true;
			_settingsWarning = false;
			
			// Delay is in milliseconds: at a sample rate of 44100, a Delay of 5 gives (int)(5 *
			// 44100 / 1000) = 220 buffer samples.
			_maxSamples = (int)(Delay * SampleRate / 1000);
			
			// A delay shorter than one sample leaves no buffer to take the modulo by.
			if (Delay < MIN_DELAY || _maxSamples < 1) { valueOk = false;}
			if (Delay > MAX_DELAY) { valueOk = false;}
			if (Speed < MIN_SPEED) { valueOk = false;}
			if (Speed > MAX_SPEED) { valueOk = false;}
			if (Decay < MIN_DECAY) { valueOk = false;}
			if (Decay >= MAX_DECAY) { valueOk = false;}
			// These two checks only set _settingsWarning and do not stop the filter. With the
			// constructor defaults (InputGain 0.95, Decay 0.5), the first check compares 0.95 with
			// 0.75 and sets the warning.
			if (InputGain > 1 - (Decay * Decay)) { _settingsWarning = true;}
			if ((InputGain / (1 - Decay)) > (1/OutputGain)) { _settingsWarning = true;}
			
			// Invalid settings build nothing, and the filter stays off.
			if (!valueOk) {
				_active = false;
				return valueOk;
			}
			
			// _length is the number of samples in one modulation cycle, so a Speed of 0.5 at 44100
			// gives 88200. Phase wraps at this value and indexes the table.
			_length = (int)(SampleRate / Speed);
			
			_buffer = new double[_maxSamples];
			
			if (Modulation == ModulationType.Sine) {
				_lookupTable = GenerateLookupTable (ModulationType.Sine, _length, 0, _maxSamples - 1, 0);
			} else {
				_lookupTable = GenerateLookupTable (ModulationType.Triangle, _length, 0, _maxSamples - 1, Math.PI*6);
			}
			
			_counter = 0;
			Phase = 0;
			_fadeOut = _maxSamples;
			
			_active = true;
			
			return valueOk;
		}
		
		private void Flow(double[] ibuf, ref double[] obuf, int isamp, int osamp)
		{
			int n = isamp > osamp ? osamp : isamp;
			double f;
			
			int i = 0;
		
			for (; i < n; i++) {
				f = ibuf[i];
				f *= InputGain;
				f += _buffer[(int)(_maxSamples + _counter - _lookupTable[Phase])%_maxSamples] * Decay * -1;
				obuf[i] = f * OutputGain;
				
				_buffer[_counter] = f;
				_counter = (_counter+1) % _maxSamples;
				Phase = (Phase+1)%(_length);
			}
		}

		public override double Next (double input)
		{
			if (_active) {
				double f = input;
				f *= InputGain;
				// The read index steps back from _counter by the table value, and _maxSamples is
				// added before the modulo so the index stays non-negative. With a buffer of 220,
				// _counter at 5 and an offset of 100, it reads (220 + 5 - 100) % 220 = 125. The
				// delayed sample is fed back inverted and scaled by Decay.
				f += _buffer[(int)(_maxSamples + _counter - _lookupTable[Phase])%_maxSamples] * Decay * -1;
				_output = f*OutputGain;
			
				_buffer[_counter] = f;
				_counter = (_counter+1) % _maxSamples;
				Phase = (Phase+1)%(_length);
			} else {
				base.Next (input);
			}
			
			return _output;
		}
		
		private bool Drain(ref double[] obuf, int osamp)
		{
			bool valueOk = false;
			int i = 0;
			while(i < osamp && i < _fadeOut){
				double f = 0;
				f += _buffer[(int)(_maxSamples + _counter - _lookupTable[Phase])%_maxSamples]* Decay * -1;
				obuf[i] = f*OutputGain;
				
				_buffer[_counter] = f;
				_counter = (_counter+1) % _maxSamples;
				Phase = (Phase+1)%(_length);
				
				i++;
				_fadeOut--;
			}
			osamp = i;
			if(_fadeOut == 0){
				valueOk = false;
			}
			else{
				valueOk = true;
			}
			return valueOk;
		}


		public override bool Stop ()
		{
			_active = false;
			
			return true;
		}

	}
}
