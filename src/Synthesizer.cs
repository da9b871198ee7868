/*
 * Mixes three wavetable oscillators into one sample stream, shaped by an envelope and optionally
 * modulated by an LFO, and manages the audio caches that hold that stream. The constructor builds
 * the oscillators and LFOs in name-keyed dictionaries and aliases them into fields.
 * SetOscillatorActive, SetLfoActive and ApplyLfoTargets set the counts and flags that ReadNext
 * reads, so they must run before ReadNext gives the intended mix. Invalidate, ClearCache and
 * UpdateCacheStatus share the _cacheInvalidated flag with the unshifted cache and the per-shift
 * caches, all sized from the envelope duration.
 */
using System.Collections.Generic;

namespace SequencerAndroid
{
	public class Synthesizer
	{
		const int MAX_GATE_TIME = 2000;
		const int MAX_RELEASE = 500;
		const int MAX_DURATION = 2500;
		
		bool _generatedAudioData;
		/// <summary>
		/// Set by Invalidate and recomputed by UpdateCacheStatus; ClearCache does its clearing work
		/// only while it is true.
		/// </summary>
		bool _cacheInvalidated;

		double _amplitude;
		double _sampleValue;

		Envelope _envelope;
		
		LowFrequencyOscillator _lfo1;
		LowFrequencyOscillator _lfo2;
		WaveTableOscillator _oscillator1;
		WaveTableOscillator _oscillator2;
		WaveTableOscillator _oscillator3;
		
		Dictionary<string, LowFrequencyOscillator> _lowFrequencyOscillators;
		Dictionary<string, WaveTableOscillator> _oscillators;

		StreamSettings _streamSettings;

		/// <summary>
		/// Cache for shift 0; shifted variants live in _shiftedAudioCache, keyed by a nonzero
		/// shift.
		/// </summary>
		AudioCache _audioCache;
		LowFrequencyOscillator _amplitudeModulationOscillator;
		Dictionary<int, AudioCache> _shiftedAudioCache;
		bool _amplitudeModulation;

		/// <summary>
		/// Both counts change only in SetLfoActive and SetOscillatorActive, not when an Active flag
		/// is set directly.
		/// </summary>
		int _activeLfoCount;
		int _activeOscillatorCount;
		
		public string PresetName {get;set;}
		public bool BlockCache {get;set;}
		
		public bool CacheInvalidated {
			get { return _cacheInvalidated; }
		}
		
		public bool GeneratedAudioData {
			get { return _generatedAudioData; }
		}
		
		public int ActiveLfoCount {
			get { return _activeLfoCount; }
		}
		
		public int ActiveOscillatorCount {
			get { return _activeOscillatorCount; }
		}
		
		public static int MaxDuration {
			get { return MAX_DURATION; }
		}
		
		
		
		public StreamSettings StreamSettings {
			get { return _streamSettings; }
			set { SetStreamSettings(value); }
		}
		
		public Envelope Envelope {
			get { return _envelope; }
			set { SetEnvelope(value); }
		}
		
		
		
		public AudioCache AudioCache {
			get { return _audioCache; }
			set { _audioCache = value; }
		}
		
		public LowFrequencyOscillator Lfo1 {
			get { return _lfo1; }
			set { _lfo1 = value; }
		}
		
		public WaveTableOscillator Oscillator1 {
			get { return _oscillator1; }
			set { _oscillator1 = value; }
		}

		public WaveTableOscillator Oscillator2 {
			get { return _oscillator2; }
			set { _oscillator2 = value; }
		}

		public WaveTableOscillator Oscillator3 {
			get { return _oscillator3; }
			set { _oscillator3 = value; }
		}

		public Dictionary<int, AudioCache> ShiftedAudioCache {
			get { return _shiftedAudioCache; }
			set { _shiftedAudioCache = value; }
		}

		public Dictionary<string, WaveTableOscillator> Oscillators {
			get { return _oscillators; }
			set { _oscillators = value; }
		}
		
		public Dictionary<string, LowFrequencyOscillator> LowFrequencyOscillators {
			get { return _lowFrequencyOscillators; }
			set { _lowFrequencyOscillators = value; }
		}



		public Synthesizer ()
		{
			_generatedAudioData = false;
			_cacheInvalidated = false;

			_envelope = new Envelope();
			
			_lowFrequencyOscillators = new Dictionary<string, LowFrequencyOscillator>();
			_oscillators = new Dictionary<string, WaveTableOscillator>();
			_shiftedAudioCache = new Dictionary<int, AudioCache>();

			_streamSettings = new StreamSettings();
			_streamSettings.SampleRate = 44100;
			// Matches 44100 samples per second at 2 bytes per sample: 44100 × 2 / 1000 = 88.2. The
			// cache sizes divide by 2.0 to turn bytes back into samples.
			_streamSettings.BytesPerMillisecond = 88.2;

			_audioCache = new AudioCache();
			// Gives the cache its range for the starting envelope; ApplyPreset and the sliders
			// only change the envelope's values.
			SetEnvelope(_envelope);
			
			
			AddOscillator("Osc 1");
			AddOscillator("Osc 2");
			AddOscillator("Osc 3");
			
			_oscillators["Osc 1"].Frequency = 130.81;
			_oscillators["Osc 2"].Frequency = 130.81;
			_oscillators["Osc 3"].Frequency = 261.63;

			_oscillators["Osc 1"].Detune = -3;
			_oscillators["Osc 2"].Detune = 3;			
			
			
			// ReadNext reads these fields, while the active count is taken from the dictionary, so
			// both must refer to the same objects.
			_oscillator1 = _oscillators["Osc 1"];
			_oscillator2 = _oscillators["Osc 2"];
			_oscillator3 = _oscillators["Osc 3"];


			AddLowFrequencyOscillator("LFO 1");
			AddLowFrequencyOscillator("LFO 2");

			_lowFrequencyOscillators["LFO 1"].Amount = 0.2;
			_lowFrequencyOscillators["LFO 1"].Rate = 0.5;
			_lowFrequencyOscillators["LFO 1"].WaveType = WaveType.Sine;
			_lowFrequencyOscillators["LFO 2"].Amount = 0.2;
			_lowFrequencyOscillators["LFO 2"].Rate = 0.5;
			_lowFrequencyOscillators["LFO 2"].WaveType = WaveType.Sine;

			_lfo1 = _lowFrequencyOscillators["LFO 1"];
			_lfo2 = _lowFrequencyOscillators["LFO 2"];

			// Stays 0 until SetOscillatorActive runs, so ReadNext does no averaging before then.
			_activeOscillatorCount = 0;
		}



		/// <summary>
		/// A name that is already present is ignored, so the existing oscillator is kept.
		/// </summary>
		void AddOscillator(string name)
		{
			if (!_oscillators.ContainsKey(name))
			{
				WaveTableOscillator oscillator = new WaveTableOscillator(name);
				_oscillators.Add (oscillator.Name, oscillator);
			}
		}

		void AddLowFrequencyOscillator(string name)
		{
			if (!_lowFrequencyOscillators.ContainsKey(name))
			{
				LowFrequencyOscillator lfo = new LowFrequencyOscillator(name);
				_lowFrequencyOscillators.Add(lfo.Name, lfo);
			}
		}

		void SetStreamSettings(StreamSettings value)
		{
			_streamSettings = value;
		}

		void SetEnvelope(Envelope value)
		{
			_envelope = value;
			_generatedAudioData = false;
			// Takes the last sample index, not the count: a 1000 ms envelope gives 88200 bytes / 2
			// = 44100 samples, so the range is 0 to 44099.
			_audioCache.Initialize(0, (int)((_envelope.Duration * _streamSettings.BytesPerMillisecond) / 2.0) - 1);
		}



		public void AddShiftedAudioData(int shift)
		{
			// A shift that already has a cache keeps it, even if the envelope duration has
			// changed.
			if (!_shiftedAudioCache.ContainsKey(shift))
			{		
				_shiftedAudioCache.Add(shift, new AudioCache(0, (int)((_envelope.Duration * _streamSettings.BytesPerMillisecond) / 2.0) - 1));
			}
		}

		/// <summary>
		/// Every call advances the envelope by one step. LFO 1 advances only while it is active,
		/// and LFO 2 is never advanced here.
		/// </summary>
		public double ReadNext()
		{
			_amplitude = _envelope.GetNextAmplitude();
			_sampleValue = 0.0;

			if (_activeLfoCount > 0 && _lfo1.Active)
				_lfo1.GetNextIncrementalValue();

			if (_oscillator1.Active)
				_sampleValue += _oscillator1.GetNextIncrementalValue();
	
			if (_oscillator2.Active)
				_sampleValue += _oscillator2.GetNextIncrementalValue();

			if (_oscillator3.Active)
				_sampleValue += _oscillator3.GetNextIncrementalValue();

			
			// Averages the active oscillators: outputs 0.5 and 0.3 with a count of 2 give 0.4.
			if (_activeOscillatorCount > 0)
				_sampleValue /= _activeOscillatorCount;

			// Scales the sample by (1 + 2 × Output): an LFO output of 0.25 makes it 1.5 times
			// louder.
			if (_amplitudeModulation)
				_sampleValue += (_amplitudeModulationOscillator.Output * 2.0) * _sampleValue;

			return _amplitude * _sampleValue;
		}

		/// <summary>
		/// An unknown name changes no oscillator, but the count is still rebuilt from all the
		/// oscillators.
		/// </summary>
		public void SetOscillatorActive(string name, bool active)
		{
			if (_oscillators.ContainsKey(name))
				_oscillators[name].Active = active;

			_activeOscillatorCount = 0;
			foreach (WaveTableOscillator oscillator in _oscillators.Values)
			{
				if(oscillator.Active)
					_activeOscillatorCount++;
			}
		}

		public void SetLfoActive(string name, bool active)
		{
			if (_lowFrequencyOscillators.ContainsKey(name))
				_lowFrequencyOscillators[name].Active = active;

			int numberLfoActive = 0;
			foreach (LowFrequencyOscillator lfo in _lowFrequencyOscillators.Values)
			{
				if(lfo.Active)
					numberLfoActive++;
			}

			_activeLfoCount = numberLfoActive;
		}

		/// <summary>
		/// The index follows the dictionary's enumeration order; a negative or out-of-range index
		/// returns null.
		/// </summary>
		public WaveTableOscillator GetOscillatorByIndex(int oscillatorIndex)
		{
			int checkCount = 0;
			foreach (WaveTableOscillator oscillator in _oscillators.Values)
			{
				if (checkCount == oscillatorIndex)
					return oscillator;
				checkCount++;
			}
			return null;
		}
		
		public void Invalidate()
		{
			_cacheInvalidated = true;
			
			_audioCache.Invalidate();
			// Every shifted cache is marked along with the main one.
			foreach (int key in _shiftedAudioCache.Keys)
				_shiftedAudioCache[key].Invalidate();
		}

		public void ClearCache(int shift)
		{
			if (_cacheInvalidated)
			{
				// This is the sample count, one more than the last index that SetEnvelope passes.
				int cacheLength = (int)((_envelope.Duration * _streamSettings.BytesPerMillisecond) / 2.0);

				if (shift == 0)
				{
					_audioCache.Clear();
					_audioCache.SetCacheLength(cacheLength);
					_audioCache.BlockCache(true);
				}
				else
				{
					// A nonzero shift that has no cache is skipped.
					if(_shiftedAudioCache.ContainsKey(shift))
					{
						_shiftedAudioCache[shift].Clear();
						_shiftedAudioCache[shift].SetCacheLength(cacheLength);
						_shiftedAudioCache[shift].BlockCache(true);
					}
				}
			}

			// Set even when nothing was cleared.
			BlockCache = true;
		}

		/// <summary>
		/// Replaces the main cache with a new instance and adds caches for shifts −12 to 12,
		/// skipping 0, so there are at most 24 shifted entries.
		/// </summary>
		void InitializeFullCache()
		{
			_audioCache = new AudioCache();
			for (int i = -12; i <= 12; i++)
			{
				if(i != 0 && !_shiftedAudioCache.ContainsKey(i))
					_shiftedAudioCache.Add (i, new AudioCache());
			}
		}

		public void UpdateCacheStatus()
		{
			bool cacheValid = true;
			
			if (_audioCache.CacheInvalidated)
				cacheValid = false;
			
			// Stops at the first invalidated shifted cache, since one is enough to set the flag.
			foreach (int key in _shiftedAudioCache.Keys)
			{
				if (_shiftedAudioCache[key].CacheInvalidated)
				{
					cacheValid = false;
					break;
				}
			}
			
			_cacheInvalidated = !cacheValid;
		}

		public void ApplyLfoTargets()
		{
			// Both modulations are reset first so each is left on only when an active LFO 1
			// targets it.
			_amplitudeModulation = false;
			foreach (WaveTableOscillator oscillator in _oscillators.Values)
				oscillator.FrequencyModulation = false;

			foreach (WaveTableOscillator oscillator in _oscillators.Values)
			{
				foreach (LowFrequencyOscillator lfo in _lowFrequencyOscillators.Values)
				{
					// Only the LFO named "LFO 1" is applied, so the target of LFO 2 has no effect
					// here.
					if (lfo.Active && lfo.Name == "LFO 1")
					{
						switch (lfo.Target)
						{ 
							case LfoTarget.None:
								break;
							// Volume and Pitch each clear the other's modulation, so at most one
							// of them is left on.
							case LfoTarget.Volume:
								_amplitudeModulationOscillator = lfo;
								oscillator.FrequencyModulation = false;
								_amplitudeModulation = true;
								break;
							case LfoTarget.Pitch:
								// Each oscillator takes the same LFO, so a Pitch target modulates
								// all three oscillators.
								oscillator.FrequencyModulationOscillator = lfo;
								oscillator.FrequencyModulation = true;
								_amplitudeModulation = false;
								break;
							default:
								break;
						}
					}
				}
			}
		}
	}
}
