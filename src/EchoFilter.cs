/*
 * Adds up to seven fixed-delay echoes of the gained input, configured by default as three 20 ms
 * taps at decay 0.9. Start checks gains and delays, sizes the ring buffer to the longest tap and
 * activates the filter even when it returns false. Flow then mixes blocks and Drain plays out the
 * stored tail with zero input. The ring holds only input, never output, so each tap yields one
 * echo without feedback.
 */
namespace SequencerAndroid
{
	public class EchoFilter : Filter
	{
		// Data Constants
		private const int DELAY_BUFFER_SIZE = (50*MAX_RATE);
		private const int MAX_ECHOES = 7;
		private int _counter;
		private int _delayCount;
		private int _fadeOut;
		private int _maxSamples;
		private int[] _samples;
		private double[] _decay;
		private double[] _delay;
		private double[] _delayBuffer;
		public double InputGain { get; set; }
		public double OutputGain { get; set; }

		public EchoFilter ()
		{
			_samples = new int[MAX_ECHOES];
			_decay = new double[MAX_ECHOES];
			_delay = new double[MAX_ECHOES];
			_delayCount = 3;		// configure here ...
			// default 3 delayValues
			for (int count = 0; count < _delayCount; count++) {
				_decay[count] = .9;
				_delay[count] = 20;
			}
			InputGain = .8;
			OutputGain = .88;
		}
		
		public override bool Start()
		{
			bool retValue = true;
			
			_maxSamples = 0;
			
			_settingsWarning = false;
			if (InputGain < 0.0)
				retValue = false;
			
			if (InputGain > 1.0)
				retValue = false;
			
			if (OutputGain < 0.0)
				retValue = false;
			
			for (int i = 0; i < _delayCount; i++)
			{
				// A 20 ms tap at 44100 Hz is 882 samples.
				_samples[i] = (int)(_delay[i] * _sampleRate / 1000.0);
				if (_samples[i] < 1)
					retValue = false;
				
				if (_samples[i] > DELAY_BUFFER_SIZE)
					retValue = false;
				
				if (_decay[i] < 0.0)
					retValue = false;
				
				if (_decay[i] > 1.0)
					retValue = false;
				
				if (_samples[i] > _maxSamples)
					_maxSamples = _samples[i];
			}
			
			// Flow and Drain index modulo _maxSamples, so at least one tap must reach one sample.
			_delayBuffer = new double[_maxSamples];
			
			int j;
			for (j = 0; j < _maxSamples; j++)
				_delayBuffer[j] = 0.0;

			double decay = 1.0;
			
			for (int i = 0; i < _delayCount; i++)
				decay += _decay[i];
			
			// With the defaults the decay sum is 3.7, times 0.8 input gain gives 2.96, above
			// 1/0.88 (about 1.14), so Start returns false.
			if ((decay * InputGain) > (1.0 / OutputGain)) {
				retValue = false;
			}
			
			// Set the initial state of the filter.
			_counter = 0;

			// Drain needs one full ring of zeros to flush every stored sample.
			_fadeOut = _maxSamples;
			
			_active = true;

			return retValue;
		}
		
		private void Flow(double[] ibuf, ref double[] obuf, int isamp, int osamp)
		{
			int count;
			double input, output = 0;
			
			for (count = 0; count < (isamp > osamp ? osamp : isamp); count++)
			{
				input = ibuf[count];
				input *= InputGain;
				output = input;
				
				for (int k = 0; k < _delayCount; k++)
					output += _delayBuffer[(_counter + _maxSamples - _samples[k]) % _maxSamples] * _decay[k];
				
				output *= OutputGain;
				obuf[count] = output;
				// The stored input already carries InputGain, so the echoes are scaled by it once,
				// like the dry path.
				_delayBuffer[_counter] = input;
				_counter = (_counter + 1) % _maxSamples;
			}
		}

		private bool Drain(ref double[] obuf, int osamp)
		{
			bool retValue = false;
			double input = 0, output = 0;
			
			int count = 0;
			while ((count < osamp) && (count < _fadeOut))
			{
				output = input;
				for (int k = 0; k < _delayCount; k++)
					output += _delayBuffer[(_counter + _maxSamples - _samples[k]) % _maxSamples] * _decay[k];
				
				output *= OutputGain;
				obuf[count] = output;
				_delayBuffer[_counter] = input;
				_counter = (_counter + 1) % _maxSamples;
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
			_active = false;
			return true;
		}
	}
}
