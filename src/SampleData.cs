namespace SequencerAndroid
{
    /// <summary>
    /// Names one pitch-shifted copy of a sample for ModifiedSoundSamples to build.
    /// </summary>
    public class SampleData
    {
        public string Key { get; set; }

        public string Name { get; set; }

        public int Semitone { get; set; }
    }
}
