/*
 * Implements a four-stage resonant lowpass filter whose state is held in scalar fields. Setting
 * Cutoff or Resonance recomputes the coefficients, clears the stage state and switches the filter
 * off when it would have no effect. ModifyCutoff and ModifyResonance recompute the coefficients
 * but keep the state. The state getters expose the nine stage values, and SetState restores them.
 */
using System;

namespace SequencerAndroid
{
	public class ResonantLowpassFilter : Filter
	{
		private bool _cutoffModulation;
		private double _maxRange;
		private double _cutoff;
		private double _resonance;
		private double _inputScale;
		private double _scaledCutoff;
		private double _scaledResonance;
		
		private double _value0;
		private double _value1;
		private double _value2;
		private double _value3;
		
		private double _buffer0;
		private double _buffer1;
		private double _buffer2;
		private double _buffer3;
		private double _buffer4;
		
		private double _f;
		private double _oneMinusF;
		private double _f4;
		private double _fb;

		
		public double Value0 {
			get { return _value0; }
		}
		
		public double Value1 {
			get { return _value1; }
		}
		
		public double Value2 {
			get { return _value2; }
		}
		
		public double Value3 {
			get { return _value3; }
		}
		
		public double Buffer0 {
			get { return _buffer0; }
		}
		
		public double Buffer1 {
			get { return _buffer1; }
		}
		
		public double Buffer2 {
			get { return _buffer2; }
		}
		
		public double Buffer3 {
			get { return _buffer3; }
		}
		
		public double Buffer4 {
			get { return _buffer4; }
		}
		
		public double Cutoff {
			get { return _cutoff; }
			set { SetCutoff(value); }
		}
		
		public double Resonance {
			get { return _resonance; }
			set { SetResonance(value); }
		}
		
		public ResonantLowpassFilter ()
		{
			// _maxRange makes a Cutoff of 100 map to a scaled value just above 1, because 7 +
			// 100/12 = 46/3.
			_maxRange = Math.Pow(2, 46.0 / 3) - 1;
		}
		
		private void SetCutoff(double value)
		{
			ApplyCutoff(value);
			ClearValues ();
			SetActiveStatus();
		}
		
		private void ApplyCutoff(double value)
		{
			_cutoff = value;
			// Each 12 units of cutoff doubles the scaled value: 100 gives 2^(46/3) / (2^(46/3) -
			// 1), which is about 1.0, and 88 gives about 0.5.
			_scaledCutoff = Math.Pow (2, 7 + _cutoff/12)/_maxRange;
			SetCoefficients ();
		}
		
		private void SetCoefficients()
		{
			//resonant lowpass filter coefficient calculation
			_f = _scaledCutoff * 1.16;
			_fb = _scaledResonance * (1.0 - 0.15 * _f * _f);
			_f4 = _f * _f * (_f * _f);
			_inputScale = _f4 * 0.35013;
			_oneMinusF = 1 - _f;
		}
		
		private void ClearValues()
		{
			_value0 = 0;
			_value1 = 0;
			_value2 = 0;
			_value3 = 0;
			_buffer0 = 0;
			_buffer1 = 0;
			_buffer2 = 0;
			_buffer3 = 0;
			_buffer4 = 0;
		}
		
		private void SetResonance(double value)
		{
			ApplyResonance(value);
			ClearValues();
			SetActiveStatus();
		}
		
		private void ApplyResonance(double value)
		{
			_resonance = value;
			// Resonance from 0 to 100 maps linearly onto 0 to 4, so a value of 50 gives 2.0.
			_scaledResonance = (_resonance/100) * 4.0;
			SetCoefficients ();
		}
		
		public void SetState(double value0, double value1, double value2, double value3, double buffer0, double buffer1, double buffer2, double buffer3, double buffer4)
		{
			_value0 = value0;
			_value1 = value1;
			_value2 = value2;
			_value3 = value3;
			_buffer0 = buffer0;
			_buffer1 = buffer1;
			_buffer2 = buffer2;
			_buffer3 = buffer3;
			_buffer4 = buffer4;
		}
		
		public override double Next (double input)
		{
			if (_active) {
				// The last stage's output, scaled by _fb, is subtracted from the input as
				// resonance feedback. The four stages then run in order, and each combines its new
				// input, 0.3 times its previous input held in the matching _value field, and its
				// own last output times 1 - f. The final stage's output is doubled.
				input = (input - _buffer4 * _fb) * _inputScale;
				_buffer1 = input + 0.3 * _value0 + _oneMinusF * _buffer1;
				_value0 = input;
				_buffer2 = _buffer1 + 0.3 * _value1 + _oneMinusF * _buffer2;
				_value1 = _buffer1;
				_buffer3 = _buffer2 + 0.3 * _value2 + _oneMinusF * _buffer3;
				_value2 = _buffer2;
				_buffer4 = _buffer3 + 0.3 * _value3 + _oneMinusF * _buffer4;
				_value3 = _buffer3;
				return _buffer4 * 2;
			} 
			return input;
		}
		
		private void SetActiveStatus()
		{
			// A cutoff of exactly 100 with zero resonance is treated as a pass-through, so Next
			// returns its input unchanged.
			if(_cutoff == 100 && _resonance == 0){
				_active = false;
			}
			else _active = true;
		}
		
		public override bool Start()
		{
			ClearValues ();
			
			if(_cutoff == 100 && _resonance == 0){
				_active = false;
			}
			else _active = true;
			
			return _active;
		}
		
		public void ModifyCutoff(double value)
		{
			ApplyCutoff(value);
			SetActiveStatus();
		}
		
		public void ModifyResonance(double value)
		{
			ApplyResonance(value);
			SetActiveStatus();
		}
	}
}
