/*
 * Applies fold-back distortion: samples within a clip level pass through and larger ones are
 * reflected back inside the band, with the filter active only when Threshold lies in (0, 1].
 */
using System;

namespace SequencerAndroid
{
	public class DistortionFilter : Filter
	{
		private const double MIN_VALUE = 0.0;
		private const double MAX_VALUE = 1.0;
		private double _threshold = MIN_VALUE;
		private double _scaledThreshold  = MAX_VALUE;
		private double _thresholdTimesFour;
		private double _thresholdTimesTwo;
		public double Threshold { get{ return _threshold; } set { SetThreshold(value); } }

		public DistortionFilter()
		{
			_threshold = MIN_VALUE;
			_scaledThreshold  = MAX_VALUE;
			_active = false;
		}

		public override double Next(double value)
		{
			if (_active) {
				if (((value > 0) ? value : -value) <= _scaledThreshold) {
					return value;
				} else {
					// Folds the excess as a triangle wave of period four times the level; with
					// level 0.5, 0.7 becomes 0.3 and -0.7 becomes -0.3.
					return Math.Abs(Math.Abs((value - _scaledThreshold) % _thresholdTimesFour) - _thresholdTimesTwo) - _scaledThreshold;
				}			
			} else {
				return value;
			}

		}

		private double FAbs(double value)
		{
			return (value > 0) ? value: -value;
		}

		private void SetThreshold(double value)
		{
			if (value > MIN_VALUE && value <= MAX_VALUE) {
				_threshold = value;
				// A higher Threshold gives a lower clip level, e.g. 0.8 clips at 0.2.
				_scaledThreshold = 1 - _threshold;
				// A zero level would make the modulo in Next divide by zero and return NaN.
				if (_scaledThreshold == 0)
					_scaledThreshold = 0.01;	// bump 0.0 a little
				_thresholdTimesFour = _scaledThreshold * 4;
				_thresholdTimesTwo = _scaledThreshold * 2;
				_active = true;
			} else {
				// Values outside (0, 1], including 0, reset to the off state.
				_threshold = MIN_VALUE;
				_scaledThreshold = MAX_VALUE;
				_active = false;
			}
		}
	}
}
