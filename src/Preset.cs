namespace SequencerAndroid
{
    /// <summary>
    /// A named synthesizer setting. The constructor creates every part, so the object initializers
    /// in PresetDefinitions fill them; an oscillator or LFO a preset leaves out stays inactive.
    /// </summary>
    public class Preset
    {
        #region Properties

        public string Name { get; set; }

        public string GroupName { get; set; }

        public WaveTableOscillator Oscillator1 { get; private set; }

        public WaveTableOscillator Oscillator2 { get; private set; }

        public WaveTableOscillator Oscillator3 { get; private set; }

        public LowFrequencyOscillator Lfo1 { get; private set; }

        public Envelope Envelope { get; private set; }

        public PresetFilter Filter { get; private set; }

        #endregion

        public Preset()
        {
            Oscillator1 = new WaveTableOscillator("Osc 1");
            Oscillator2 = new WaveTableOscillator("Osc 2");
            Oscillator3 = new WaveTableOscillator("Osc 3");
            Lfo1 = new LowFrequencyOscillator("LFO 1");
            Envelope = new Envelope();
            Filter = new PresetFilter();
        }
    }
}
