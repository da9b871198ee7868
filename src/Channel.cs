/*
 * Holds one sequencer column's state: its bars of steps, a sample or synth sound source, a filter
 * chain and mixer flags. The owning Sequence, set through Parent, supplies the steps-per-bar count
 * that GetStepAtIndex uses to turn a flat step index into a bar and a step. ApplyPreset copies a
 * preset's envelope, oscillator, LFO and filter values into the channel's own Synthesizer and
 * FilterChain.
 */
namespace SequencerAndroid
{
	#region - references -
	
	using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

	#endregion
	
	//  Channel maintains a mixtures of unit elements and references to others.  Channels are referenced in a list
	//  by Sequence and begin on the left at Index 0.
	public class Channel
	{
		#region - instance variables -

		int _index;
		float _volume;
		Preset _queuedPreset;
		FilterChain _filterChain;
		SoundMode _soundMode;
		SoundSample _sample;
		Synthesizer _synthesizer;
		List<Bar> _bars;
		
		#endregion - instance variables -
		
		#region - constructor -

		/// <summary>
		/// Starts in sample mode at full volume with an empty bar list and starts its filter chain,
		/// so a Channel built through either constructor has a started chain.
		/// </summary>
		public Channel()
		{
			_soundMode = SoundMode.Sample;
			_bars = new List<Bar>();
			_volume = 1.0F;
			_synthesizer = new Synthesizer();
			_filterChain = new FilterChain();
			_filterChain.Start();
		}
		/// <summary>
		/// Chaining to this() creates _bars before AddBar runs. Each added bar starts with no
		/// steps, so GetStepAtIndex returns null until steps are added.
		/// </summary>
		public Channel(int barCount, int index) : this()
		{
			_index = index;
			for (int i = 0; i < barCount; i++)
			{
				AddBar();
			}
		}
		
		#endregion - constructor -

		#region - properties -

		public bool Active { get; set; }
		public bool EditMode { get; set; }
		public bool Mute { get; set; }
		public bool Solo { get; set; }

		public int Index { get { return _index; } }
		public float Volume
		{
			get { return _volume; }
			set { SetVolume(value); }
		}
		public string SampleName { get; set; }
		
		public FilterChain FilterChain { get { return _filterChain; } }
		public Sequence Parent { get; set; }
		public SoundMode SoundMode
		{
			get { return _soundMode; }
			set { _soundMode = value; }
		}
		public SoundSample SoundSample
		{
			get { return _sample; }
			set { SetSample(value); }
		}
		public Synthesizer Synthesizer
		{
			get { return _synthesizer; }
			set { _synthesizer = value; }
		}
		public List<Bar> Bars
		{
			get { return _bars; }
			set { _bars = value; }
		}

		#endregion - properties -

		#region - setter methods -

		/// <summary>
		/// Pushes the sample into every step that exists at this moment; steps added to a bar later
		/// are not touched by this setter.
		/// </summary>
		void SetSample(SoundSample value)
		{
			_sample = value;
			for (int i = 0; i < _bars.Count; i++)
			{
				for (int j = 0; j < _bars[i].Steps.Count; j++)
				{
					_bars[i].Steps[j].Sample = _sample;
				}
			}
		}
		void SetVolume(float value)
		{
			_volume = value;
		}

		#endregion - setter methods -
		
		#region - methods -
		
		public void AddBar()
		{
            _bars.Add(new Bar());
		}
		/// <summary>
		/// Splits a flat index using Parent.StepCount, so Parent must be set first. With 16 steps
		/// per bar, index 37 gives bar 37 / 16 = 2 and step 37 - 32 = 5. It returns null instead of
		/// throwing when that bar or step does not exist.
		/// </summary>
		public Step GetStepAtIndex(int index)
		{
			Step step = null;

			int barNumber = index / (Parent.StepCount);
			int stepNumber = index - ((barNumber) * (Parent.StepCount));
			
			if ((barNumber < _bars.Count) && (_bars.Count > 0))
			{
				Bar bar = _bars[barNumber];
				if ((stepNumber < bar.Steps.Count) && (bar.Steps.Count > 0))
				{
					step = bar.Steps[stepNumber];
				}
			}
			return step;
		}
		/// <summary>
		/// Swaps the chain that the FilterChain property and ApplyPreset use; the chain started by
		/// the constructor is no longer referenced by this channel.
		/// </summary>
		public void SetFilterChain(FilterChain value)
		{
			_filterChain = value;
		}
		/// <summary>
		/// Writes into whichever Synthesizer and FilterChain the channel holds now, so a later
		/// SetFilterChain or Synthesizer assignment leaves these values behind. It relies on the
		/// synthesizer having entries named Osc 1 to Osc 3 and LFO 1.
		/// </summary>
		public void ApplyPreset(Preset preset)
		{
			//  Amp envelope
			_synthesizer.Envelope.Attack = preset.Envelope.Attack;
			_synthesizer.Envelope.Decay = preset.Envelope.Decay;
			_synthesizer.Envelope.Sustain = preset.Envelope.Sustain;
			_synthesizer.Envelope.Release = preset.Envelope.Release;
			_synthesizer.Envelope.GateTime = preset.Envelope.GateTime;

			//  Osc 1
			_synthesizer.Oscillators["Osc 1"].Unison = preset.Oscillator1.Unison;
			_synthesizer.Oscillators["Osc 1"].WaveType = preset.Oscillator1.WaveType;
			_synthesizer.Oscillators["Osc 1"].Detune = preset.Oscillator1.Detune;
			_synthesizer.Oscillators["Osc 1"].Frequency = preset.Oscillator1.Frequency;
			_synthesizer.SetOscillatorActive("Osc 1", preset.Oscillator1.Active);
			
			//  Osc 2
			_synthesizer.Oscillators["Osc 2"].Unison = preset.Oscillator2.Unison;
			_synthesizer.Oscillators["Osc 2"].WaveType = preset.Oscillator2.WaveType;
			_synthesizer.Oscillators["Osc 2"].Detune = preset.Oscillator2.Detune;
			_synthesizer.Oscillators["Osc 2"].Frequency = preset.Oscillator2.Frequency;
			_synthesizer.SetOscillatorActive("Osc 2", preset.Oscillator2.Active);

			//  Osc 3
			_synthesizer.Oscillators["Osc 3"].Unison = preset.Oscillator3.Unison;
			_synthesizer.Oscillators["Osc 3"].WaveType = preset.Oscillator3.WaveType;
			_synthesizer.Oscillators["Osc 3"].Detune = preset.Oscillator3.Detune;
			_synthesizer.Oscillators["Osc 3"].Frequency = preset.Oscillator3.Frequency;
			_synthesizer.SetOscillatorActive("Osc 3", preset.Oscillator3.Active);
			
			//  LFO 1
			_synthesizer.LowFrequencyOscillators["LFO 1"].WaveType = preset.Lfo1.WaveType;
			_synthesizer.LowFrequencyOscillators["LFO 1"].Amount = preset.Lfo1.Amount;
			_synthesizer.LowFrequencyOscillators["LFO 1"].Delay = preset.Lfo1.Delay;
			_synthesizer.LowFrequencyOscillators["LFO 1"].Rate = preset.Lfo1.Rate;
			_synthesizer.LowFrequencyOscillators["LFO 1"].Target = preset.Lfo1.Target;
			_synthesizer.SetLfoActive("LFO 1", preset.Lfo1.Active);
			// ApplyLfoTargets runs only after LFO 1's target and active flag have been set from
			// the preset.
			_synthesizer.ApplyLfoTargets();
			
			//  Filter
			_filterChain.LowpassFilter.Cutoff = preset.Filter.Cutoff;
			_filterChain.LowpassFilter.Resonance = preset.Filter.Resonance;
			_filterChain.DistortionFilter.Threshold = preset.Filter.Distortion;

			//  Synthesizer
			_synthesizer.PresetName = preset.Name;
			// Invalidate comes last, after the preset name, once every envelope, oscillator, LFO
			// and filter value is in place.
			_synthesizer.Invalidate();
		}
		
		#endregion - methods -
	}
}
