namespace SequencerAndroid
{
    /// <summary>
    /// The filter values a preset gives a channel: lowpass cutoff and resonance, and the
    /// distortion threshold.
    /// </summary>
    public class PresetFilter
    {
        public double Cutoff { get; set; }

        public double Resonance { get; set; }

        public double Distortion { get; set; }
    }
}
