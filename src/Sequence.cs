/*
 * Holds a step-sequencer pattern: an ordered list of channels, each made of bars of steps, plus
 * tempo, name, a solo flag and an optional locked loop. The bar-count and step-count setters
 * resize every existing channel in place and then refresh the cached total step count, so channel
 * grids follow BarCount × StepCount. Steps are addressed either per bar or by one flat index that
 * runs across all bars. LoadXml and GetXml convert a sequence to and from one XML layout with
 * matching element names. Copy builds a new sequence the same way LoadXml does: it sets the
 * dimensions first, then adds channels and fills them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;
using System.Xml.Linq;
namespace SequencerAndroid
{
	public class Sequence
	{
		/// <summary>
		/// Upper limit enforced by AddChannel: once seven channels exist, further AddChannel calls
		/// do nothing.
		/// </summary>
		private const int MAX_CHANNELS = 7;
		/// <summary>
		/// Not checked anywhere in this class; RemoveChannel can empty the list.
		/// </summary>
		private const int MIN_CHANNELS = 1;
		
		/// <summary>
		/// Inclusive range accepted by SetStepCount; a value outside 3..5 is ignored and the old
		/// step count stays.
		/// </summary>
		private const int MAX_STEP_COUNT = 5;
		private const int MIN_STEP_COUNT = 3;
		
		private List<Channel> _channels;
		private int _barCount;
		private int _stepCount;
		private int _tempo;
		/// <summary>
		/// Cached product of bar count and step count, rebuilt by CalculateTotalSteps;
		/// serialization, loading and copying use it as the number of flat step indexes per
		/// channel.
		/// </summary>
		private int _totalSteps;
		/// <summary>
		/// Set only through Lock and cleared by Unlock; GetXml writes it as the single loop
		/// element.
		/// </summary>
		private Loop _lockLoop;
		
		public bool SoloMode { get; set; }
		public int BarCount {
			get { return _barCount; }
			set { SetBarCount(value); }
		}
		public int StepCount {
			get { return _stepCount; }
			set { SetStepCount(value); }
		}
		public int TotalSteps
		{
			get { return _totalSteps; }
		}
		public int Tempo {
			get { return _tempo; }
			set { SetTempo(value); }
		}
		public string Name { get; set; }
		public Loop LockLoop
		{
			get { return _lockLoop; }
		}
		public List<Channel> Channels {
			get { return _channels; }
			// Replaces the list as given, without resizing its channels or setting their Parent.
			set { _channels = value; }
		}
		
		public Sequence ()
		{
			
			// Bar and step counts stay 0 here, so TotalSteps is 0 until the setters run.
			_channels = new List<Channel> ();
		}
		
		/// <summary>
		/// Stores the dimensions directly, bypassing the setters' checks; no channels exist yet, so
		/// nothing needs resizing.
		/// </summary>
		public Sequence (int barCount, int stepCount) : this()
		{
			_barCount = barCount;
			_stepCount = stepCount;
			CalculateTotalSteps ();
		}
		
		// adjusts bar counts, must be called when bar count or step count changes
		private void CalculateTotalSteps ()
		{
			// For example, 4 bars of 4 steps gives 16 flat step indexes, 0 through 15.
			_totalSteps = _barCount * _stepCount;
		}
		
		/// <summary>
		/// Stores the value without a range check, then brings every channel to that many bars by
		/// removing or appending bars at the end.
		/// </summary>
		private void SetBarCount (int value)
		{
			_barCount = value;
			
			for (int i = 0; i < _channels.Count; i++) {
				Channel channel = _channels [i];
				
				// trim excess bars
				if (channel.Bars.Count > _barCount) {
					// The Count > 0 guard stops the loop on an empty list when the new bar count
					// is negative.
					while (channel.Bars.Count > _barCount && channel.Bars.Count > 0) {
						channel.Bars.RemoveAt (channel.Bars.Count - 1);
					}
				}
				// add bars
				else if (channel.Bars.Count < _barCount) {
					while (channel.Bars.Count < _barCount) {
						channel.AddBar ();
						
						// AddBar appends, so the new bar is the last one; it gets _stepCount fresh
						// steps so that its length matches the other bars.
						Bar newBar = channel.Bars [channel.Bars.Count - 1];
						
						for (int j = 0; j < _stepCount; j++) {
							newBar.Steps.Add (new Step ());
						}
					}
					
					// reset sound sample to make sure sequence cache is updated
					channel.SoundSample = channel.SoundSample;
				}
			}
			
			// Runs after the channels are resized, so TotalSteps reflects the new bar count, e.g.
			// shrinking from 4 to 2 bars with 4 steps gives 8.
			CalculateTotalSteps ();
		}
		
		/// <summary>
		/// Resizes every bar of every channel only when the value differs from the current count
		/// and lies within 3..5; otherwise nothing changes except the TotalSteps recalculation.
		/// </summary>
		private void SetStepCount (int value)
		{
			if (_stepCount != value && value >= MIN_STEP_COUNT && value <= MAX_STEP_COUNT) {
				_stepCount = value;
				
				for (int i = 0; i < _channels.Count; i++) {
					Channel channel = _channels [i];
					
					for (int j = 0; j < channel.Bars.Count; j++) {
						Bar bar = channel.Bars [j];
						
						// trim excess steps
						if (bar.Steps.Count > _stepCount) {
							// Steps are removed from the end of each bar, so steps at lower
							// positions keep their settings.
							while (bar.Steps.Count > _stepCount && bar.Steps.Count > 0) {
								bar.Steps.RemoveAt (bar.Steps.Count - 1);
							}
						}
						// add steps
						else if (bar.Steps.Count < _stepCount) {
							while (bar.Steps.Count < _stepCount) {
								bar.Steps.Add (new Step ());
							}
						}
					}
				}
			}
			
			// Runs even when the value was rejected, which leaves TotalSteps unchanged in that
			// case.
			CalculateTotalSteps ();
		}
		
		private void SetTempo (int value)
		{
			_tempo = value;
		}
		
		// loop to lock to, must be set after created
		public void Lock (Loop loop)
		{
			// A null argument is ignored, so Unlock is the only way to clear the lock.
			if (loop != null) {
				_lockLoop = loop;
			}
		}
		
		// unlocks sequence to be playable
		public void Unlock ()
		{
			_lockLoop = null;
		}
		
		// appends new channel to sequence
		public void AddChannel ()
		{
			if (_channels.Count < MAX_CHANNELS) {
				// The channel's position in the list at creation is passed in, together with the
				// current bar count; each of its bars then gets _stepCount new steps.
				Channel channel = new Channel (_barCount, _channels.Count);
				
				foreach (Bar bar in channel.Bars) {
					for (int j = 0; j < _stepCount; j++) {
						bar.Steps.Add (new Step ());
					}
				}
				
				// Parent links the channel back to this sequence; RemoveChannel clears it again.
				channel.Parent = this;
				
				_channels.Add (channel);
			}
		}
		
		// removes channel from sequence and adjusts indexes appropiately
		public void RemoveChannel (int channelIndex)
		{
			// An index at or past the end is ignored; later channels shift down one place in the
			// list.
			if (_channels.Count > channelIndex) {
				_channels [channelIndex].Parent = null;
				_channels.RemoveAt (channelIndex);
			}
		}
		
		// resets all steps to inactive and default values
		public void ResetSteps ()
		{
			// Applies the same defaults (inactive, shift 0, volume 1.0) to every step in every
			// channel.
			for (int i = 0; i < _channels.Count; i++) {
				Channel channel = _channels [i];
				
				for (int j = 0; j < channel.Bars.Count; j++) {
					Bar bar = channel.Bars [j];
					
					for (int k = 0; k < bar.Steps.Count; k++) {
						bar.Steps [k].Active = false;
						bar.Steps [k].Shift = 0;
						bar.Steps [k].Volume = 1.0f;
					}
				}
			}
		}
		
		/// <summary>
		/// Resets only the steps whose flat index lies in the inclusive range startIndex..endIndex,
		/// counted separately for each channel. With 4 steps per bar, a range of 4 to 7 resets all
		/// of bar 1.
		/// </summary>
		public void ResetSteps (int startIndex, int endIndex)
		{
			for (int i = 0; i < _channels.Count; i++) {
				Channel channel = _channels [i];
				
				// Restarts at 0 for each channel, so the range selects the same step positions in
				// every channel.
				int index = 0;
				
				for (int j = 0; j < channel.Bars.Count; j++) {
					Bar bar = channel.Bars [j];
					
					for (int k = 0; k < bar.Steps.Count; k++) {
						if (index >= startIndex && index <= endIndex) {
							bar.Steps [k].Active = false;
							bar.Steps [k].Shift = 0;
							bar.Steps [k].Volume = 1.0f;
						}
						
						index++;
					}
				}
			}
		}
		
		// xml parsing
		public static Sequence LoadXml (string xml)
		{
			Sequence sequence = new Sequence ();
			
			var reader = XmlReader.Create (new StringReader (xml));
			var doc = XDocument.Load (reader);
			
			// load sequence values			
			var sequenceElement = doc.Element ("sequence");
			
			sequence.Name = sequenceElement.Element ("name").Value;
			// Dimensions are set before any channel is added, so the setters only store values
			// here, and AddChannel later builds each channel at the right size. The step count is
			// only accepted within 3..5; otherwise it stays 0 and TotalSteps becomes 0.
			sequence.Tempo = GetInt (sequenceElement.Element ("tempo").Value, 120);
			sequence.BarCount = GetInt (sequenceElement.Element ("bar-count").Value, 4);
			sequence.StepCount = GetInt (sequenceElement.Element ("step-count").Value, 4);
			
			var channelsElement = sequenceElement.Elements ("channels");
			var channelsList = channelsElement.Elements ("channel");
			
			int channelIndex = 0;			
			
			// create and load channels from values			
			foreach (XElement channelElement in channelsList) {
				sequence.AddChannel ();
				
				// Missing mute or solo elements read as "" through GetValue and count as false;
				// only the text "1" means true.
				sequence.Channels [channelIndex].Mute = GetValue (channelElement, "mute") == "1";
				sequence.Channels [channelIndex].Solo = GetValue (channelElement, "solo") == "1";
				sequence.Channels [channelIndex].Volume = GetFloat (GetValue (channelElement, "volume"), 1.0f);
				
				// A single soloed channel is enough to put the whole sequence in solo mode.
				if (sequence.Channels [channelIndex].Solo) {
					sequence.SoloMode = true;
				}
				
				string sampleName = channelElement.Element ("sample-name").Value;
				
				// sound samples need to be loaded first, typically done in game assets load before any xml attempts to load
				if (SequencerAssets.SoundSamples.ContainsKey (sampleName)) {
					// An unknown sample name leaves SoundSample unset, but SampleName still keeps
					// the name from the XML.
					sequence.Channels [channelIndex].SoundSample = SequencerAssets.SoundSamples [sampleName];
				}
				
				sequence.Channels [channelIndex].SampleName = sampleName;
				
				var stepsElement = channelElement.Elements ("steps");
				var stepsList = stepsElement.Elements ("step");
				
				int stepIndex = 0;
				
				foreach (XElement stepElement in stepsList) {
					// stops step building when it hits max size, for when shortening step count
					if (stepIndex < sequence.TotalSteps) {
						Step step = sequence.Channels [channelIndex].GetStepAtIndex (stepIndex);
						
						step.Active = stepElement.Element ("active").Value == "1";
						step.Shift = GetInt (stepElement.Element ("shift").Value, 0);
						step.Volume = GetFloat (stepElement.Element ("volume").Value, 1.0f);
					
						stepIndex++;
					}
				}
				
				// synth must be built after samples
				var soundModeElement = channelElement.Element ("sound-mode");
				
				if (soundModeElement != null) {
					int soundModeValue = GetInt (soundModeElement.Value, 0);
					
					// The integer is cast to the enum without checking; a value that is not a
					// defined member is still stored.
					sequence.Channels [channelIndex].SoundMode = (SoundMode)Enum.ToObject (typeof(SoundMode), soundModeValue);
				}
				
				var synthElement = channelElement.Element ("synthesizer");
				
				if (synthElement != null) {
					Synthesizer synth = new Synthesizer ();
					
					var presetNameElement = synthElement.Element ("preset-name");
					
					if (presetNameElement != null) {
						synth.PresetName = presetNameElement.Value;
					}
					
					var envelopeElement = synthElement.Element ("envelope");
					
					if (envelopeElement != null) {
						// Each envelope value falls back to the new synthesizer's current value
						// when its element is missing or unparseable.
						synth.Envelope.Attack = GetInt (GetValue (envelopeElement, "attack"), synth.Envelope.Attack);
						synth.Envelope.Decay = GetInt (GetValue (envelopeElement, "decay"), synth.Envelope.Decay);
						synth.Envelope.GateTime = GetInt (GetValue (envelopeElement, "gate-time"), synth.Envelope.GateTime);
						synth.Envelope.Release = GetInt (GetValue (envelopeElement, "release"), synth.Envelope.Release);
						synth.Envelope.Sustain = GetDouble (GetValue (envelopeElement, "sustain"), synth.Envelope.Sustain);
						// The envelope's values change in place, so the cache takes the new range here.
						synth.Invalidate ();
					}
					
					var oscillatorsElement = synthElement.Elements ("oscillators");
					var oscillatorsList = oscillatorsElement.Elements ("oscillator");
					
					foreach (XElement oscillatorElement in oscillatorsList) {
						string name = oscillatorElement.Element ("name").Value;
						
						// Only oscillators whose names already exist in the new synthesizer are
						// loaded; other names in the XML are ignored.
						if (synth.Oscillators.ContainsKey (name)) {
							// The wave type is read before the active flag and the other values
							// are set, with the current wave type as the fallback.
							int waveTypeValue = GetInt (oscillatorElement.Element ("wave-type").Value, (int)synth.Oscillators [name].WaveType);
							
							synth.SetOscillatorActive (name, oscillatorElement.Element ("active").Value == "1");
							synth.Oscillators [name].Frequency = GetDouble (oscillatorElement.Element ("frequency").Value, synth.Oscillators [name].Frequency);
							synth.Oscillators [name].Detune = GetDouble (oscillatorElement.Element ("detune").Value, synth.Oscillators [name].Detune);
							synth.Oscillators [name].WaveType = (WaveType)Enum.ToObject (typeof(WaveType), waveTypeValue);
							
							// The unison element is optional; when present, GetBool treats "1" as
							// true and any other non-empty text as false.
							if (oscillatorElement.Element ("unison") != null) {
								synth.Oscillators [name].Unison = GetBool (oscillatorElement.Element ("unison").Value, false);
							}
						}
					}
					
					// also support old lfo.. and missing lfo (for backwards compatability with older sequences
					var lfosElement = synthElement.Elements ("lfos");
					
					if (lfosElement != null) {
						var lfosList = lfosElement.Elements ("lfo");
						
						foreach (XElement lfoElement in lfosList) {
							string name = lfoElement.Element ("name").Value;
							
							if (synth.LowFrequencyOscillators.ContainsKey (name)) {
								int waveTypeValue = GetInt (lfoElement.Element ("wave-type").Value, (int)synth.LowFrequencyOscillators [name].WaveType);
								int targetValue = GetInt (lfoElement.Element ("target").Value, (int)synth.LowFrequencyOscillators [name].Target);
								
								synth.SetLfoActive (name, lfoElement.Element ("active").Value == "1");
								synth.LowFrequencyOscillators [name].Amount = GetDouble (lfoElement.Element ("amount").Value, synth.LowFrequencyOscillators [name].Amount);
								synth.LowFrequencyOscillators [name].Delay = GetInt (lfoElement.Element ("delay").Value, synth.LowFrequencyOscillators [name].Delay);
								synth.LowFrequencyOscillators [name].Rate = GetDouble (lfoElement.Element ("rate").Value, synth.LowFrequencyOscillators [name].Rate);
								synth.LowFrequencyOscillators [name].Target = (LfoTarget)Enum.ToObject (typeof(LfoTarget), targetValue);
								synth.LowFrequencyOscillators [name].WaveType = (WaveType)Enum.ToObject (typeof(WaveType), waveTypeValue);
							}
						}

						// Called after every LFO value is loaded, so the targets are applied using
						// the final settings.
						synth.ApplyLfoTargets ();
					}
					
					sequence.Channels [channelIndex].Synthesizer = synth;
				}
				

				var filtersElement = channelElement.Element ("filters");
				
				if (filtersElement != null) {
					var filtersList = filtersElement.Elements ("filter");
					
					foreach (XElement filterElement in filtersList) {
						string name = GetValue (filterElement, "name");
						
						// Filters are matched by name. For chorus, the stored count is not read;
						// ChorusCount is set to 0.
						if (name == "lowpass") {
							sequence.Channels [channelIndex].FilterChain.LowpassFilter.Cutoff = GetDouble (filterElement.Element ("cutoff").Value, sequence.Channels [channelIndex].FilterChain.LowpassFilter.Cutoff);
							sequence.Channels [channelIndex].FilterChain.LowpassFilter.Resonance = GetDouble (filterElement.Element ("resonance").Value, sequence.Channels [channelIndex].FilterChain.LowpassFilter.Resonance);
						} else if (name == "distortion") {
							sequence.Channels [channelIndex].FilterChain.DistortionFilter.Threshold = GetDouble (filterElement.Element ("threshold").Value, sequence.Channels [channelIndex].FilterChain.DistortionFilter.Threshold);
						} else if (name == "chorus") {
							sequence.Channels [channelIndex].FilterChain.ChorusFilter.ChorusCount = 0;
						}
					}
				}
				
				channelIndex++;
			}
			
			// setup loops
			var loopsElement = sequenceElement.Elements ("loops");
			// Elements returns an empty sequence when there are no loops elements, so a file
			// without loops leaves the sequence unlocked.
			var loopsList = loopsElement.Elements ("loop");
			
			int loopIndex = 0;
			
			foreach (XElement loopElement in loopsList) {
				Loop loop = new Loop ();
				
				loop.Active = loopElement.Element ("active").Value == "1";
				loop.StartStepIndex = GetInt (loopElement.Element ("start-step-index").Value, 0);
				loop.EndStepIndex = GetInt (loopElement.Element ("end-step-index").Value, 0);
     			
				// lock sequence to loop for now
				if (loopIndex == 0) {
					sequence.Lock (loop);
				}
				
				loopIndex++;
			}
			
			reader.Dispose ();
			
			return sequence;
		}
		
		// gets a sequence's name from an xml string			
		public static string GetSequenceNameFromXml (string xml)
		{
			var name = "";
			
			var reader = XmlReader.Create (new StringReader (xml));
			
			reader.ReadToFollowing ("sequence");
			
			if (reader.ReadToFollowing ("name")) {
				name = reader.ReadElementContentAsString ();
			}
			
			reader.Dispose ();
			
			return name;
		}
		
		// used when loading xml to handle xml parsing exceptions
		private static string GetValue (XElement element, string name)
		{
			var child = element.Element (name);
			
			if (child != null) {
				return child.Value;
			}
			
			return "";
		}
		
		/// <summary>
		/// Returns the default for null, empty or non-numeric text, e.g. GetInt("", 120) gives 120
		/// and GetInt("90", 120) gives 90.
		/// </summary>
		private static int GetInt (string value, int defaultValue)
		{
			int i = 0;
			
			if (!int.TryParse (value, out i)) {
				i = defaultValue;
			}
			
			return i;
		}
		
		/// <summary>
		/// Empty or null text gives the default; any other text is true only when it is exactly
		/// "1", so "true" reads as false.
		/// </summary>
		private static bool GetBool (string value, bool defaultValue)
		{
			bool b = false;
			
			if (!string.IsNullOrEmpty (value)) {
				b = value == "1";
			} else {
				b = defaultValue;	
			}
			
			return b;
		}
		
		/// <summary>
		/// Same fallback rule as GetInt, using float parsing.
		/// </summary>
		private static float GetFloat (string value, float defaultValue)
		{
			float f = 0.0f;
			
			if (!float.TryParse (value, out f)) {
				f = defaultValue;
			}
			
			return f;
		}
		
		/// <summary>
		/// Same fallback rule as GetInt, using double parsing.
		/// </summary>
		private static double GetDouble (string value, double defaultValue)
		{
			double d = 0;
			
			if (!double.TryParse (value, out d)) {
				d = defaultValue;
			}
			
			return d;
		}
		
		// generates xml within a sequence, uses a stringbuilder to generate xml for performance purposes
		public static string GetXml (Sequence sequence)
		{
			StringBuilder xmlBuilder = new StringBuilder ();
			
			xmlBuilder.Append ("<sequence>");
			
			xmlBuilder.Append ("<name>" + SecurityElement.Escape (sequence.Name) + "</name>");
			xmlBuilder.Append ("<tempo>" + sequence.Tempo.ToString () + "</tempo>");
			xmlBuilder.Append ("<bar-count>" + sequence.BarCount.ToString () + "</bar-count>");
			xmlBuilder.Append ("<step-count>" + sequence.StepCount.ToString () + "</step-count>");
			
			xmlBuilder.Append ("<channels>");
			
			foreach (Channel channel in sequence.Channels) {
				xmlBuilder.Append ("<channel>");
				
				// Reads channel.SoundSample.Name, so every channel needs a SoundSample assigned
				// before saving.
				xmlBuilder.Append ("<sample-name>" + channel.SoundSample.Name + "</sample-name>");
				xmlBuilder.Append ("<sound-mode>" + ((int)(channel.SoundMode)).ToString () + "</sound-mode>");
				xmlBuilder.Append ("<mute>" + (channel.Mute ? "1" : "0") + "</mute>");
				xmlBuilder.Append ("<solo>" + (channel.Solo ? "1" : "0") + "</solo>");
				xmlBuilder.Append ("<volume>" + channel.Volume + "</volume>");
				
				xmlBuilder.Append ("<steps>");
				// Writes exactly TotalSteps steps per channel in flat-index order, which matches
				// how LoadXml fills steps by index.
				for (int i = 0; i < sequence.TotalSteps; i++) {
					Step step = channel.GetStepAtIndex (i);
					
					xmlBuilder.Append ("<step>");
					xmlBuilder.Append ("<active>" + (step.Active ? "1" : "0") + "</active>");
					xmlBuilder.Append ("<shift>" + step.Shift + "</shift>");
					xmlBuilder.Append ("<volume>" + step.Volume + "</volume>");
					xmlBuilder.Append ("</step>");
				}
				xmlBuilder.Append ("</steps>");
				
				// The synthesizer block and the filters block are both written only for channels
				// that have a synthesizer; other channels save no filter settings.
				if (channel.Synthesizer != null) {
					xmlBuilder.Append ("<synthesizer>");
					
					xmlBuilder.Append ("<preset-name>" + channel.Synthesizer.PresetName + "</preset-name>");
	
					xmlBuilder.Append ("<envelope>");
					xmlBuilder.Append ("<attack>" + channel.Synthesizer.Envelope.Attack.ToString () + "</attack>");
					xmlBuilder.Append ("<decay>" + channel.Synthesizer.Envelope.Decay.ToString () + "</decay>");
					xmlBuilder.Append ("<sustain>" + channel.Synthesizer.Envelope.Sustain.ToString () + "</sustain>");
					xmlBuilder.Append ("<release>" + channel.Synthesizer.Envelope.Release.ToString () + "</release>");
					xmlBuilder.Append ("<gate-time>" + channel.Synthesizer.Envelope.GateTime.ToString () + "</gate-time>");
					xmlBuilder.Append ("</envelope>");
					
					xmlBuilder.Append ("<oscillators>");
					foreach (WaveTableOscillator oscillator in channel.Synthesizer.Oscillators.Values) {
						xmlBuilder.Append ("<oscillator>");
						xmlBuilder.Append ("<name>" + oscillator.Name + "</name>");
						xmlBuilder.Append ("<active>" + (oscillator.Active ? "1" : "0") + "</active>");
						xmlBuilder.Append ("<unison>" + (oscillator.Unison ? "1" : "0") + "</unison>");
						xmlBuilder.Append ("<wave-type>" + ((int)(oscillator.WaveType)).ToString () + "</wave-type>");
						xmlBuilder.Append ("<frequency>" + oscillator.Frequency.ToString () + "</frequency>");
						xmlBuilder.Append ("<detune>" + oscillator.Detune.ToString () + "</detune>");
						xmlBuilder.Append ("</oscillator>");
					}
					xmlBuilder.Append ("</oscillators>");
					
					// save old <lfos> for backwards compatability
					xmlBuilder.Append ("<lfos>");
					foreach (LowFrequencyOscillator lfo in channel.Synthesizer.LowFrequencyOscillators.Values) {
						xmlBuilder.Append ("<lfo>");
						xmlBuilder.Append ("<name>" + lfo.Name + "</name>");
						xmlBuilder.Append ("<active>" + (lfo.Active ? "1" : "0") + "</active>");
						xmlBuilder.Append ("<wave-type>" + ((int)(lfo.WaveType)).ToString () + "</wave-type>");
						xmlBuilder.Append ("<amount>" + lfo.Amount.ToString () + "</amount>");
						xmlBuilder.Append ("<delay>" + lfo.Delay.ToString () + "</delay>");
						xmlBuilder.Append ("<rate>" + lfo.Rate.ToString () + "</rate>");
						xmlBuilder.Append ("<target>" + ((int)(lfo.Target)).ToString () + "</target>");
						xmlBuilder.Append ("</lfo>");
					}
					xmlBuilder.Append ("</lfos>");
					
					xmlBuilder.Append ("</synthesizer>");
					
					xmlBuilder.Append ("<filters>");
						xmlBuilder.Append ("<filter>");
						xmlBuilder.Append ("<name>lowpass</name>");
						xmlBuilder.Append ("<cutoff>" + channel.FilterChain.LowpassFilter.Cutoff.ToString () + "</cutoff>");
						xmlBuilder.Append ("<resonance>" + channel.FilterChain.LowpassFilter.Resonance.ToString () + "</resonance>");
						xmlBuilder.Append ("</filter>");
						xmlBuilder.Append ("<filter>");
						xmlBuilder.Append ("<name>distortion</name>");
						xmlBuilder.Append ("<threshold>" + channel.FilterChain.DistortionFilter.Threshold.ToString () + "</threshold>");
						xmlBuilder.Append ("</filter>");
						xmlBuilder.Append ("<filter>");
						xmlBuilder.Append ("<name>chorus</name>");
						// The chorus count is written here, although LoadXml ignores it and sets
						// ChorusCount to 0.
						xmlBuilder.Append ("<count>" + channel.FilterChain.ChorusFilter.ChorusCount + "</count>");
						xmlBuilder.Append ("</filter>");
					xmlBuilder.Append ("</filters>");
				}
				
				xmlBuilder.Append ("</channel>");
			}
			xmlBuilder.Append ("</channels>");
			
			xmlBuilder.Append ("<loops>");
			
			// Without a locked loop, an empty loops element is written, and loading that file
			// gives an unlocked sequence.
			if (sequence.LockLoop != null) {
				xmlBuilder.Append ("<loop>");
				xmlBuilder.Append ("<active>" + (sequence.LockLoop.Active ? "1" : "0") + "</active>");
				xmlBuilder.Append ("<start-step-index>" + sequence.LockLoop.StartStepIndex.ToString () + "</start-step-index>");
				xmlBuilder.Append ("<end-step-index>" + sequence.LockLoop.EndStepIndex.ToString () + "</end-step-index>");
				xmlBuilder.Append ("</loop>");
			}
			
			xmlBuilder.Append ("</loops>");
			
			xmlBuilder.Append ("</sequence>");
			
			return xmlBuilder.ToString ();
		}
		
		/// <summary>
		/// Builds a new sequence from this one's values instead of reusing its channels, bars or
		/// steps. As in LoadXml, the dimensions are set before any channel is added.
		/// </summary>
		public Sequence Copy ()
		{
			Sequence sequence = new Sequence ();
			
			sequence.Tempo = this.Tempo;
			sequence.BarCount = this.BarCount;
			// When this sequence's step count is outside 3..5 (for example 0), the copy also keeps
			// 0, because the setter rejects the value.
			sequence.StepCount = this.StepCount;
			sequence.Name = this.Name;
			
			if (this.LockLoop != null) {
				// The loop is duplicated through Loop.Copy before it is locked, so the copy gets
				// its own loop object.
				sequence.Lock (this.LockLoop.Copy ());
			}
			
			for (int i = 0; i < this.Channels.Count; i++) {
				// Channel i of the copy lines up with channel i of this sequence, because channels
				// are appended in the same order.
				sequence.AddChannel ();
				
				// copy channel data
				for (int j = 0; j < this.TotalSteps; j++) {
					Step step = sequence.Channels [i].GetStepAtIndex (j);
					Step thisStep = this.Channels [i].GetStepAtIndex (j);
					
					step.Active = thisStep.Active;
					step.Shift = thisStep.Shift;
					step.Volume = thisStep.Volume;
				}
				
				// copy synth data
				if (this.Channels [i].Synthesizer != null) {
					// A fresh synthesizer receives copied values, so the two sequences do not
					// share oscillator or LFO objects.
					Synthesizer synth = new Synthesizer ();
					
					synth.Envelope = this.Channels [i].Synthesizer.Envelope.Copy ();
					
					// copied from above, see above for notes
					foreach (string key in this.Channels[i].Synthesizer.Oscillators.Keys) {
						// Only keys that exist in the fresh synthesizer are copied; activation
						// goes through SetOscillatorActive before the other fields are set.
						if (synth.Oscillators.ContainsKey (key)) {
							synth.SetOscillatorActive (key, this.Channels [i].Synthesizer.Oscillators [key].Active);
							
							synth.Oscillators [key].Unison = this.Channels [i].Synthesizer.Oscillators [key].Unison;
							synth.Oscillators [key].Frequency = this.Channels [i].Synthesizer.Oscillators [key].Frequency;
							synth.Oscillators [key].Detune = this.Channels [i].Synthesizer.Oscillators [key].Detune;
							synth.Oscillators [key].WaveType = this.Channels [i].Synthesizer.Oscillators [key].WaveType;
						}
					}
					
					// must be applied after oscillators
					foreach (string key in this.Channels[i].Synthesizer.LowFrequencyOscillators.Keys) {
						if (synth.LowFrequencyOscillators.ContainsKey (key)) {
							synth.SetLfoActive (key, this.Channels [i].Synthesizer.LowFrequencyOscillators [key].Active);
							
							synth.LowFrequencyOscillators [key].Amount = this.Channels [i].Synthesizer.LowFrequencyOscillators [key].Amount;
							synth.LowFrequencyOscillators [key].Delay = this.Channels [i].Synthesizer.LowFrequencyOscillators [key].Delay;
							synth.LowFrequencyOscillators [key].Rate = this.Channels [i].Synthesizer.LowFrequencyOscillators [key].Rate;
							synth.LowFrequencyOscillators [key].Target = this.Channels [i].Synthesizer.LowFrequencyOscillators [key].Target;
							synth.LowFrequencyOscillators [key].WaveType = this.Channels [i].Synthesizer.LowFrequencyOscillators [key].WaveType;
						}
					}
					
					// Called once all LFO values are in place, as in LoadXml.
					synth.ApplyLfoTargets ();
					
					// SoundMode is copied only inside this branch, so a channel without a
					// synthesizer keeps the new channel's own sound mode.
					sequence.Channels [i].SoundMode = this.Channels [i].SoundMode;
					sequence.Channels [i].Synthesizer = synth;
				}
				
				// The SoundSample value is assigned across directly; SampleName is copied as well,
				// since it can differ when loading found no sample.
				sequence.Channels [i].SoundSample = this.Channels [i].SoundSample;
				sequence.Channels [i].SampleName = this.Channels [i].SampleName;
				sequence.Channels [i].Mute = this.Channels [i].Mute;
				sequence.Channels [i].Solo = this.Channels [i].Solo;
				sequence.Channels [i].Volume = this.Channels [i].Volume;
				
				// copy filter chain
				sequence.Channels [i].FilterChain.LowpassFilter.Cutoff = Channels [i].FilterChain.LowpassFilter.Cutoff;
				sequence.Channels [i].FilterChain.LowpassFilter.Resonance = Channels [i].FilterChain.LowpassFilter.Resonance;
				sequence.Channels [i].FilterChain.DistortionFilter.Threshold = Channels [i].FilterChain.DistortionFilter.Threshold;
				// ChorusCount is set to 0 instead of copied, which matches what LoadXml does.
				sequence.Channels [i].FilterChain.ChorusFilter.ChorusCount = 0;
			}
			
			// Copied directly from the sequence rather than recomputed from the channels' Solo
			// flags.
			sequence.SoloMode = this.SoloMode;
			
			return sequence;
		}
	}
}
