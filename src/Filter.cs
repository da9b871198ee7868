/*
 * Base for the audio filters: it keeps the active flag, a 44100 Hz sample rate and the last input
 * and output, and passes samples through unchanged by default. It also builds the modulation
 * tables that ChorusFilter sweeps its delays with.
 */
using System;
using Microsoft.Xna.Framework;

namespace SequencerAndroid
{
	public abstract class Filter
	{
		protected const int MAX_RATE = 51200;
		protected bool _active;
		protected bool _settingsWarning;
		protected int _sampleRate;
		protected double _input;
		protected double _output;
		protected FilterType _filterType;

		public bool Active { get { return _active; } }
		public int SampleRate { get { return _sampleRate; } }
		public FilterType FilterType { get { return _filterType; } }

		public Filter ()
		{
			_sampleRate = 44100;
		}

		public virtual double Next(double value)
		{
			_input = value;
			_output = value;
			return _output;
		}

		public virtual bool Start()
		{
			_active = true;
			return _active;
		}

		public virtual bool Stop()
		{
			_active = false;
			return _active;
		}

		protected static double[] GenerateLookupTable(ModulationType modulationType, int tableSize, double min, double max, double phase)
		{
			int i;
			int phaseInSamples;
			double [] lookupTable = new double[tableSize];
			// Phase in radians becomes a sample offset rounded to nearest; a phase of pi on a
			// 100-entry table shifts by 50.
			phaseInSamples = (int)(phase / (Math.PI * 2) * tableSize + 0.5);
			
			double v;
			double scaler;
			int index;
			for (i = 0; i < tableSize; i++)
			{
				index = (i + phaseInSamples) % tableSize;
				switch (modulationType)
				{
					// Sine maps to 0..1; a four-entry table gives about 0.5, 1, 0.5, 0 before
					// scaling.
					case ModulationType.Sine: v = (Math.Sin((double)index / tableSize * Math.PI * 2) + 1) / 2;
						break;
					// Triangle starts at the midpoint: for an eight-entry table, indexes 0, 2, 4
					// and 6 give 0.5, 1, 0.5 and 0, so it rises in the first quarter, falls
					// through the middle half and rises again.
					case ModulationType.Triangle: v = ((double)index) * 2 / tableSize;
						switch (4 * index / tableSize)
						{
							case 0: v += .5;
								break;
							case 1: case 2: v  = 1.5 - v;
								break;
							case 3: v -= 1.5;
								break;
						}
						break;
					default: v = 0.0;
						break;
				}
				scaler = max - min;
				// Every value is mapped from 0..1 onto min..max; unknown modulation types yield
				// min.
				v = v * scaler + min;
				lookupTable[i] = v;
				v += v < 0 ? -.5 : .5;
			}
			
			return lookupTable;
		}

	}
}
